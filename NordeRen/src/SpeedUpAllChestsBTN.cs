/*
 * Offers one paid action that finishes every chest timer at once. Refresh hides the button while
 * any chest slot is empty or already openable; otherwise it shows the cost from GetSPeedUpCost.
 * OnClick asks for confirmation and SpeedUpChest sends the server request. OnResponse applies the
 * returned resources and, on success, hides the button, marks all chests open and reports the cost
 * to analytics.
 */
using UnityEngine;
using UnityEngine.UI;
using TypeDefs;

namespace NordeRen
{
	/// <summary>
	/// Contains logic for speed up all chest button
	/// Hides button when there is at least one slot without chest
	/// </summary>
	public class SpeedUpAllChestsBTN : MonoBehaviour
	{
		public Text costStr;

		void Start()
		{
			//на старте, если в инвентаре есть пустой слот, то кнопку скрываем
			Refresh();
		}

		private void OnDisable()
		{
			// Unregisters OnResponse for the SpeedUpChest operation whenever the button is
			// disabled.
			if (VServer.Exist)
				VServer.Instance.RemoveOpCallback(TypeDefs.Codes.OperationCode.SpeedUpChest, OnResponse);
		}

		public void OnClick()
		{
			VUI.Instance.ShowYesNoPanel(SpeedUpChest, null, VLocale.Instance.Text("SID_SPEEDUP_CHEST_SURE"), GetSPeedUpCost());
		}

		void SpeedUpChest()
		{
			// Closes the confirmation panel before the request is sent.
			VUI.Instance.CloseTopPanel();
			if(VServer.Exist)
				VServer.Instance.OPS.SpeedUpChest(0, true, OnResponse);
		}

		public void Refresh()
		{
			if (HasFreeSlot())
			{
				gameObject.SetActive(false);
			}
			else
			{
				costStr.text = GetSPeedUpCost().ToString();
				this.gameObject.SetActive(true);
			}
		}

		bool HasFreeSlot()
		{
			if (NordeRen.Exist)
			{
				TypeDefs.General.UserInventory inventory = NordeRen.Instance.User.Profile.Inventory;
				if (inventory != null && inventory.ChestSlots != null)
				{
					foreach (TypeDefs.Consumables.ChestSlot slot in inventory.ChestSlots)
					{
						// Either case returns true, which makes Refresh hide the button.
						if (slot.free)
						{
							//есть пустой слот
							return true;
						}
						else if (CanOpenSlot(slot))
						{
							//есть незаконченный таймер в этом слоте
							return true;
						}
					}
				}
			}
			return false;
		}

		bool CanOpenSlot(TypeDefs.Consumables.ChestSlot slot)
		{
			// A slot is openable when its timer was started (both times set) and no time remains.
			if (slot.remainedTime <= 0 && slot.startTime != default(System.DateTime) && slot.endTime != default(System.DateTime) )
				return true;
			return false;
		}

		int GetSPeedUpCost()
		{
			if (VConfigs.Exist && NordeRen.Exist && VBankClerk.Exist && NordeRen.Instance.User != null)
			{
				var inventory = NordeRen.Instance.User.Inventory;
				var chestsInfo = VConfigs.Instance.GetChestInfoCollection();
				if (inventory != null && inventory.ChestSlots != null && chestsInfo != null)
				{
					int exchangeRate = VBankClerk.Instance.GetExchangeRate(TypeDefs.Resources.ResType.GEMS);
					int remainedTime = 0;

					float boostCoef = 1.0f;
					var boost = NordeRen.Instance.User.GetBoost(TypeDefs.Boosts.BoostID.CHEST_TIME);
					if (boost != null)
					{
						boostCoef = boost.boostCoef;
					}

					//подсчитываем оставшийся таймер для каждого из слотов
					foreach (TypeDefs.Consumables.ChestSlot slot in inventory.ChestSlots)
					{
						if (slot.remainedTime > 0)
                        {
							// Each slot's time is converted separately and rounded up. For
							// example, 125 at a rate of 60 gives ceil(2.08) = 3. Started slots
							// with no time left add nothing.
							remainedTime += Mathf.CeilToInt(((float)slot.remainedTime) / exchangeRate);
						}
						else if (slot.startTime == default(System.DateTime) && slot.endTime == default(System.DateTime))	//если таймер не начался
                        {
							var timerData = chestsInfo.GetTimerForType(slot.cType);
							if (timerData != null)
							{
								// Unstarted slots use the configured timer for their chest type,
								// scaled by the CHEST_TIME boost. For example, 3600 at coefficient
								// 0.5 gives 1800, which becomes 30 at a rate of 60.
								int timer = (int)(timerData.data * boostCoef);
								remainedTime += Mathf.CeilToInt(((float)timer) / exchangeRate);
							}
							else
							{	//не можем посчитать, т.к. не смогли определить таймер
								GameLogger.Log("SpeedUpAllChestsBTN.GetSPeedUpCost: Cant get timer for chest type - " + slot.cType, GameLogger.LogLevel.ERROR);
							}
						}
					}
					// The sum is scaled by the configured speed-up coefficient and truncated to
					// int.
					return (int)(remainedTime * VConfigs.Instance.SpeedUpChestCoef());
				}
			}
			// Returned when any singleton or the inventory data is missing, so the shown cost is
			// large rather than zero.
			return 9999999;
		}

		void OnResponse(ExitGames.Client.Photon.OperationResponse response, bool error)
		{
			//было ли открытие
			bool openSpeedUp = false;
			byte key = (byte)TypeDefs.Codes.ResponseParameterCode.BoolData;
			if (response.Parameters.ContainsKey(key))
			{
				openSpeedUp = (bool)response.Parameters[key];
			}

			byte ressKey = (byte)TypeDefs.Codes.ResponseParameterCode.ResourceList;
			if(response.Parameters.ContainsKey(ressKey))
            {
				// Resources from the response are applied whether or not the speed-up succeeded.
				TypeDefs.Resources.ResourceList clientRess = TypeDefs.Utils.Serializable<TypeDefs.Resources.ResourceList>.FromByteArray((byte[])response.Parameters[ressKey]);
				if(clientRess != null)
                {
					NordeRen.Instance.User.SetResourceList(clientRess.ress);
				}
            }

			//если сервер ответил cool, то открываем все слоты
			if (openSpeedUp && NordeRen.Exist)
			{
                gameObject.SetActive(false);
				NordeRen.Instance.User.MakeAllChestsOpen();

				//подсчет для аналитики
				int hcCostEvent = 0;
				byte key1 = (byte)TypeDefs.Codes.ResponseParameterCode.IntData;
				if(response.Parameters.ContainsKey(key1))
                {
					// The analytics cost defaults to 0 when the response has no IntData.
					hcCostEvent = (int)response.Parameters[key1];
				}
				VAnalytics.Instance.OpenAllChests(hcCostEvent);
			}
		}
	}
}
