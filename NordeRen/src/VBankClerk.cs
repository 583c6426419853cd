using SimpleJSON;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Events;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using System;
using UnityEngine.SceneManagement;

namespace NordeRen
{
	public class VBankClerk : AMonoSingleton<VBankClerk> 
	{
		public const string SUB_ID_WEEK = "com.elmevex.vrss.subs_week";
		public const string SUB_ID_MONTH = "com.elmevex.vrss.subs_month";
		public const string SUB_ID_YEAR = "com.elmevex.vrss.subs_year";
		public const string SUB_ID_WEEK_HALF = "com.elmevex.vrss.subs_week_half";
		public const string SUB_ID_MONTH_HALF = "com.elmevex.vrss.subs_month_half";
		public const string SUB_ID_YEAR_HALF = "com.elmevex.vrss.subs_year_half";

		private const int HOURS_BETWEEN_SALES_SHOW = 24;
		private const int HOURS_BETWEEN_SUBS_SHOW = 24;

		private MobileInAppPurchaser _mobilePurchaser;
		private TypeDefs.Shop.SaleCollection _saleCollection;
		public event UnityAction<string, bool> productBoughtSuccessEvent;

		protected override bool DontDOnLoad 
		{ 
			get { return true; }
		}

		protected override void Init()
		{
			base.Init();
			if(Application.isMobilePlatform)
			{
				_mobilePurchaser = gameObject.AddComponent<MobileInAppPurchaser>();
			}
		}
		////////////////////
		////// START
		////////////////////
		public override void StartUp() 
		{
			AMonoSingleton<VServer>.Instance.OPS.GetAvailableSales(OnGetAvailableSalesResponse);
		}

		////////////////////
		////// TO PURCHASE
		////////////////////	
		public void TryToPurchase(string sku) 
		{
			TypeDefs.Shop.ShopEntry shopEntry = GetShopEntryOrDailyOffer(sku);
			// A sale is looked up only when no shop entry or daily offer matches the sku, so a
			// shop entry wins over a sale with the same uid.
			TypeDefs.Shop.Sale sale = shopEntry == null ? GetSale(sku) : null;

			if(shopEntry != null || sale != null)
			{
				// Sales carry no cost here, so a null cost means a real-money purchase.
				TypeDefs.Resources.Resource cost = shopEntry == null ? null : shopEntry.cost;
				
				GameLogger.Log("[VBankClerk] Try purchase: " + sku, GameLogger.LogLevel.WARNING);

				// The daily bonus is never sent to the app store, even on mobile; it goes straight
				// to the server purchase path.
				bool isDailyBonus = shopEntry != null && shopEntry.uid.Equals("DailyBonus");

				if(_mobilePurchaser != null && !isDailyBonus)
				{
					// Sales and entries with no positive resource cost are paid with real money:
					// the server must approve the sku before the store purchase opens, in
					// OnCheckShopEntryResponse.
					if(sale != null || cost == null || cost.count <= 0)
					{
						AMonoSingleton<VAnalytics>.Instance.PurchaseInit(sku);
						CheckShopEntry(sku);
					}
					// Another purchases, like for coins or gems
					else OnPurcahseResult(sku, true, null);
				}
				else // Simulate success
				{
					// With no mobile purchaser, as in the Editor, every purchase is reported as a
					// success and reaches the server with placeholder receipt values.
					OnPurcahseResult(sku, true, null);
				}
			}
			else 
			{
				GameLogger.Log("[VBankClerk] Cant find ShopEntry: uid = " + sku, GameLogger.LogLevel.ERROR);
			}
		}

		////////////////////
		////// SHOP INFO
		////////////////////	
		
		public Dictionary<string, TypeDefs.Shop.ShopEntry> GetShopEntries() 
		{
			TypeDefs.Shop.ShopCollection collection = AMonoSingleton<VConfigs>.Instance.GetShopCollection();
			if(collection == null) 
			{
				GameLogger.Log("ShopCollection is null!", GameLogger.LogLevel.ERROR);
				return null;
			}
			
			// Returns a copy of the dictionary, so adding or removing keys does not change the
			// config collection, but the ShopEntry objects are shared, which lets
			// OnMobileInitCompleted write costString onto them.
			return new Dictionary<string, TypeDefs.Shop.ShopEntry>(collection.entries);
		}

