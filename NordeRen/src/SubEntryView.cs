/*
 * Renders one subscription shop entry as a purchase button, with a price label worded by
 * subscription period and a row of reward views joined by plus signs. Init stores the entry's uid
 * so that a click can start the purchase through the bank clerk singleton.
 */
using System.Collections.Generic;
using TypeDefs.Consumables;
using TypeDefs.General;
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class SubEntryView : MonoBehaviour
    {
        public Button button;
        public Text priceLabel;
        public Transform rewardContainer;
        public ResRect rewardViewPrefab;
        public Transform plusView;

        /// <summary>
        /// Set by Init and read by OnButtonClick as the purchase id.
        /// </summary>
        private string shopEntryUID;

        public void Init(TypeDefs.Shop.ShopEntry shopEntry)
        {
            shopEntryUID = shopEntry.uid;
            button.onClick.AddListener(OnButtonClick);

            // A null or empty cost string is shown as NONE.
            string priceString = "NONE";
            if (!string.IsNullOrEmpty(shopEntry.costString))
            {
                priceString = shopEntry.costString;
            }
            
            // Weekly uids use the free-trial text, with the price inserted into its format string.
            // Monthly and yearly uids append a localized per-period suffix. Any other uid leaves
            // priceLabel's text unchanged.
            if (shopEntry.uid == "com.elmevex.vrss.subs_week" || shopEntry.uid == "com.elmevex.vrss.subs_week_half")
            {
                priceLabel.text = string.Format(AMonoSingleton<VLocale>.Instance.Text("SID_FREETRIAL_DESC"), priceString);
            }
            else if (shopEntry.uid == "com.elmevex.vrss.subs_month" || shopEntry.uid == "com.elmevex.vrss.subs_month_half")
            {
                priceLabel.text = priceString + " / " + AMonoSingleton<VLocale>.Instance.Text("SID_PERMONTH");
            }
            else if (shopEntry.uid == "com.elmevex.vrss.subs_year" || shopEntry.uid == "com.elmevex.vrss.subs_year_half")
            {
                priceLabel.text = priceString + " / " + AMonoSingleton<VLocale>.Instance.Text("SID_PERYEAR");
            }

            AddRewards(shopEntry.reward, rewardContainer);
        }

        public void SetNotActive()
        {
            priceLabel.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }

        private void OnButtonClick()
        {
            AMonoSingleton<VBankClerk>.Instance.TryToPurchase(shopEntryUID);
        }

        private void AddRewards(Reward reward, Transform parent)
        {
            if (parent == null)
            {
                return;
            }

            int k = 0;

            // CHESTS
            Dictionary<ChestInfo.ChestType, int> dicChestSameTypes = new Dictionary<ChestInfo.ChestType, int>();
            // Chests are grouped by type so that duplicates become one view with a count. For
            // example, chests [A, A, B] give two views: A with 2 and B with 1.
            foreach (ChestInfo.ChestType chestType in reward.chests)
            {
                if (dicChestSameTypes.ContainsKey(chestType))
                {
                    dicChestSameTypes[chestType]++;
                }
                else
                {
                    dicChestSameTypes.Add(chestType, 1);
                }
            }

            foreach(KeyValuePair<ChestInfo.ChestType, int> pair in dicChestSameTypes)
            {
                // k counts the views already placed, so a plus view goes before every reward
                // except the first.
                if (k > 0)
                {
                    Instantiate(plusView, parent, false);
                }
                Instantiate(rewardViewPrefab, parent, false).InitChest(pair.Key, false, true, pair.Value);
                k++;
            }

            // SUBSCRIPTION
            if (k > 0)
            {
                Instantiate(plusView, parent, false);
            }

            // The subscription view is always added after the chests, so every resource that
            // follows gets a plus view in front of it.
            Instantiate(rewardViewPrefab, parent, false).InitSubscription();
            k++;
            
            // RESOURCES
            foreach (Resource res in reward.ress)
            {
                if (k > 0)
                {
                    Instantiate(plusView, parent, false);
                }
                Instantiate(rewardViewPrefab, parent, false).Init(res, true);
                k++;
            }
        }
    }
}
