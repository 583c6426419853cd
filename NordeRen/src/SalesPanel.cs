/*
 * Lists the current shop sales in a modal panel and keeps the list in step with the sales source.
 * Each enable reconciles the existing entry views with the current sales list. A successful sale
 * purchase removes its entry and closes the panel once none remain. Scrolling stays off until the
 * panel's show animation completes, and then is allowed only with more than one sale.
 */
using System.Collections;
using System.Collections.Generic;
using TypeDefs.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class SalesPanel : MonoBehaviour
    {
        public ScrollRect scrollView;
        public Transform salesContainer;
        public SaleEntryView saleEntryViewPrefab;

        /// <summary>
        /// Entry views currently shown, in creation order; the list is created in InitSales.
        /// </summary>
        private List<SaleEntryView> _saleViewsList;
        private ModalPanel _panel;

        private void OnEnable()
        {
            // Subscribes to purchases and rebuilds the list on every enable; OnDisable removes the
            // handler.
            VBankClerk.Instance.productBoughtSuccessEvent += OnProductBoughtSuccess;
            InitSales(VBankClerk.Instance.GetSalesList());
            scrollView.enabled = true;
        }

        private void OnDisable()
        {
            if (VBankClerk.Exist)
                VBankClerk.Instance.productBoughtSuccessEvent -= OnProductBoughtSuccess;

            if(_panel != null)
                _panel.showCompleteEvent -= OnShowComplete;
        }

        #region init
        public void Init(ModalPanel panel)
        {
            _panel = panel;
            // from inspector init is done, to prevent scrolling while init and animation is proceed
            scrollView.enabled = false;
            _panel.showCompleteEvent += OnShowComplete;
        }

        private void InitSales(List<Sale> salesList)
        {
            if (salesList == null)
                return;


            // Works on a copy so matched sales can be removed without touching the caller's list.
            List<Sale> tempList = new List<Sale>(salesList);
            if (_saleViewsList == null)
                _saleViewsList = new List<SaleEntryView>();

            // Check if sale isn't expired
            for (int i = _saleViewsList.Count - 1; i >= 0; --i)
            {
                SaleEntryView viewSale = _saleViewsList[i];
                // Walking backwards lets RemoveAt run without skipping views. For example, views A
                // and B checked against sales B and C destroy A, keep B and leave only C to be
                // created.
                Sale sale = GetSaleFromList(viewSale.SaleUID, tempList);
                if (sale != null)
                    tempList.Remove(sale);
                else
                {
                    _saleViewsList.RemoveAt(i);
                    Destroy(viewSale.gameObject);
                }
            }

            // Init sales that are't in sales list
            foreach(Sale sale in tempList)
            {
                InitSaleEntryView(sale);
            }

            // disable scrolling if only one sale
            if (_saleViewsList.Count <= 1)
                scrollView.enabled = false;

            // Runs only when there is a first entry whose height can be read.
            if (_saleViewsList.Count > 0)
                StartCoroutine(ChangeHeightCoroutine());
        }

        private IEnumerator ChangeHeightCoroutine()
        {
            // Waits two frames so the layout has sized the first entry before its height is copied
            // into this panel's minimum height.
            yield return null;
            yield return null;
            GetComponent<LayoutElement>().minHeight = _saleViewsList[0].GetComponent<RectTransform>().sizeDelta.y;
        }

        private void InitSaleEntryView(Sale sale)
        {
            SaleEntryView entryView = Instantiate(saleEntryViewPrefab, salesContainer, false);
            entryView.Init(sale, OnSaleEntryClick);
            _saleViewsList.Add(entryView);
        }

        private void OnSaleEntryClick(Sale sale)
        {
            VBankClerk.Instance.TryToPurchase(sale.uid);
        }
        #endregion

        private void OnShowComplete()
        {
            _panel.showCompleteEvent -= OnShowComplete;
            // Runs after the show animation and, unlike the check in InitSales, also turns
            // scrolling back on when there are several sales.
            scrollView.enabled = (_saleViewsList.Count > 1);
        }

        #region utils
        private Sale GetSaleFromList(string sku, List<Sale> salesList)
        {
            foreach (Sale sale in salesList)
            {
                // Sales are matched by uid.
                if (sale.uid == sku)
                    return sale;
            }

            return null;
        }
        #endregion

        // event callbacks
        #region shop events callbacks
        private void OnProductBoughtSuccess(string sku, bool isSale)
        {
            if (isSale && !string.IsNullOrEmpty(sku) && _saleViewsList != null)
            {
                // Only the first view with the bought uid is removed; an empty list then closes
                // the whole panel.
                for (int i = _saleViewsList.Count - 1; i >= 0; --i)
                {
                    if(_saleViewsList[i].SaleUID == sku)
                    {
                        Destroy(_saleViewsList[i].gameObject);
                        _saleViewsList.RemoveAt(i);
                        break;
                    }
                }

                if (_saleViewsList != null && _saleViewsList.Count == 0)
                    VUI.Instance.ClosePanel(_panel.ID);
            }
        }
        #endregion

        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetGeneralUIPrefab("SalesPanel");
        }
    }
}
