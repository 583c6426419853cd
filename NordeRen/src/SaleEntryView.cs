/*
 * Displays one shop sale entry. Init builds its rewards view, icon and localized name, plus either
 * a plain buy button or a sticker layout with old and current price. It then starts a
 * once-per-second countdown to the sale's end and routes clicks to the caller's callback. While
 * enabled it listens for modal panels, freezing the scroll rect given to SetScrollRect while one
 * shows and unfreezing it when one closes.
 */
using System;
using System.Collections;
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class SaleEntryView : MonoBehaviour
    {

        public Text timerLabel;
        public Text priceLabel;
        public Text nameLabel;
        public Image iconImage;
        public Button buyButton;
        public Button stickerButton;

        public GameObject rewardsPrefab;
        public Transform stickerContainer;
        public Text stickerSaleWordLabel;
        public Transform oldPriceContainer;
        public Text oldPrice;
        public Text stickerPriceLabel;

        private ScrollRect _scrollRect;
        public string SaleUID { get; private set; }
        /// <summary>
        /// Sale end converted to local time so it can be compared with DateTime.Now.
        /// </summary>
        private DateTime _endTime;

        private void OnEnable()
        {
            if (_scrollRect != null)
                _scrollRect.enabled = true;
            if(VUI.Exist)
            {
                VUI.Instance.modalPanelStartShowEvent += OnModalPanelStartShow;
                VUI.Instance.modalPanelClosedEvent += OnModalPanelClosed;
            }

            // Unity stops coroutines when an object is disabled, so the countdown restarts here
            // from the stored end time. On the first enable after instantiation SaleUID is still
            // empty, and Init starts the timer instead.
            if(!string.IsNullOrEmpty(SaleUID))
            {
                StopAllCoroutines();
                StartCoroutine(TimerCoroutine((_endTime - DateTime.Now).TotalSeconds));
            }
        }

        private void OnDisable()
        {
            if (VUI.Exist)
            {
                VUI.Instance.modalPanelStartShowEvent -= OnModalPanelStartShow;
                VUI.Instance.modalPanelClosedEvent -= OnModalPanelClosed;
            }
        }

        public void Init(TypeDefs.Shop.Sale sale, UnityAction<TypeDefs.Shop.Sale> clickCallback)
        {
            RewardsView rewardsView = Instantiate(rewardsPrefab, transform, false).GetComponent<RewardsView>();
            // The rewards view is added as the last child; moving the buy button's parent after it
            // keeps the button row last in the layout.
            buyButton.transform.parent.SetAsLastSibling();
            rewardsView.Init(sale.reward);
            SaleUID = sale.uid;
            _endTime = sale.endTime.ToLocalTime();

            Sprite saleIcon = VAssets.Instance.GetIconForSale(sale.headerImage);
            if (saleIcon != null)
            {
                iconImage.sprite = saleIcon;
                // The halloween header image gets a fixed local offset for its icon.
                if (sale != null && !string.IsNullOrEmpty(sale.headerImage) && sale.headerImage.Equals("sale_image_halloween"))
                {
                    Vector3 saleIconPos = new Vector3(-36, 24, 0);
                    iconImage.rectTransform.localPosition = saleIconPos;
                }
            }

            nameLabel.text = VLocale.Instance.Text(sale.name);
            // A sticker sale hides the buy button and adds 100 top padding to its row. It shows
            // the old price text and the localized current price on the sticker, and clicks then
            // come from stickerButton.
            if(!string.IsNullOrEmpty(sale.stickerID))
            {
                stickerContainer.gameObject.SetActive(true);
                stickerSaleWordLabel.text = VLocale.Instance.Text("SID_SALE_WORD_"+sale.stickerID);
                var layoutComponent = buyButton.transform.parent.GetComponent<HorizontalLayoutGroup>();
                layoutComponent.padding.top = 100;
                buyButton.gameObject.SetActive(false);
                oldPriceContainer.gameObject.SetActive(true);
                oldPrice.text = VLocale.Instance.Text("SID_SALE_OLD_PRICE_" + sale.stickerID);
                stickerPriceLabel.text = VBankClerk.Instance.GetLocalizedPriceString(SaleUID);
            }
            else
            {
                buyButton.gameObject.SetActive(true);
                priceLabel.text = VBankClerk.Instance.GetLocalizedPriceString(SaleUID);
            }
                
            StartCoroutine(TimerCoroutine((sale.endTime.ToLocalTime() - DateTime.Now).TotalSeconds));
            if (clickCallback != null)
            {
                TypeDefs.Shop.Sale tempSale = sale;
                if (string.IsNullOrEmpty(sale.stickerID))
                    buyButton.onClick.AddListener(() => clickCallback(tempSale));
                else
                    stickerButton.onClick.AddListener(() => clickCallback(tempSale));
            }
        }

        public void SetScrollRect(ScrollRect scrollRect)
        {
            _scrollRect = scrollRect;
        }

        private IEnumerator TimerCoroutine(double timeSec)
        {
            // Unit suffixes for days, hours, minutes and seconds, with Cyrillic letters when the
            // system language is Russian.
            string[] timeIds = new[] { "d", "h", "m", "s" };
            if(Application.systemLanguage == SystemLanguage.Russian)
                timeIds = new[] { "д", "ч", "м", "с" };

            // Counts down by whole seconds until below zero; a sale that has already ended gives a
            // negative start, so the label is never set.
            while(timeSec >= 0)
            {
                TimeSpan sec = TimeSpan.FromSeconds(timeSec);
                // Days are shown only while at least one remains: 3725 s shows 01h 02m 05s, and
                // 90061 s shows 01d 01h 01m 01s.
                if (sec.Days == 0)
                {
                    timerLabel.text = string.Format("{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1}",
                        sec.Hours, timeIds[1],
                        sec.Minutes, timeIds[2],
                        sec.Seconds, timeIds[3]);
                }
                else
                {
                    timerLabel.text = string.Format("{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}",
                        sec.Days, timeIds[0],
                        sec.Hours, timeIds[1],
                        sec.Minutes, timeIds[2],
                        sec.Seconds, timeIds[3]);
                }
                
                // Each tick subtracts one second to match the one-second wait.
                timeSec -= 1;

                yield return new WaitForSeconds(1.0f);
            }
        }

        private void OnModalPanelClosed(BaseModalPanel panel)
        {
            if (_scrollRect != null)
                _scrollRect.enabled = true;
        }

        /// <summary>
        /// Freezes the parent list while any modal panel starts showing; OnModalPanelClosed
        /// re-enables it.
        /// </summary>
        private void OnModalPanelStartShow(BaseModalPanel panel)
        {
            if (_scrollRect != null)
                _scrollRect.enabled = false;
        }

        /// <summary>
        /// Opens the special move info panel for the move at its own level.
        /// </summary>
        private void OnSMClick(TypeDefs.Character.SMBase smBase)
        {
            VUI.Instance.ShowBattleSpecialMoveInfoPanel(smBase, smBase.lvl.lvl, false, true, false, true);
        }

        private void OnGearClick(TypeDefs.Craft.Gear gear)
        {
            VUI.Instance.ShowGearInfoPanel(gear, false);
        }

        private void OnConsumableClick(string uid)
        {
            var consumable = VConfigs.Instance.GetConsumableByID(uid);
            VUI.Instance.ShowConsumableInfoPanel(consumable, false, true);
        }

        #region chest entry
        /// <summary>
        /// Looks up the chest info for the current user's league and the given chest type and shows
        /// it.
        /// </summary>
        private void OnChestEntryClick(TypeDefs.Consumables.ChestInfo.ChestType type)
        {
            VUI.Instance.ShowChestInfoPanel(
                VConfigs.Instance.GetChestInfoCollection().GetInfoLeagueType(NordeRen.Instance.User.Profile.LeagueUID, type),
                    null, NordeRen.Instance.User.Profile.LeagueUID
                );
        }
        #endregion
    }

}
