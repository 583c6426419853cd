/*
 * Shows one chest slot and turns taps on it into server requests. UpdateChestSlot sorts the slot
 * into empty, locked, opening or claimable and sets State. For an opening slot it stores a local
 * end time and runs TimerCoroutine, which counts down once per second and then switches to the
 * claimable look. OnChestElementClick branches on State to show an info panel or request opening.
 * The response handlers pass the decoded chest content and the updated slot to the user object.
 * Clicks are handled only after Init, which registers the button listener.
 */
using System;
using System.Collections;
using Tutorial;
using TypeDefs.Boosts;
using TypeDefs.Consumables;
using TypeDefs.General;
using TypeDefs.Resources;
using TypeDefs.Shop;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
	public class ChestSlotElement : MonoBehaviour
	{
		public Image chestImage;
		public Text timerLabel;
		public GameObject TapToOpenContainer;
		public Text emptyLabel;
		public Button button;
		public Animator canCollectAnimator;
		public Animator isNewAnimator;

		
		private ChestSlot _chestSlot;
		private int _seconds;
		/// <summary>
		/// Set only by UpdateChestSlot and read by OnChestElementClick; its IS_OPENING value also
		/// lets a refresh of the same opening slot keep the earlier end time.
		/// </summary>
		private ChestSlotState State;
		

		/// <summary>
		/// Unity stops coroutines when the object is disabled, so re-enabling restarts the
		/// countdown if the end time is still ahead and the timer label was showing.
		/// </summary>
		private void OnEnable()
		{
			if (_chestSlot != null)
			{
				if (_chestSlot.endTime.ToLocalTime() > DateTime.Now && timerLabel.enabled)
				{
					StopAllCoroutines();
					StartCoroutine(TimerCoroutine());
				}
			}
		}

		private void OnDestroy()
		{
			if (button != null)
			{
				StopAllCoroutines();
				button.onClick.RemoveListener(OnChestElementClick);
			}
		}

		public void Init(ChestSlot chestSlot, int openingPaidChestNum, bool isNew = false)
		{
			button.onClick.AddListener(OnChestElementClick);
			UpdateChestSlot(chestSlot, openingPaidChestNum);

			// This runs after UpdateChestSlot, so it hides any tap-to-open hint that
			// ShowLockedChest turned on, and the running new-chest animator keeps later
			// ShowLockedChest calls from showing it.
			if (isNew)
			{
				isNewAnimator.enabled = true;
				TapToOpenContainer.SetActive(false);
			}
		}

		/// <summary>
		/// An openingPaidChestNum of -1 is what lets a locked chest show the tap-to-open hint.
		/// </summary>
		public void UpdateChestSlot(ChestSlot chestSlot, int openingPaidChestNum)
		{
			ChestSlot previousSlot = _chestSlot;
			_chestSlot = chestSlot;
			chestImage.sprite = VAssets.Instance.GetIconForChest(chestSlot.cType);
			if (chestSlot.free)
			{
				ShowEmptyChest();
			}
			else
			{
				emptyLabel.enabled = false;
				button.interactable = true;
				if (chestSlot.remainedTime <= 0)
				{
					// A startTime equal to new DateTime() (DateTime.MinValue) marks a chest that
					// was never started, so no remaining time means locked; otherwise the timer
					// has run out and the chest can be claimed.
					if (chestSlot.startTime == new DateTime())
					{
						ShowLockedChest(openingPaidChestNum == -1);
						State = ChestSlotState.LOCKED;
					}
					else
					{
						ShowCanClaimChest();
						State = ChestSlotState.CAN_CLAIM;
					}
				}
				else
				{
					// The end time is recomputed from remainedTime only when this slot was not
					// already opening with the same startTime, so refreshes do not make the
					// countdown jump: remainedTime 3600 received at 12:00 gives 13:00, and a
					// refresh at 12:10 for the same start keeps 13:00.
					if (State != ChestSlotState.IS_OPENING || previousSlot == null || previousSlot.startTime != chestSlot.startTime)
					{
						_chestSlot.endTime = DateTime.Now.AddSeconds(chestSlot.remainedTime);
						State = ChestSlotState.IS_OPENING;
					}
					else
					{
						_chestSlot.endTime = previousSlot.endTime;
					}

					// An inactive object cannot start the coroutine; OnEnable starts it later
					// instead.
					if (gameObject.activeSelf)
					{
						SetTimer(-1);
					}
				}
			}
		}

		/// <summary>
		/// The disabled button ignores taps, and the NONE icon replaces the sprite UpdateChestSlot
		/// just set.
		/// </summary>
		public void ShowEmptyChest()
		{
			TapToOpenContainer.SetActive(false);
			timerLabel.enabled = false;
			button.interactable = false;
			emptyLabel.enabled = true;
			chestImage.sprite = VAssets.Instance.GetIconForChest(ChestInfo.ChestType.NONE);

			DisableAnimator();
		}

		public void SetTimer(int seconds = -1)
		{
			TapToOpenContainer.SetActive(false);

			// Any earlier countdown is stopped first so only one coroutine ever updates the label.
			StopAllCoroutines();
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(TimerCoroutine());
			}

			DisableAnimator();
		}

		/// <summary>
		/// Resets the chest and badge scales so both return to normal size once the animation
		/// stops.
		/// </summary>
		private void DisableAnimator()
		{
			canCollectAnimator.enabled = false;
			chestImage.transform.localScale = Vector3.one;
			isNewAnimator.transform.localScale = Vector3.one;
		}

		private void ShowLockedChest(bool canBeStarted)
		{
			timerLabel.enabled = false;
			// The hint appears only when a chest may be started and the new-chest animation is not
			// playing.
			TapToOpenContainer.SetActive(canBeStarted && !isNewAnimator.enabled);
			DisableAnimator();
		}

		private void ShowCanClaimChest()
		{
			StopAllCoroutines();
			TapToOpenContainer.SetActive(false);
			timerLabel.enabled = true;
			timerLabel.text = VLocale.Instance.Text("SID_OPEN");
			timerLabel.color = Color.green;
			canCollectAnimator.enabled = true;
		}

		/// <summary>
		/// Configured timer for the chest type, scaled by the CHEST_TIME boost if the user has one,
		/// e.g. 3600 with a coefficient of 0.8 gives 2880.
		/// </summary>
		private float GetUnlockTime()
		{
			ChestInfoCollection chestInfoCollection = VConfigs.Instance.GetChestInfoCollection();
			float time = chestInfoCollection.GetTimerForType(_chestSlot.cType).data;
			
			BoostInfo boostInfo = NordeRen.Instance.User.GetBoost(BoostID.CHEST_TIME);
			if (boostInfo != null)
			{
				time *= boostInfo.boostCoef;
			}
			return time;
		}

		/// <summary>
		/// Shows whole remaining seconds as hours and minutes, e.g. 3725 seconds shows "01:02". The
		/// label still shows 00:00 for the last second, then switches to the claimable look once
		/// _seconds drops below zero. _seconds is shared with CalculateSpeedUpCost.
		/// </summary>
		IEnumerator TimerCoroutine()
		{	
			timerLabel.color = Color.white;

			DisableAnimator();
			timerLabel.enabled = true;
			_seconds = (int) (_chestSlot.endTime.ToLocalTime() - DateTime.Now).TotalSeconds;
			while (_seconds >= 0)
			{	
				TimeSpan sec = TimeSpan.FromSeconds(_seconds);
				timerLabel.text = $"{sec:hh\\:mm}";
				_seconds--;
				yield return new WaitForSeconds(1);
			}

			ShowCanClaimChest();

			yield return null;
		}

		/// <summary>
		/// Gems equal the remaining seconds divided by the GOLD exchange rate, rounded up, e.g. 125
		/// seconds at a rate of 60 costs 3. With no countdown running, the full unlock time is
		/// priced instead.
		/// </summary>
		private Resource CalculateSpeedUpCost()
		{

			int rate = VBankClerk.Instance.GetExchangeRate(ResType.GOLD);
								
			if (_seconds > 0)
			{
				return new Resource {type = ResType.GEMS, count = Mathf.CeilToInt((float) _seconds / rate)};
			}

			return new Resource {type = ResType.GEMS, count = Mathf.CeilToInt(GetUnlockTime() / rate)};
		}

		private void OnChestElementClick()
		{
			if (_chestSlot == null || _chestSlot.free)
			{
				return;
			}

			// Without chest info for the user's league the tap is logged and ignored.
			var chestInfo = VConfigs.Instance.GetChestInfoCollection().GetInfoLeagueType(NordeRen.Instance.User.Profile.LeagueUID, _chestSlot.cType);
			if (chestInfo == null)
			{
				GameLogger.Log("Empty Chest Info for your league!", GameLogger.LogLevel.ERROR);
				return;
			}
			
			switch (State)
			{
				case ChestSlotState.LOCKED:
					ChestController chestController = FindObjectOfType<ChestController>();
					if (chestController == null)
					{
						return;
					}				
					// With -1 the panel offers to start unlocking and shows the full unlock time;
					// otherwise it offers a paid speed-up at the current cost.
					if (chestController.openingPaidChestNum == -1)
					{
						VUI.Instance.ShowChestInfoPanel(chestInfo,null, NordeRen.Instance.User.Profile.LeagueUID, OnUnlockBtnClick, null, null, GetUnlockTime(), false);
					}
					else
					{
						VUI.Instance.ShowChestInfoPanel(chestInfo,CalculateSpeedUpCost(), NordeRen.Instance.User.Profile.LeagueUID, OnSpeedUpBtnClick, null, null, -1, true);
					}
					
					break;
				case ChestSlotState.IS_OPENING:
					// FREE chests that are opening get an info-only panel, with no speed-up or ad
					// action.
					if (_chestSlot.cType == ChestInfo.ChestType.FREE)
					{
						VUI.Instance.ShowChestInfoPanel(chestInfo, null, NordeRen.Instance.User.Profile.LeagueUID, null, null, null, -1, false);
					}
					else
					{
						VUI.Instance.ShowChestInfoPanel(chestInfo,CalculateSpeedUpCost(), NordeRen.Instance.User.Profile.LeagueUID, OnSpeedUpBtnClick, () =>
						{
							NordeRen.Instance.VAds.OnAdClick(new WatchedAdInfo(AdRewardType.CHEST_SPEED_UP, _chestSlot.num));
						}, null, _seconds, false);
					}

					break;
				case ChestSlotState.CAN_CLAIM:
					VServer.Instance.OPS.OpenChestSlot(_chestSlot.num, OnCollectChestResponse);
					break;
			}
		}

		/// <summary>
		/// Stops the collect animation and resets scales before starting the animator on the chest
		/// image's own object.
		/// </summary>
		public void SetGotNewChestAnimation()
		{
			DisableAnimator();
			chestImage.gameObject.GetComponent<Animator>().enabled = true;
		}

		/// <summary>
		/// Affordability is checked locally before the request; if the user lacks the gems, the
		/// shop opens instead. The panel closes in both cases.
		/// </summary>
		private void OnSpeedUpBtnClick(ChestInfoPanel chestInfoPanel)
		{
			if (NordeRen.Instance.User.HasRes(CalculateSpeedUpCost()))
			{
				VServer.Instance.OPS.SpeedUpChest(_chestSlot.num, false, OnSpeedUpChestResponse);
			}
			else
			{
				VUI.Instance.ShowShopPanel();
			}

			VUI.Instance.ClosePanel(chestInfoPanel.panelID);
		}

		private void OnUnlockBtnClick(ChestInfoPanel chestInfoPanel)
		{
			// For non-subscribers opening EPIC or LEGENDARY chests, a true result from
			// CheckSubsWereShownDaily returns early, leaving the panel open and sending no
			// request.
			if (NordeRen.Instance.User.Profile.Subscription == ShopEntry.SubscriptionType.NONE)
			{
				if (_chestSlot.cType == ChestInfo.ChestType.EPIC || _chestSlot.cType == ChestInfo.ChestType.LEGENDARY)
				{
					if (VBankClerk.Instance.CheckSubsWereShownDaily())
					{
						return;
					}
				}
			}
			VServer.Instance.OPS.StartOpenChest(_chestSlot.num, OnUnlockBtnClickResponse);
			VUI.Instance.ClosePanel(chestInfoPanel.panelID);
		}

		private void OnCollectButtonClick()
		{
			VServer.Instance.OPS.OpenChestSlot(_chestSlot.num, OnCollectChestResponse);
		}

		/// <summary>
		/// Nothing happens on a network error, a missing or false success flag, or missing content.
		/// The updated slot is read only after the content has been applied.
		/// </summary>
		private void OnCollectChestResponse(ExitGames.Client.Photon.OperationResponse response, bool error)
		{
			if (error)
			{
				return;
			}

			const byte successParamCode = (byte)TypeDefs.Codes.ResponseParameterCode.BoolData;
			if (response.Parameters.ContainsKey(successParamCode))
			{
				bool success = (bool) response.Parameters[successParamCode];
				if (success)
				{
					const byte contentCode = (byte)TypeDefs.Codes.ResponseParameterCode.ChestContent;

					if (response.Parameters.ContainsKey(contentCode))
					{
						ChestContent chestContent =
							Serializable<ChestContent>.FromByteArray((byte[]) response.Parameters[contentCode]);
						if (MainSceneVisualCTR.Exist)
						{
							MainSceneVisualCTR.Instance.ShowChestAnimation(chestContent);
						}

						VAnalytics.Instance.OpenChestByTimeout(_chestSlot.cType.ToString());
						NordeRen.Instance.User.ProcessChestContent(chestContent, false);
						NordeRen.Instance.Notifications.AddChestNotification(-1, _chestSlot.cType == ChestInfo.ChestType.FREE);

						const byte slotKey = 49;
						if (response.Parameters.ContainsKey(slotKey))
						{
							ChestSlot chestSlot =
								Serializable<ChestSlot>.FromByteArray((byte[]) response.Parameters[slotKey]);
							if (chestSlot != null)
							{
								NordeRen.Instance.User.ProcessChestSlotResponce(chestSlot, false);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike the collect handler, this applies the updated slot and resource list even when no
		/// content came back, then stops this slot's timer in ChestController.
		/// </summary>
		private void OnSpeedUpChestResponse(ExitGames.Client.Photon.OperationResponse response, bool error)
		{
			if (error)
			{
				return;
			}

			const byte contentCode = (byte)TypeDefs.Codes.ResponseParameterCode.ChestContent;
			if (response.Parameters.ContainsKey(contentCode))
			{
				ChestContent chestContent =
					Serializable<ChestContent>.FromByteArray((byte[]) response.Parameters[contentCode]);

				VUI.Instance.CloseTopPanel();
				NordeRen.Instance.User.ProcessChestContent(chestContent, true);
				if (MainSceneVisualCTR.Exist)
				{
					MainSceneVisualCTR.Instance.ShowChestAnimation(chestContent);
				}

				// Analytics gets 0 when the response carries no time cost.
				int timeCost = 0;
				const byte timeCostParameter = (byte)TypeDefs.Codes.ResponseParameterCode.IntData;
				if (response.Parameters.ContainsKey(timeCostParameter))
				{
					timeCost = (int) response.Parameters[timeCostParameter];
				}

				VAnalytics.Instance.OpenChestSpeedUp(_chestSlot.cType.ToString(), timeCost);
			}

			const byte slotKey = 49;
			if (response.Parameters.ContainsKey(slotKey))
			{
				ChestSlot chestSlot = Serializable<ChestSlot>.FromByteArray((byte[]) response.Parameters[slotKey]);
				if (chestSlot != null)
				{
					NordeRen.Instance.User.ProcessChestSlotResponce(chestSlot, false);
				}
			}

			const byte resListKey = (byte)TypeDefs.Codes.ResponseParameterCode.ResourceList;
			if (response.Parameters.ContainsKey(resListKey))
			{
				ResourceList resourceList =
					Serializable<ResourceList>.FromByteArray((byte[]) response.Parameters[resListKey]);
				if (resourceList != null && resourceList.ress != null)
				{
					VAnalytics.Instance.ProcessCurrencySpent(resourceList.ress, "speed_up_chest", false, true);
					// Spending is reported to analytics before the user's resources are replaced
					// with the server list.
					NordeRen.Instance.User.SetResourceList(resourceList.ress, true);
				}
			}

			FindObjectOfType<ChestController>().StopTimer(_chestSlot.num);
			NordeRen.Instance.Notifications.AddChestNotification(-1, _chestSlot.cType == ChestInfo.ChestType.FREE);
		}

		private void OnUnlockBtnClickResponse(ExitGames.Client.Photon.OperationResponse response, bool error)
		{
			if (error)
			{
				return;
			}

			VUI.Instance.CloseTopPanel();
			if (TutorialManager.Exist)
			{
				if (TutorialManager.Instance.TutorialIsInProgress)
				{
					// During the tutorial, the pointer moves to the first child of this element's
					// parent.
					TutorialManager.Instance.PointToFreeChest(transform.parent.GetChild(0));
				}
			}
		}
		
		
	}
}
