/*
 * Builds and runs a subscription offer panel. Init adds views for four boost types taken from the
 * config list and binds the week, month and year subscription entries. It also starts a delayed
 * fade-in of the close button and subscribes to the bank clerk's purchase event. OnDestroy removes
 * that subscription again. A later subscription purchase closes the top general panel. OnEnable,
 * on a panel that has already run Init, cuts the fade short so the close button is usable at once.
 */
using System.Collections.Generic;
using DG.Tweening;
using TypeDefs.Boosts;
using TypeDefs.Shop;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class JoinVersusVipPanel : MonoBehaviour
    {
        public Button closeButton;
        public CanvasGroup closeButtonCanvasGroup;
        public Transform boostsContainer;
        public SubBoostView boostViewPrefab;
        public SubEntryView subEntryViewWeek;
        public SubEntryView subEntryViewMonth;
        public SubEntryView subEntryViewYear;
        public GameObject subAgreement;

        private const float DELAY_SHOW_CLOSE = 5f;
        private const float CLOSE_BUTTON_FADE_TIME = 0.5f;

        /// <summary>
        /// Set only at the end of Init. OnEnable and OnDestroy check it so they act only on a panel
        /// that has finished setting up.
        /// </summary>
        private bool _isInit;

        private void OnEnable()
        {
            // When the panel is shown again after Init, the delayed fade is skipped and the close
            // button becomes usable at once.
            if (_isInit)
            {
                // Killing the pending tween stops its delayed fade. ShowCloseButton then forces
                // alpha to 1 instead of leaving it partly faded.
                closeButtonCanvasGroup.DOKill();
                ShowCloseButton();
            }
        }

        private void OnDestroy()
        {
            // Unsubscribing only after Init matches the single subscription Init made. The Exist
            // check skips the call when the bank clerk singleton is no longer present.
            if (_isInit && AMonoSingleton<VBankClerk>.Exist)
            {
                AMonoSingleton<VBankClerk>.Instance.productBoughtSuccessEvent -= OnProductBoughtSuccess;
            }
        }

        public void Init(UnityAction closeCallback)
        {
            // Init subscribes and adds listeners without removing them, so it must run only once
            // per instance.
            AMonoSingleton<VBankClerk>.Instance.productBoughtSuccessEvent += OnProductBoughtSuccess;

            List<BoostInfo> boostInfoList = AMonoSingleton<VConfigs>.Instance.GetBoostInfoList();
            foreach (BoostInfo boostInfo in boostInfoList)
            {
                // Only these four boost IDs get a view and any other ID is skipped. Views appear
                // in the order of the config list.
                if (boostInfo.ID == BoostID.TELEPORT
                    || boostInfo.ID == BoostID.SHIELD
                    || boostInfo.ID == BoostID.SAW
                    || boostInfo.ID == BoostID.LIGHTNING)
                {
                    // Passing false keeps the view's local transform values relative to the
                    // container rather than its world position.
                    Instantiate(boostViewPrefab, boostsContainer, false).Init(boostInfo);
                }
            }

            ShopCollection shopCollection = AMonoSingleton<VConfigs>.Instance.GetShopCollection();
            // The "_half" SKU takes priority when it exists. The full-price SKU is the fallback,
            // and if neither exists the entry is hidden.
            ShopEntry shopEntryWeek = shopCollection.GetEntry("com.elmevex.vrss.subs_week_half");
            if (shopEntryWeek == null)
            {
                shopEntryWeek = shopCollection.GetEntry("com.elmevex.vrss.subs_week");
            }

            if (shopEntryWeek != null)
            {
                subEntryViewWeek.Init(shopEntryWeek);
            }
            else
            {
                subEntryViewWeek.SetNotActive();
                GameLogger.Log("ShopCollection dont have week!", GameLogger.LogLevel.ERROR);
            }

            ShopEntry shopEntryMonth = shopCollection.GetEntry("com.elmevex.vrss.subs_month_half");
            if (shopEntryMonth == null)
            {
                shopEntryMonth = shopCollection.GetEntry("com.elmevex.vrss.subs_month");
            }

            if (shopEntryMonth != null)
            {
                subEntryViewMonth.Init(shopEntryMonth);
            }
            else
            {
                subEntryViewMonth.SetNotActive();
                GameLogger.Log("ShopCollection dont have month!", GameLogger.LogLevel.ERROR);
            }

            ShopEntry shopEntryYear = shopCollection.GetEntry("com.elmevex.vrss.subs_year_half");
            if (shopEntryYear == null)
            {
                shopEntryYear = shopCollection.GetEntry("com.elmevex.vrss.subs_year");
            }

            if (shopEntryYear != null)
            {
                subEntryViewYear.Init(shopEntryYear);
            }
            else
            {
                subEntryViewYear.SetNotActive();
                GameLogger.Log("ShopCollection dont have year!", GameLogger.LogLevel.ERROR);
            }

            // With a null callback no listener is added here, so clicking close does nothing from
            // this panel.
            if (closeCallback != null)
            {
                closeButton.onClick.AddListener(closeCallback);
            }

            // The button is made non-interactable before activation, so it cannot be clicked while
            // the delay and fade are running.
            closeButton.interactable = false;
            closeButton.gameObject.SetActive(true);
            // From() starts the button at alpha 0 and fades it up to its current alpha. The button
            // stays non-interactable for 5 s plus 0.5 s.
            closeButtonCanvasGroup
                .DOFade(0f, CLOSE_BUTTON_FADE_TIME)
                .From()
                .SetDelay(DELAY_SHOW_CLOSE)
                .OnComplete(OnCloseButtonShowingComplete);

            // The agreement block is shown on every platform except Android.
            subAgreement.SetActive(Application.platform != RuntimePlatform.Android);

            _isInit = true;
        }

        /// <summary>
        /// Tween completion handler. It ends in the same state as the OnEnable shortcut, through
        /// the shared ShowCloseButton.
        /// </summary>
        private void OnCloseButtonShowingComplete()
        {
            ShowCloseButton();
        }

        private void ShowCloseButton()
        {
            // Alpha is set explicitly because the close button can be shown here without the tween
            // reaching its end.
            closeButtonCanvasGroup.alpha = 1f;
            closeButton.gameObject.SetActive(true);
            closeButton.interactable = true;
        }

        private void OnProductBoughtSuccess(string sku, bool isSale)
        {
            // Sale purchases and empty SKUs never close the panel. Only a successful subscription
            // purchase closes the top panel.
            if (isSale || string.IsNullOrEmpty(sku))
            {
                return;
            }

            // The SKU is looked up through the bank clerk. If no entry comes back, or the entry is
            // not a subscription, the panel stays open.
            ShopEntry shopEntry = AMonoSingleton<VBankClerk>.Instance.GetShopEntry(sku);
            if (shopEntry != null && shopEntry.type == ShopEntry.ShopEntryType.SUBSCRIPTION)
            {
                AMonoSingleton<VUI>.Instance.CloseTopGeneralPanel();
            }
        }

        public static GameObject GetPrefab()
        {
            // Looks up this panel's prefab by name among the main-scene prefabs.
            return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("JoinVersusVipPanel");
        }
    }
}
