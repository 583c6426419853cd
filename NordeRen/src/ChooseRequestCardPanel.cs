/*
 * Builds a modal list of the user's SM cards from the inventory, keeps only those whose donate max
 * is above zero, lets the user highlight one and passes it to a callback on Ok. Init fills the
 * container and hooks the panel's show-complete event, which turns scrolling back on once the
 * panel has finished showing. OnSmClick dims every icon on the first pick and afterwards only
 * moves the highlight from the old pick to the new one. OnOkClick passes the current pick to the
 * callback and closes the panel.
 */
using System;
using System.Collections.Generic;
using TypeDefs;
using TypeDefs.Character;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
	/// <summary>
	/// Panel with choose character panel, that allow to choose SMBase object for request.
	/// </summary>
	public class ChooseRequestCardPanel : MonoBehaviour
	{
		public CharItemsIcon charItemsIconPrefab;

		public Transform container;

		public ScrollRect scrollRect;

		private ModalPanel _panel;

		private UnityAction<SMBase> _choosedCallback;

		private SMBase _currentSMBase;

		/// <summary>
		/// Icons keyed by SM uid; SetSelected looks entries up here, so it works only for uids
		/// added in Init.
		/// </summary>
		private Dictionary<string, CharItemsIcon> _smViewsList;

		private const float SELECT_ALPHA = 1f;

		private const float NOT_SELECT_ALPHA = 0.3f;

		public void Init(UnityAction<SMBase> choosedCallback, ModalPanel panel)
		{
			this._panel = panel;
			this._choosedCallback = choosedCallback;
			// Scrolling stays off until the panel's show completes; OnShowComplete re-enables it
			// and unsubscribes itself.
			this.scrollRect.enabled = false;
			this._panel.showCompleteEvent += this.OnShowComplete;
			Dictionary<string, IntIntPair> sMSCollection = AMonoSingleton<NordeRen>.Instance.User.Profile.Inventory.GetSMSCollection();
			List<SMInfo> list = new List<SMInfo>();
			foreach (KeyValuePair<string, IntIntPair> keyValuePair in sMSCollection)
			{
				string key = keyValuePair.Key;
				SMInfo smInfo = AMonoSingleton<VConfigs>.Instance.GetSMInfo(key);
				if (smInfo != null)
				{
					list.Add(smInfo);
				}
			}
			// Orders cards by ascending numeric type; List.Sort is not stable, so cards of equal
			// type have no fixed order.
			list.Sort(delegate(SMInfo x, SMInfo y)
			{
				if ((int)x.type < (int)y.type)
				{
					return -1;
				}
				if ((int)x.type > (int)y.type)
				{
					return 1;
				}
				return 0;
			});
			this._smViewsList = new Dictionary<string, CharItemsIcon>();
			foreach (SMInfo cardInfo in list)
			{
				// Cards with a donate max of zero or less get no icon and can't be chosen. Add
				// throws if two entries share a uid.
				if (AMonoSingleton<VConfigs>.Instance.GetSMDonateMax(cardInfo.uid) > 0)
				{
					CharItemsIcon charItemsIcon = UnityEngine.Object.Instantiate<CharItemsIcon>(this.charItemsIconPrefab, this.container, false);
					charItemsIcon.InitSM(AMonoSingleton<VConfigs>.Instance.GetSMBase(cardInfo.uid), new UnityAction<SMBase>(this.OnSmClick), true, true, true);
					this._smViewsList.Add(cardInfo.uid, charItemsIcon);
				}
			}
			panel.SetupButton(AMonoSingleton<VLocale>.Instance.Text("SID_OK"), new UnityAction(this.OnOkClick), false);
		}

		private void OnDestroy()
		{
			if (this._panel != null)
			{
				this._panel.showCompleteEvent -= this.OnShowComplete;
			}
		}

		private void OnShowComplete()
		{
			this._panel.showCompleteEvent -= this.OnShowComplete;
			this.scrollRect.enabled = true;
		}

		/// <summary>
		/// Handle click on smBase icon.
		/// </summary>
		/// <param name="smBase"></param>
		private void OnSmClick(SMBase smBase)
		{
			// On the first pick nothing is highlighted yet, so every icon drops to 0.3 alpha
			// before the chosen one is raised to 1. Later picks only reset the previous one:
			// picking A then B leaves A at 0.3 and B at 1.
			if (this._currentSMBase == null)
			{
				foreach (KeyValuePair<string, CharItemsIcon> keyValuePair in this._smViewsList)
				{
					keyValuePair.Value.GetComponent<CanvasGroup>().alpha = NOT_SELECT_ALPHA;
				}
			}
			else
			{
				this.SetSelected(this._currentSMBase.uid, false);
			}
			this._currentSMBase = smBase;
			this.SetSelected(this._currentSMBase.uid, true);
		}

		/// <summary>
		/// Handle click on 'Ok' button.
		/// </summary>
		private void OnOkClick()
		{
			if (this._choosedCallback != null)
			{
				this._choosedCallback(this._currentSMBase);
			}
			AMonoSingleton<VUI>.Instance.ClosePanel(this._panel);
		}

		private void SetSelected(string smID, bool isSelected)
		{
			this._smViewsList[smID].GetComponent<CanvasGroup>().alpha = (isSelected ? SELECT_ALPHA : NOT_SELECT_ALPHA);
		}

		/// <summary>
		/// Get this panel prefab.
		/// </summary>
		/// <returns></returns>
		public static GameObject GetPrefab()
		{
			return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("ChooseRequestCardPanel");
		}
	}
}