		/// <summary>
		/// Gets the shop entry or daily offer.
		/// </summary>
		/// <returns>The shop entry or daily offer.</returns>
		/// <param name="sku">Sku. (UID)</param>
		public TypeDefs.Shop.ShopEntry GetShopEntryOrDailyOffer(string sku)
		{
			TypeDefs.Shop.ShopEntry entry = null;

			// A daily offer with the same sku takes priority over the regular shop entry.
			if(AMonoSingleton<NordeRen>.Instance.User.Profile.DailyOffer != null)
			{
				entry = AMonoSingleton<NordeRen>.Instance.User.Profile.DailyOffer.GetOffer(sku);
			}

			if(entry == null)
            {
				entry = GetShopEntry(sku);
			}

			return entry;
		}

		public TypeDefs.Shop.ShopEntry GetShopEntry(string sku)
        {
			return AMonoSingleton<VConfigs>.Instance.GetShopCollection().GetEntry(sku);
		}

		public TypeDefs.Shop.Sale GetSale(string sku)
		{
			if (_saleCollection != null && _saleCollection.collection != null)
			{
				foreach (var sale in _saleCollection.collection)
				{
					if (sale.uid == sku)
					{
						return sale;
					}
				}
			}

			return null;
		}

		public int GetExchangeRate(TypeDefs.Resources.ResType resType)
		{
			TypeDefs.Shop.ShopCollection collection = AMonoSingleton<VConfigs>.Instance.GetShopCollection();
			if (collection != null)
			{
				return collection.GetExchangeRate(resType);
			}

			GameLogger.Log("ShopCollection is null", GameLogger.LogLevel.ERROR);
			// With no collection the rate falls back to 1, so one unit of the resource is valued
			// at one unit of the target.
			return 1;
		}

		/// <summary>
		/// Gets the gems cost for resources.
		/// Used to determine, how many gems need to be exchanged for resources, 
		/// in order to display user-friendly price for not enough rewards/resources
		/// </summary>
		/// <returns>The gems cost for resources.</returns>
		/// <param name="ress">Ress.</param>
		public TypeDefs.Resources.Resource GetGemsCostFor(List<TypeDefs.Resources.Resource> ress) 
		{
			return AMonoSingleton<VConfigs>.Instance.GetShopCollection().GetGemsCostFor(ress);
		}
		
		/// <summary>
		/// Gets the gems cost for resource.
		/// Used to determine, how many gems need to be exchanged for resources, 
		/// in order to display user-friendly price for not enough rewards/resources
		/// </summary>
		/// <returns>The gems cost for resource.</returns>
		/// <param name="res">Res.</param>
		public TypeDefs.Resources.Resource GetGemsCostFor(TypeDefs.Resources.Resource res) 
		{
			return AMonoSingleton<VConfigs>.Instance.GetShopCollection().GetGemsCostFor(res);
		}

		////////////////////
		////// PURCHASING
		////////////////////
        /// <summary>
        /// Called when Unity completes the mobile platform's IAP initialization process.
        /// This is initiated on game startup, once the mobile platform is known.
        /// </summary>
        /// <param name="all">All.</param>
        public void OnMobileInitCompleted(Product[] all)
		{
			Dictionary<string, TypeDefs.Shop.ShopEntry> entries = GetShopEntries();
			foreach(Product product in all)
			{
				string sku = product.definition.id;
				// Only products the store reports as purchasable get the store's localized price;
				// other entries keep their existing costString.
				if(entries != null && product.availableToPurchase && entries.ContainsKey(sku))
				{
					entries[sku].costString = product.metadata.localizedPriceString;
				}
			}

            // The sales panel waits for store init because CheckSalesWereShownDaily needs store
            // metadata for every sale.
            AMonoSingleton<VBankClerk>.Instance.CheckSalesWereShownDaily();
		}

		/// <summary>
		/// It may happen, that notification about purchare comes when user is disconnected from server. 
		/// In this case server don't know about purchase and until user connected to server app won't show info 
		/// about non-consumable purchases.
		/// To avoid it, we send all pending purchases to server, when user live it menu, which means, that user connected.
		/// </summary>
		public void SendPendingPurchasesToServer()
		{
			// Each pending product is sent again as a successful result with its receipt.
			// OnPurcahseResult does nothing unless the game server is connected, so products stay
			// pending until a call made while connected.
			if(_mobilePurchaser != null && _mobilePurchaser.PendingProductsList != null)
			{
				foreach(var product in _mobilePurchaser.PendingProductsList)
				{
					OnPurcahseResult(product.definition.id, true, product);
				}
			}
		}

