/*
 * Shows a received reward and applies its new characters and skins. Init fills the description and
 * reward views, adds each new character and skin to the user, reports each to analytics, shows one
 * collection notification if anything new arrived, and for a daily bonus with an active VIP boost
 * puts a VIP boost view first among the rewards. OnOKClick plays the resources-added effect for
 * the reward's resource views and closes the panel by the ID from Init.
 */
using System.Collections.Generic;
using TypeDefs.Boosts;
using TypeDefs.General;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class NewResourcesPanel : MonoBehaviour
    {
        private const int NUM_COLUMNS_IN_ROW = 3;

        public Text descLabel;
        public RewardsView rewardsView;
        public GameObject newBoostGO;
        
        private int _currRewardIndex;
        private Transform _currentContainer;
        private int _panelID;

        public void Init(Reward reward, string descriptionText, int panelID, bool hasNewBoost, bool isDailyBonus)
        {
            // A null reward sets up nothing, leaving the labels and _panelID as they were.
            if (reward == null)
            {
                return;
            }
            
            _panelID = panelID;

            // A null or empty description is replaced with the localized default text.
            if (string.IsNullOrEmpty(descriptionText))
            {
                descriptionText = VLocale.Instance.Text("SID_NEW_RESS");
            }

            descLabel.text = descriptionText;

            rewardsView.Init(reward);

            // A null character list is treated as empty; each new character is added to the user
            // and reported with source OTHER and the skin label "default".
            List<string> newCharsID = reward.characters ?? new List<string>();
            if (newCharsID.Count > 0)
            {
                foreach (string charID in newCharsID)
                {
                    NordeRen.Instance.User.AddNewCharacter(charID);
                    VAnalytics.Instance.CharacterRecieved(charID, VAnalytics.CharBoughtSource.OTHER, "default");
                }
            }

            // In each skin pair, first is the character and second the skin; the user stores the
            // icon name built from both, and analytics gets them separately.
            List<StringPair> newSkins = reward.skins;
            if (newSkins.Count > 0)
            {
                foreach (StringPair skin in newSkins)
                {
                    NordeRen.Instance.User.AddNewSkin(VAssets.Instance.GetCharacterIconName(skin.first, skin.second));
                    VAnalytics.Instance.SkinRecieved(skin.first, VAnalytics.CharBoughtSource.OTHER, skin.second);
                }
            }

            // One collection notification covers all new characters and skins together.
            if (newCharsID.Count > 0 || newSkins.Count > 0)
            {
                VUI.Instance.ShowCollectionNotification();
            }

            if (hasNewBoost)
            {
                newBoostGO.SetActive(true);
            }

            BoostInfo vipBoost = NordeRen.Instance.User.GetBoost(BoostID.VIP);
            // The VIP view appears only for a daily bonus while the user holds a VIP boost; it is
            // created inside the rewards view and moved to the first sibling so it shows before
            // the rewards.
            if (isDailyBonus && vipBoost != null)
            {
                GameObject vipBoostViewGo = Instantiate(VAssets.Instance.GetMainScenePrefab("BoostVipView"), rewardsView.transform, false);
                SubBoostView subBoostView = vipBoostViewGo.GetComponent<SubBoostView>();
                // If the prefab lacks SubBoostView, the created object stays without Init and
                // keeps its prefab position and alignment.
                if (subBoostView != null)
                {
                    subBoostView.transform.SetAsFirstSibling();
                    subBoostView.Init(BoostID.VIP);

                    HorizontalLayoutGroup horLayoutGroup = subBoostView.GetComponent<HorizontalLayoutGroup>();
                    if (horLayoutGroup != null)
                    {
                        horLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
                    }
                }
            }
        }

        /// <summary>
        /// The effect runs only when the rewards view produced resource views; the panel closes
        /// either way.
        /// </summary>
        public void OnOKClick()
        {
            List<Transform> resViewsList = rewardsView.ResViewsList;
            if (resViewsList != null && resViewsList.Count > 0)
            {
                VUI.Instance.ShowResourcesAddedVFX(resViewsList);
            }
            
            VUI.Instance.ClosePanel(_panelID);
        }
        
        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("NewResPanel");
        }
    }
}
