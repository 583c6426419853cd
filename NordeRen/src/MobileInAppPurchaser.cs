using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

namespace NordeRen
{
    /// <summary>
    /// The store side of VBankClerk on mobile (Unity IAP). Init registers the real-money shop
    /// entries and the sales with the store. A bought product stays pending in the store until
    /// VBankClerk confirms it after the server has accepted the purchase, so a purchase the server
    /// never saw is reported again (PendingProductsList).
    /// </summary>
    public class MobileInAppPurchaser : MonoBehaviour, IStoreListener
    {
        private IStoreController _storeController;
        private UnityAction<Product[]> _onInitCompleted;
        private UnityAction<string, bool, Product> _onPurchaseResult;

        /// <summary>
        /// Products bought but not yet confirmed.
        /// </summary>
        public List<Product> PendingProductsList { get; private set; }

        /// <summary>
        /// Entries paid with real money are the ones TryToPurchase sends to the store: no
        /// resource cost, or a cost of 0 or less. Subscriptions are registered as such; the rest
        /// and every sale are consumable.
        /// </summary>
        public void Init(UnityAction<Product[]> onInitCompleted, UnityAction<string, bool, Product> onPurchaseResult)
        {
            _onInitCompleted = onInitCompleted;
            _onPurchaseResult = onPurchaseResult;
            PendingProductsList = new List<Product>();

            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            Dictionary<string, TypeDefs.Shop.ShopEntry> entries = AMonoSingleton<VBankClerk>.Instance.GetShopEntries();
            if (entries != null)
            {
                foreach (TypeDefs.Shop.ShopEntry entry in entries.Values)
                {
                    if (entry.cost == null || entry.cost.count <= 0)
                    {
                        builder.AddProduct(entry.uid, entry.type == TypeDefs.Shop.ShopEntry.ShopEntryType.SUBSCRIPTION ? ProductType.Subscription : ProductType.Consumable);
                    }
                }
            }

            List<TypeDefs.Shop.Sale> sales = AMonoSingleton<VBankClerk>.Instance.GetSalesList();
            if (sales != null)
            {
                foreach (TypeDefs.Shop.Sale sale in sales)
                {
                    builder.AddProduct(sale.uid, ProductType.Consumable);
                }
            }

            UnityPurchasing.Initialize(this, builder);
        }

        public bool IsInitialized()
        {
            return _storeController != null;
        }

        /// <summary>
        /// Null when the store is not initialized or does not know the sku.
        /// </summary>
        public Product GetProduct(string sku)
        {
            if (!IsInitialized())
                return null;

            return _storeController.products.WithID(sku);
        }

        /// <summary>
        /// Opens the store purchase; the result arrives through the purchase callback given to
        /// Init.
        /// </summary>
        public void BuyProduct(string sku)
        {
            if (!IsInitialized())
            {
                GameLogger.Log("[MobileInAppPurchaser] Store is not initialized, cannot buy " + sku, GameLogger.LogLevel.ERROR);
                return;
            }

            _storeController.InitiatePurchase(sku);
        }

        /// <summary>
        /// Completes a pending purchase in the store and returns its product, or null when no
        /// purchase of that sku is pending.
        /// </summary>
        public Product ConfirmPendingPurchase(string sku)
        {
            Product product = PendingProductsList.Find(p => p.definition.id == sku);
            if (product != null)
            {
                _storeController.ConfirmPendingPurchase(product);
                PendingProductsList.Remove(product);
            }
            return product;
        }

        #region IStoreListener
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            _storeController = controller;
            _onInitCompleted(controller.products.all);
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            GameLogger.Log("[MobileInAppPurchaser] Store init failed: " + error, GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// The purchase is kept pending until ConfirmPendingPurchase.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            Product product = e.purchasedProduct;
            PendingProductsList.Add(product);
            _onPurchaseResult(product.definition.id, true, product);
            return PurchaseProcessingResult.Pending;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            GameLogger.Log("[MobileInAppPurchaser] Purchase failed: " + product.definition.id + " " + failureReason, GameLogger.LogLevel.ERROR);
            _onPurchaseResult(product.definition.id, false, product);
        }
        #endregion
    }
}
