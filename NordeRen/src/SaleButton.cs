using UnityEngine;
using UnityEngine.UI;
using TypeDefs;
using System;
using System.Collections;
using System.Collections.Generic;

namespace NordeRen
{
	/// <summary>
	/// MonoBehaviour class for "Sales" button
	/// </summary>
	public class SaleButton : MonoBehaviour
	{
		public Button button;
		public Text timerLabel;
		public Image saleTypeImage;		// Sprite with its type (sm or gear)
		public Image buttonBaseImage;	// Base image for this button

		public Sprite saleSmButtonSprite, saleGearButtonSprite;
		public Sprite saleSmBaseButtonSprite, saleGearBaseButtonSprite;

		private bool _isInit;
		private DateTime _endTime;

		private void Awake()
		{
			button.onClick.AddListener(OnButtonClick);
		}

		private void OnEnable()
		{
			// Subscribes on every enable and unsubscribes on disable, so a buy made while the
			// button is hidden does not re-run Init.
			if (VBankClerk.Exist)
				VBankClerk.Instance.productBoughtSuccessEvent += OnProductBoughtSuccess;

			//recount timer, if we have sale
			if (_isInit)
			{
				// Coroutines stop when the object is disabled, so the countdown is restarted from
				// the stored end time rather than resumed.
				StopAllCoroutines();
				StartCoroutine(TimerCoroutine((_endTime - DateTime.Now).TotalSeconds));
			}
		}

		private void OnDisable()
		{
			if (VBankClerk.Exist)
				VBankClerk.Instance.productBoughtSuccessEvent -= OnProductBoughtSuccess;
		}

		/// <summary>
		/// Choose and show sale for this button + start timer for this sale
		/// </summary>
		public void Init()
		{
			// Runs once; a successful sale purchase clears _isInit to pick the next sale.
			if (_isInit || !VBankClerk.Exist) return;

			var salesList = VBankClerk.Instance.GetSalesList();

			//no sales for us
			if (salesList == null || salesList.Count == 0)
			{
				gameObject.SetActive(false);
				return;
			}
			gameObject.SetActive(true);

			var hasSale = false;
			var curLeagueId = NordeRen.Instance.User.Profile.LeagueUID;
			foreach (var sale in salesList)
			{
				if (sale == null || sale.reward == null) continue;

				// Sale times are converted to local time so they compare correctly with
				// DateTime.Now.
				_endTime = sale.endTime.ToLocalTime();
				if (_endTime > DateTime.Now)
				{
					StopAllCoroutines();
					StartCoroutine(TimerCoroutine((_endTime - DateTime.Now).TotalSeconds));
					hasSale = true;

					var reward = sale.reward;
					//gear sale
					if (reward.gears != null && reward.gears.Count > 0)
					{
						saleTypeImage.sprite = saleGearButtonSprite;
						buttonBaseImage.sprite = saleGearBaseButtonSprite;
					}
					//sm sale
					else if (reward.sms != null && reward.sms.Count > 0)
					{
						saleTypeImage.sprite = saleSmButtonSprite;
						buttonBaseImage.sprite = saleSmBaseButtonSprite;
					}
					// Only the first sale still running is shown; its sprites are set from gears
					// before sms.
					break;
				}
			}

			// _endTime keeps the last sale's time even when every sale has ended, so this branch
			// can still mark the button as initialised.
			if (hasSale || _endTime != default(DateTime))
			{
				if (_endTime <= DateTime.Now)
					GameLogger.Log("SaleButton: endTime of sale is less than DateTime.Now!", GameLogger.LogLevel.ERROR);
				_isInit = true;
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// On sale button click show "Sale panel"
		/// </summary>
		private void OnButtonClick()
		{
			VUI.Instance.ShowSalesPanel();
		}

		/// <summary>
		/// Coroutine for sale timer
		/// </summary>
		/// <param name="timeSec"></param>
		/// <returns></returns>
		private IEnumerator TimerCoroutine(double timeSec)
		{
			//set languages time symbols
			string[] timeIds = { "d", "h", "m", "s" };
			// Unit letters follow the device language; every language but Russian gets the English
			// letters.
			if (Application.systemLanguage == SystemLanguage.Russian)
				timeIds = new[] { "д", "ч", "м", "с" };

			//timer loop
			while (timeSec >= 0)
			{
				var sec = TimeSpan.FromSeconds(timeSec);

				//add days to timer
				if (sec.Days == 0)
				{
					timerLabel.fontSize = 22;
					timerLabel.text = string.Format("{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1}", sec.Hours, timeIds[1], sec.Minutes, timeIds[2], sec.Seconds, timeIds[3]);
				}
				else
				{
					timerLabel.text = string.Format("{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}", sec.Days, timeIds[0], sec.Hours, timeIds[1], sec.Minutes, timeIds[2], sec.Seconds, timeIds[3]);
				}

				// Each tick takes one second off, so the label can drift from the real end time by
				// the frame time of each wait.
				timeSec--;
				yield return new WaitForSeconds(1);
			}
		}

		private void OnProductBoughtSuccess(string sku, bool isSale)
		{
			if(isSale)
			{
				_isInit = false;
				Init();
			}
		}
	}
}
