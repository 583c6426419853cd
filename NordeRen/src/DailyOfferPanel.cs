/*
 * Builds one row per entry of the user's daily offer, keeps each row under its entry uid, and
 * counts down to the next UTC midnight. Init has to run before OnBought, because OnBought does
 * nothing until Init has filled the dictionary. Clicking a row either buys at once or opens an
 * info panel that buys on confirm. ShopPanel reports successful purchases back through OnBought,
 * which greys out the row and marks the profile entry as bought.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
	public class DailyOfferPanel : MonoBehaviour
	{
		public Transform dailyOfferContainer;
		public Text nextOfferTimer;

		[HideInInspector] public ResRect3_DailyOffer resRectPrefab;

		/// <summary>
		/// Maps an entry uid to its row. A duplicate uid still gets a row on screen, but OnBought
		/// can never reach that row.
		/// </summary>
		private Dictionary<string, ResRect3_DailyOffer> _entries;


		/// <summary>
		/// Only Init starts the countdown, so disabling the panel stops it and enabling it again
		/// does not restart it.
		/// </summary>
		void OnDisable()
		{
			StopAllCoroutines();
		}

		public void Init(UserDailyOffer offer)
		{
			if (offer == null)
			{
				// A null offer hides the whole panel. An empty entry list leaves the panel visible
				// with no rows and no timer started.
				gameObject.SetActive(false);
				return;
			}
			
			if (offer.entries == null || offer.entries.Count <= 0)
			{
				return;
			}

			_entries = new Dictionary<string, ResRect3_DailyOffer>();
			using (var it = offer.entries.GetEnumerator())
			{
				while (it.MoveNext())
				{
					var offerEntry = it.Current;
					if (offerEntry == null)
					{
						continue;
					}

					// The row is created before the type switch. A type other than GEAR, SM or RES
					// still gets a row, with only its cost and click handling set.
					var inst = Instantiate(resRectPrefab, dailyOfferContainer, false);

					switch (offerEntry.type)
					{
						case ShopEntry.ShopEntryType.GEAR:
							// Only the first item of each reward list is shown.
							inst.InitGear(offerEntry.reward.gears[0]);
							break;
						case ShopEntry.ShopEntryType.SM:
							inst.InitSM(offerEntry.reward.sms[0].uid, offerEntry.reward.sms[0].weight, false);
							break;
						case ShopEntry.ShopEntryType.RES:
							inst.InitRes(offerEntry.reward.ress[0], false);
							break;
					}

					if (offerEntry.cost != null)
					{
						inst.costResImage.sprite = VAssets.Instance.GetIconForResource(offerEntry.cost.type);
						inst.costLabel.text = offerEntry.cost.count.ToString();
					}
					else
					{
						// A null cost marks the entry as free: the cost icon is hidden and the
						// label shows a green localised "free".
						inst.costResImage.gameObject.SetActive(false);
						inst.costLabel.text = VLocale.Instance.Text("SID_FREE");
						inst.costLabel.color = Color.green;
					}

					// The "X" sticker marks an entry as already bought, and OnBought sets it too.
					// Such rows get no click listener.
					if (!offerEntry.sticker.Equals("X"))
					{
						// offerEntry is declared inside the loop, so each listener captures its
						// own entry.
						inst.btn.onClick.AddListener(() => OnEntryClick(offerEntry));
					}
					else
					{
						inst.SetInactive();
					}

					if (!_entries.ContainsKey(offerEntry.uid))
					{
						_entries.Add(offerEntry.uid, inst);
					}
					else
					{
						GameLogger.Log("ERROR! DUPLICATE OFFER ENTRY DETECTED! " + offerEntry.uid, GameLogger.LogLevel.ERROR);
					}
				}
			}

			// next offer timer
			StartCoroutine(DailyOfferTimerCoroutine());
		}

		public void OnBought(string sku)
		{
			if (string.IsNullOrEmpty(sku))
			{
				return;
			}

			if (_entries == null || !_entries.ContainsKey(sku))
			{
				return;
			}

			// The row is greyed out before the profile is touched, so this happens even when
			// NordeRen does not exist.
			_entries[sku].SetInactive();

			if (NordeRen.Exist)
			{
				var entry = NordeRen.Instance.User.Profile.DailyOffer.GetOffer(sku);
				if (entry != null)
				{
					// Marking the profile entry "X" makes a later Init build this row as inactive.
					entry.sticker = "X";
					
					// The DailyBonus entry also sets the daily bonus as consumed and is reported
					// as a bonus rather than as an offer.
					if (entry.uid.Equals("DailyBonus"))
					{
						NordeRen.Instance.User.Profile.DailyBonus.isConsumed = true;
						VAnalytics.Instance.DailyBonus(entry.uid, NordeRen.Instance.User.Profile.DailyBonus.currentDay.ToString());
						VUI.Instance.DisableShopButtonGlow();
					}
					else
					{
						VAnalytics.Instance.DailyOffer(entry.uid, entry.type.ToString(), entry.cost.count, entry.cost.type.ToString());
					}
				}
			}
		}

		private IEnumerator DailyOfferTimerCoroutine()
		{
			// Example: at 22:30:00.4 UTC the span is 1h 29m 59.6s, which rounds up to 5400
			// seconds, so the first text shown is "01h 30m 00s".
			var untilMidnight = DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow;
			int seconds = Mathf.CeilToInt((float)untilMidnight.TotalSeconds);

			yield return null;

			// The count goes down by one per one-second wait rather than being re-read from the
			// clock. It stops after showing zero and does not roll over to the next day.
			while (seconds >= 0)
			{
				var span = TimeSpan.FromSeconds(seconds);

				if (Application.systemLanguage == SystemLanguage.Russian)
				{
					nextOfferTimer.text = string.Format("{0:D2}ч {1:D2}м {2:D2}с", span.Hours, span.Minutes, span.Seconds);
				}
				else
				{
					nextOfferTimer.text = string.Format("{0:D2}h {1:D2}m {2:D2}s", span.Hours, span.Minutes, span.Seconds);
				}

				--seconds;

				yield return new WaitForSeconds(1f);
			}
		}

		private void OnEntryClick(ShopEntry entry)
		{
			// SM and GEAR entries open an info panel whose buy action calls OnBuyBtnClick. Every
			// other type goes straight to purchase.
			if (entry.type == ShopEntry.ShopEntryType.SM)
			{
				var smBase = VConfigs.Instance.GetSMBase(entry.reward.sms[0].uid);

				VUI.Instance.ShowBattleSpecialMoveInfoPanel(smBase, smBase.lvl.lvl, false, true, false, true, () => OnBuyBtnClick(entry.uid), entry.cost);
			}
			else if (entry.type == ShopEntry.ShopEntryType.GEAR)
			{
				VUI.Instance.ShowGearInfoPanel(entry.reward.gears[0], false, () => OnBuyBtnClick(entry.uid), entry.cost);
			}
			else
			{
				VBankClerk.Instance.TryToPurchase(entry.uid);
			}
		}

		private void OnBuyBtnClick(string uid)
		{
			// Closes the info panel that triggered the buy before the purchase starts.
			VUI.Instance.CloseTopPanel();
			VBankClerk.Instance.TryToPurchase(uid);
		}
	}
}
