/*
 * Builds one line of the clan tower: a row of drop slots, the characters placed in them, the
 * line's trap, and a title that reflects the line's state. InitLevel must run first, because it
 * stores the line index that the title setters and click lambdas read. Whether the line can still
 * be attacked comes from OR-ing the Init results of the placed character elements, and
 * IsLevelComplete is its negation. The row's scrolling is turned off when all slots fit within the
 * parent's width.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TypeDefs.Clans;
using TypeDefs.Utils;
using TypeDefs.Character;

namespace NordeRen
{
	public class TowerLevelLine : MonoBehaviour
	{
		public Text lineTitleLabel;
		public GameObject dropSlotPrefab;
		public Transform dropSlotParent;
		public Transform trapParent;
		public Button addTrapButton;
		public Image chosenLevelBorderImage;
		public ScrollRect scrollRect;
		public ScrollHorizontalPanel scrollHorizontalPanel;
		public Color notActiveColor;

		public Image background;

		public Text addTrapText;

		/// <summary>
		/// Incremented once per occupied slot and never reset, so a second InitLevel adds to the
		/// earlier count.
		/// </summary>
		private int _charactersAssignedNum;
		private int _levelNum = -1;
		private bool _isLineVisible = true;
		private bool _levelAvailableForAttack;


		public void InitLevel(TowerLevelData towerLevelData, int lineNum, bool isLineVisible, UnityEngine.Events.UnityAction<int, int>onEmptySlotClickCallback, UnityEngine.Events.UnityAction<int>onTrapClick, UnityEngine.Events.UnityAction<TowerPointData, int, int> onCharIconClick)
		{
			_levelNum = lineNum;
			InitTrap(towerLevelData.activeTrap, onTrapClick);

			_isLineVisible = isLineVisible;
			_levelAvailableForAttack = InitLevelCharacters(towerLevelData.levelPoints, lineNum, onEmptySlotClickCallback,
				onCharIconClick);

			lineTitleLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_LINE") + " " +(lineNum+1);
		}

		public bool IsLevelComplete()
		{
			return !_levelAvailableForAttack;
		}

		public void SetLevelComplete()
		{
			lineTitleLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_LINE") + " " + (_levelNum + 1) + ":  " + AMonoSingleton<VLocale>.Instance.Text("SID_LVL_COMPLETE");
			lineTitleLabel.color = notActiveColor;
		}

		public void SetLineNotOpened()
		{
			lineTitleLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_LINE") + " " + (_levelNum + 1) + ":  " + AMonoSingleton<VLocale>.Instance.Text("SID_LVL_NOT_OPENED");
			lineTitleLabel.color = notActiveColor;
		}

		public void SetActiveLine()
		{
			lineTitleLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_LINE") + " " + (_levelNum + 1) + ":  " + AMonoSingleton<VLocale>.Instance.Text("SID_CHOOSE_TO_ATTACK");
			chosenLevelBorderImage.enabled = true;
		}

		/// <summary>
		/// Every point gets a slot, but only occupied points get a character element. Example for
		/// the width check: cellSize.x 100 and spacing 10 with four points need 100*4 + 10*3 = 430,
		/// and scrolling is disabled if the parent is at least 430 wide.
		/// </summary>
		bool InitLevelCharacters(List<TowerPointData> levelPoints, int lineNum, UnityEngine.Events.UnityAction<int, int> onEmptySlotClickCallback, UnityEngine.Events.UnityAction<TowerPointData, int, int> onCharIconClick)
		{
			bool result = false;

			for (int j = 0; j < levelPoints.Count; j++) {
				CharacterDropSlot _emptyDropSlot = InitEmptyDropSlot(lineNum, j, onEmptySlotClickCallback);
				if(levelPoints[j].characterShort!=null)
				{
					_charactersAssignedNum++;
					result |= PutCharacterIntoSlot(levelPoints[j], _emptyDropSlot, onCharIconClick, j);
				}
			}

			GridLayoutGroup grid = dropSlotParent.GetComponent<GridLayoutGroup> ();
			if (grid.cellSize.x * levelPoints.Count + grid.spacing.x * (levelPoints.Count - 1) <= dropSlotParent.parent.GetComponent<RectTransform> ().rect.width) {
				DisableScrollRect ();
			}

			return result;
		}

		/// <summary>
		/// Once the ScrollRect is off, the child HorizontalLayoutGroup lays out the slots, and the
		/// arrow buttons are hidden.
		/// </summary>
		void DisableScrollRect ()
		{
			scrollRect.enabled = false;
			scrollRect.GetComponentInChildren<HorizontalLayoutGroup>().enabled = true;
			scrollHorizontalPanel.leftButton.gameObject.SetActive (false);
			scrollHorizontalPanel.rightButton.gameObject.SetActive (false);
		}

		bool PutCharacterIntoSlot(TowerPointData towerPointData, CharacterDropSlot charDropSlot, UnityEngine.Events.UnityAction<TowerPointData, int, int> onCharIconClick, int slotIndex = -1)
		{
			GameObject charGo = Instantiate(WarCharacterElement.GetPrefab(), charDropSlot.childrenContainer) as GameObject;
			WarCharacterElement warCharElem = charGo.GetComponent<WarCharacterElement>();
			bool result = warCharElem.Init(towerPointData, _isLineVisible);

			if (onCharIconClick == null) {
				warCharElem.DisableButton ();
			} else {
				// The lambda captures slotIndex, but it reads _levelNum when the click happens.
				warCharElem.button.onClick.AddListener (() => onCharIconClick (towerPointData, _levelNum, slotIndex));
			}

			// Drag icons are given only to the clan leader, and only while the clan event is
			// matchmaking.
			if (AMonoSingleton<NordeRen>.Instance.Clan.ClanData.currentEvent.type == TypeDefs.Clans.ClanData.ClanEventData.EventType.CLAN_WAR_AVAILABLE_MATCHMAKING && AMonoSingleton<NordeRen>.Instance.Clan.IsLeader()) {
				warCharElem.InitDragIcon (towerPointData.characterShort.characterUID, charDropSlot, -1);
			}

			return result;
		}

		CharacterDropSlot InitEmptyDropSlot(int lineNum, int slotNum, UnityEngine.Events.UnityAction<int, int> onEmptySlotClickCallback)
		{
			GameObject charDropSlotGo = Instantiate(dropSlotPrefab, dropSlotParent) as GameObject;
			CharacterDropSlot charDropSlot = charDropSlotGo.GetComponent<CharacterDropSlot>();

			charDropSlot.InitCharDropSlot(lineNum, slotNum, onEmptySlotClickCallback);

			return charDropSlot;
		}

		/// <summary>
		/// A trap is shown only when its uid is non-empty and not "NONE". If its config is missing,
		/// the early return also skips the onTrapClick listener and the addTrapText setup. When
		/// onTrapClick is null, the button opens the trap info instead; with no active trap, the
		/// button then gets no listener at all.
		/// </summary>
		void InitTrap(StringINTPair activeTrap, UnityEngine.Events.UnityAction<int>onTrapClick)
		{
			if (activeTrap != null && !string.IsNullOrEmpty(activeTrap.uid) && activeTrap.uid != "NONE") {
				SMInfo _activeSmInfo = AMonoSingleton<VConfigs>.Instance.GetClanTrapInfo (activeTrap.uid);

				if (_activeSmInfo == null) {
					GameLogger.Log ( string.Format("SMInfo not found for {0} trap", activeTrap.uid), GameLogger.LogLevel.ERROR);
					return;
				}

				InitActiveTrap (_activeSmInfo);

				if (onTrapClick == null) {
					addTrapButton.onClick.AddListener(() => ShowTrapInfoWindow(_activeSmInfo, activeTrap.weight));
				}
			}

			if (onTrapClick != null) {
				addTrapButton.onClick.AddListener (() => onTrapClick (_levelNum));
			}

			// The add-trap text is shown only to the clan leader.
			addTrapText.enabled = AMonoSingleton<NordeRen>.Instance.Clan.IsLeader();
		}

		void ShowTrapInfoWindow(SMInfo smInfo, int level)
		{
			// The trap's weight is used as the level of this temporary SMBase.
			SMBase tmpSmBase = new SMBase (smInfo, level);
			AMonoSingleton<VUI>.Instance.ShowBattleSpecialMoveInfoPanel (tmpSmBase, level, false, true, false, false);
		}

		/// <summary>
		/// The trap reuses the character element prefab with its own button disabled; clicks on the
		/// trap are handled by the addTrapButton listeners.
		/// </summary>
		void InitActiveTrap(SMInfo smInfo)
		{
			GameObject charGo = Instantiate(WarCharacterElement.GetPrefab(), trapParent) as GameObject;
			WarCharacterElement warCharElem = charGo.GetComponent<WarCharacterElement>();
			warCharElem.InitForTrap (smInfo);
			warCharElem.DisableButton ();
		}
	}
}