		////////////////////
		////// CHECK SHOP ENTRY
		////////////////////
		public void CheckShopEntry(string shopSKU) 
		{
			AMonoSingleton<VServer>.Instance.OPS.CheckShopEntry(shopSKU, 
				delegate(OperationResponse response, bool error) 
				{
					// The sku is captured in the closure because the server response does not
					// carry it back.
					OnCheckShopEntryResponse(response, error, shopSKU);
				});
		}

		////////////////////
		////// SALE
		////////////////////
		
		/// <summary>
		/// Gets the list of sales.
		/// </summary>
		/// <returns>The sale collection or null.</returns>
		public List<TypeDefs.Shop.Sale> GetSalesList()
		{
			if(_saleCollection != null)
            {
				return _saleCollection.collection;
			}
			return null;
		}

		/// <summary>
		/// Gets the localized price string (taken from GooglePlayStore or AppStore) or string - if not found.
		/// </summary>
		/// <returns>The localized price string.</returns>
		/// <param name="shopSKU">Shop UID.</param>
		public string GetLocalizedPriceString(string shopSKU)
        {
			if (_mobilePurchaser != null && !string.IsNullOrEmpty(shopSKU))
			{
				if (_mobilePurchaser.IsInitialized())
				{
					Product product = _mobilePurchaser.GetProduct(shopSKU);
					if (product != null && product.metadata != null)
					{
						return product.metadata.localizedPriceString;
					}
				}
			}
			// "-" is the placeholder shown while the store is uninitialized, on non-mobile
			// platforms, or when the sku is unknown to the store.
			return "-";
		}
        /// <summary>
        /// Shows the special sales offers one time per defined time.
        /// </summary>
        /// <returns></returns>
        public bool CheckSalesWereShownDaily()
        {
            // The panel is not shown during the tutorial, outside the Main scene, or while the
            // store is still initializing. In that last case OnMobileInitCompleted calls this
            // again.
            if (_saleCollection == null || (AMonoSingleton<TutorialManager>.Exist && AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress) 
                || !SceneManager.GetActiveScene().name.Equals("Main") || (_mobilePurchaser != null && !_mobilePurchaser.IsInitialized()))
				return false;

			if (_saleCollection.collection.Count > 0)
			{
				DateTime lastTimeShown = AMonoSingleton<VConfigs>.Instance.SalesLastTimeShown;
				// If the last time shown is the default DateTime, the gap is huge, so the first
				// check always shows the panel.
				if ((DateTime.Now - lastTimeShown).TotalHours >= HOURS_BETWEEN_SALES_SHOW)
				{
					if (_mobilePurchaser != null)
					{
						var sales = AMonoSingleton<VBankClerk>.Instance.GetSalesList();
						foreach (var sale in sales)
						{
							Product product = _mobilePurchaser.GetProduct(sale.uid);
							if (product == null || product.metadata == null)
							{
								// If any sale is missing store metadata, the whole panel is
								// skipped and the timestamp is not updated, so it is tried again
								// on the next call.
								return false;
							}
						}
					}

					// The timestamp is set before the panel opens, so the 24-hour gap counts from
					// this show.
					AMonoSingleton<VConfigs>.Instance.SalesLastTimeShown = DateTime.Now;
					AMonoSingleton<VUI>.Instance.ShowSalesPanel();
					return true;
				}
			}
            return false;
		}
        /// <summary>
        /// Shows the special subscribtions panel defined time.
        /// </summary>
        /// <returns></returns>
        public bool CheckSubsWereShownDaily()
        {
			if((AMonoSingleton<TutorialManager>.Exist && AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress) 
				|| !SceneManager.GetActiveScene().name.Equals("Main"))
				return false;
			
			var subsEntries = AMonoSingleton<VConfigs>.Instance.GetShopCollection().GetEntriesOfType(TypeDefs.Shop.ShopEntry.ShopEntryType.SUBSCRIPTION);

			if (subsEntries.Count > 0)
			{
				DateTime lastTimeShown = AMonoSingleton<VConfigs>.Instance.SubsLastTimeShown;
				if ((DateTime.Now - lastTimeShown).TotalHours >= HOURS_BETWEEN_SUBS_SHOW)
				{
					AMonoSingleton<VConfigs>.Instance.SubsLastTimeShown = DateTime.Now;
					AMonoSingleton<VUI>.Instance.ShowJoinVersusVipPanel();
					return true;
				}
			}
			return false;
		}

		public bool IsPurchaserInitialized()
        {
			if(Application.isMobilePlatform && _mobilePurchaser != null)
            {
				return _mobilePurchaser.IsInitialized();
            }
			return false;
		}

        #region PRIVATE
        /// <summary>
        /// Raises the purcahse result event.
        /// </summary>
        /// <param name="sku">Sku.</param>
        /// <param name="success">If set to <c>true</c> success.</param>
        /// <param name="product">Product.</param>
        private void OnPurcahseResult(string sku, bool success, Product product)
		{
			GameLogger.Log(string.Format("[VBankClerk] OnPurchaseResult: {0} {1} {2}", sku, success, product), GameLogger.LogLevel.WARNING);

			// A failure is only logged; no success event fires and nothing is confirmed, so the
			// store keeps the purchase pending.
			if (!success)
			{
				GameLogger.Log("[VBankClerk] Purchase is not succeseed! " + sku, GameLogger.LogLevel.ERROR);
			}
			else if (AMonoSingleton<VServer>.Instance.State == VServer.ConnectionState.CONNECTED_TO_GAME_SERVER)
			{
				TypeDefs.Shop.ShopEntry.ShopEntryType enteryType = GetTypeOfShopEntry(sku);
				TypeDefs.Shop.ShopEntry.SubscriptionType subscriptionType = ShopEntryUidToSubscriptionType(sku);
				if(_mobilePurchaser != null && product != null)
                {
					JSONNode json = JSON.Parse(product.receipt);
					// ToString on a SimpleJSON string node keeps its surrounding quotes;
					// RemoveQuotes strips them.
					string storeName = json["Store"].ToString();
					string signature = "empty";
					string jsonString = "empty";
					// Payload is itself a JSON string inside the receipt, so it is parsed a second
					// time to reach signature and json.
					JSONNode receiptJSON = JSON.Parse(json["Payload"]);

					signature = receiptJSON["signature"];
					jsonString = receiptJSON["json"];

					// A missing field gives null, which is not "empty", so RemoveQuotes turns it
					// into "empty" anyway.
					if (signature != "empty")
					{
						signature = RemoveQuotes(signature);
					}
					if (jsonString != "empty")
					{
						jsonString = RemoveQuotes(jsonString);
					}
					storeName = RemoveQuotes(storeName);
					BuyEntry(sku, storeName, product.transactionID, jsonString, signature, enteryType, subscriptionType);
				}		
				else
                {
					// Fake parameters for testing in Editor
					BuyEntry(sku, "QWE", "ASD", "ZXC", "123", enteryType, subscriptionType);
				}		
			}
		}

		private TypeDefs.Shop.ShopEntry.ShopEntryType GetTypeOfShopEntry(string sku)
        {
			// Anything unknown as a shop entry or daily offer is treated as a SALE.
			TypeDefs.Shop.ShopEntry.ShopEntryType type = TypeDefs.Shop.ShopEntry.ShopEntryType.SALE;

			TypeDefs.Shop.ShopEntry entry = GetShopEntryOrDailyOffer(sku);
			if (entry != null)
            {
				type = entry.type;
            }
            else
            {
				TypeDefs.Shop.Sale sale = GetSale(sku);
				if(sale != null)
                {
					type = TypeDefs.Shop.ShopEntry.ShopEntryType.SALE;
				}
            }
			return type;
		}

		public static TypeDefs.Shop.ShopEntry.SubscriptionType ShopEntryUidToSubscriptionType(string uid)
        {
			if (string.IsNullOrEmpty(uid))
			{
				return TypeDefs.Shop.ShopEntry.SubscriptionType.NONE;
			}

			// The full-price and _HALF ids give the same subscription period.
			if (uid == SUB_ID_WEEK || uid == SUB_ID_WEEK_HALF)
			{
				return TypeDefs.Shop.ShopEntry.SubscriptionType.WEEK;
			}
			if (uid == SUB_ID_MONTH || uid == SUB_ID_MONTH_HALF)
			{
				return TypeDefs.Shop.ShopEntry.SubscriptionType.MONTH;
			}
			if (uid == SUB_ID_YEAR || uid == SUB_ID_YEAR_HALF)
			{
				return TypeDefs.Shop.ShopEntry.SubscriptionType.YEAR;
			}
			return TypeDefs.Shop.ShopEntry.SubscriptionType.NONE;
		}

		/// <summary>
		/// Buying logic.
		/// </summary>
		/// <param name="sku">Sku.</param>
		/// <param name="storeName">Store name.</param>
		/// <param name="transactionID">Transaction ID.</param>
		/// <param name="purchaseInfo">Purchase info.</param>
		/// <param name="signature">Signature.</param>
		/// <param name="entryType">Entry type.</param>
		/// <param name="subscriptionType">Subscription type.</param>
		private void BuyEntry(string sku, string storeName, string transactionID, string purchaseInfo, string signature, 
			TypeDefs.Shop.ShopEntry.ShopEntryType entryType, TypeDefs.Shop.ShopEntry.SubscriptionType subscriptionType)
		{
			AMonoSingleton<NordeRen>.Instance.User.BuyShopEntry(sku, storeName, transactionID, purchaseInfo,
				signature, entryType, subscriptionType, delegate (bool isSuccess, string skuFromServer) 
				{
					// The sku from the server is ignored; the locally requested sku is used for
					// confirming and for the event.
					OnBuyShopEntryResponse(isSuccess, sku);
				});
		}

		private void OnBuyShopEntryResponse(bool isSuccess, string sku)
		{
			GameLogger.Log(string.Format("[VBankClerk] OnBuyShopEntryResponse: {0} {1}", sku, isSuccess), GameLogger.LogLevel.WARNING);

			if (isSuccess && _mobilePurchaser != null)
			{
				// The store purchase is confirmed only after the server reports success, so a
				// failed server check leaves it pending to be sent again.
				Product product = _mobilePurchaser.ConfirmPendingPurchase(sku);
				AMonoSingleton<VAnalytics>.Instance.PurchaseCompelete(product);
			}

			TypeDefs.Shop.Sale sale = GetSale(sku);
			if (isSuccess && sale != null)
			{
				// A bought sale is removed from the local list, so GetSale no longer finds it and
				// it cannot be bought twice in this session.
				_saleCollection.collection.Remove(sale);
			}

			if (isSuccess && productBoughtSuccessEvent != null)
			{
				// The second argument tells listeners whether the sku was a sale.
				productBoughtSuccessEvent.Invoke(sku, sale != null);
			}
		}

		private void OnCheckShopEntryResponse(OperationResponse response, bool error, string shopSKU)
		{
			if (error == true) 
			{
				return;
			}

			GameLogger.Log(string.Format("[VBankClerk] OnCheckShopEntryResponse: {0} {1}", shopSKU, response), GameLogger.LogLevel.WARNING);

			if (response.Parameters.ContainsKey((byte)TypeDefs.Codes.ParameterCode.RESULT))
			{
				bool result = (bool)response.Parameters[(byte)TypeDefs.Codes.ParameterCode.RESULT];
				if (result && _mobilePurchaser != null)
				{
					// The store purchase opens only if the server returns a true RESULT; a
					// missing result or an error does nothing.
					_mobilePurchaser.BuyProduct(shopSKU);
				}
			}
		}

		private void OnGetAvailableSalesResponse(OperationResponse response, bool error) 
		{
			if(error == true) 
			{
				return;
			}
			
			if(response.Parameters.ContainsKey((byte)TypeDefs.Codes.ResponseParameterCode.SaleList))
			{
				_saleCollection = TypeDefs.Utils.Serializable<TypeDefs.Shop.SaleCollection>.FromByteArray(
					(byte[])response.Parameters[ (byte)TypeDefs.Codes.ResponseParameterCode.SaleList ] );
				
				if(_mobilePurchaser != null) 
				{
					// Store init starts only after sales arrive, so OnMobileInitCompleted can
					// check sale products against store metadata.
					_mobilePurchaser.Init(OnMobileInitCompleted, OnPurcahseResult);
				}
				else
                {
					CheckSalesWereShownDaily();
				}
				AMonoSingleton<VUI>.Instance.InitSaleButtonInMainMenu();
			}
		}

		private string RemoveQuotes(string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				GameLogger.Log("ERROR! RemoveQuotes: string is null or empty!", GameLogger.LogLevel.VERBOSE);
				// "empty" is the same marker OnPurcahseResult uses for missing receipt fields.
				return "empty";
			}

			string newStr = str;
			// Quotes are checked on the original string, so a lone `"` has both checks match.
			// Removing the first one leaves newStr empty, and the second Remove then throws.
			if (str[0] == '\"')
			{
				newStr = newStr.Remove(0, 1);
			}
			if (str[str.Length - 1] == '\"')
			{
				newStr = newStr.Remove(newStr.Length - 1, 1);
			}
			
			return newStr;
		}
        #endregion
    }
}
