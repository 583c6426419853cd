/*
 * Shows what a chest actually gave. Init sets the title from the chest type, wires the collect
 * button and calls FillRewards. FillRewards creates one animated tile per reward entry in a fixed
 * order (resources, consumables, gears, cards, skins, characters) and returns how many it made.
 * Filling also updates the user: new skins and characters are added and reported to analytics, and
 * a card whose owned count equals the reward amount marks the panel as having new cards.
 * Collecting closes the panel and, when no TutorialManager exists, shows hints and processes any
 * delayed reward.
 */
using System.Collections;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Consumables;
using TypeDefs.Craft;
using TypeDefs.General;
using TypeDefs.Resources;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class ChestOpenedPanel : MonoBehaviour
    {
        public const float DELAY_BETWEEN_REWARDS = 0.5f;

        public Text titleLabel;
        public Transform rewardContainer;
        public Transform charsContainer;

        public ResRect2 rewardPrefab;
        public CharInChestView charPrefab;

        public UnityEngine.UI.Button collectButton;

        public RectTransform scrollView;
        public LayoutElement contentLayout;

        private int _panelID;
        /// <summary>
        /// Set during filling and read only on collect, to decide whether the hint animation is
        /// shown.
        /// </summary>
        private bool _hasNewCards;

        /// <summary>
        /// Static cache for GetPrefab, shared by all instances.
        /// </summary>
        private static GameObject _prefab;

        private IEnumerator ChangeContentMinHeightCoroutine()
        {
            // Wait for rewards rects instantiation before change height
            yield return null;

            // Makes the content at least as tall as the scroll view, measured one frame after
            // Init.
            contentLayout.minHeight = scrollView.rect.height;
        }

        public int Init(ChestInfo.ChestType chestType, Reward reward, int panelID)
        {
            _panelID = panelID;

            StartCoroutine(ChangeContentMinHeightCoroutine());

            titleLabel.text = VLocale.Instance.Text("SID_CHEST_" + chestType + "_NAME");
            collectButton.onClick.AddListener(OnCollectButtonClick);
            if (TutorialManager.Exist && TutorialManager.Instance.TutorialIsInProgress)
            {
                TutorialManager.Instance.ChangeRaycast(collectButton.transform, false, false, true, false, true);
                TutorialManager.Instance.SendAnalytics(14);
                // UnityEvent listeners run in the order they were added, so the tutorial's
                // character step runs after OnCollectButtonClick has closed this panel.
                collectButton.onClick.AddListener(TutorialManager.Instance.ShowCharacterPart);
            }

            return FillRewards(reward);
        }

        /// <summary>
        /// Fills rewards in chest panel.
        /// </summary>
        /// <returns>The total amount of rewards.</returns>
        private int FillRewards(Reward reward)
        {
            // One counter spans all categories, so each tile appears DELAY_BETWEEN_REWARDS after
            // the previous one. Tile n starts at 0.3 + 0.5n seconds, so the third tile starts at
            // 1.3 s, even though characters go into a different container.
            int rewardsCount = 0;

            var resources = reward.ress;
            if (resources != null)
            {
                foreach (var res in resources)
                {
                    // Zero-count resources and zero-weight consumables get no tile and do not
                    // advance the delay. Gears, cards, skins and characters have no such filter.
                    if (res.count == 0)
                    {
                        continue;
                    }

                    ResRect2 view = Instantiate(rewardPrefab, rewardContainer, false);
                    view.InitRes(res);
                    view.ShowWithAnimation(0.3f + rewardsCount * DELAY_BETWEEN_REWARDS);
                    // Only resource tiles carry a ResourceContainer holding their Resource,
                    // attached after the tile is initialised.
                    view.gameObject.AddComponent<ResourceContainer>().Res = res;
                    rewardsCount++;
                }
            }

            var consumables = reward.consums;
            if (consumables != null)
            {
                foreach (var consum in consumables)
                {
                    if (consum.weight == 0)
                    {
                        continue;
                    }

                    ResRect2 view = Instantiate(rewardPrefab, rewardContainer, false);
                    view.InitConsum(consum.uid, consum.weight);
                    view.ShowWithAnimation(0.3f + rewardsCount * DELAY_BETWEEN_REWARDS);
                    rewardsCount++;
                }
            }

            var gears = reward.gears;
            if (gears != null)
            {
                foreach (var gear in gears)
                {
                    ResRect2 view = Instantiate(rewardPrefab, rewardContainer, false);
                    view.InitGear(gear);
                    VAnalytics.Instance.GearAdd(gear.rarity.ToString());
                    view.ShowWithAnimation(0.3f + rewardsCount * DELAY_BETWEEN_REWARDS);
                    rewardsCount++;
                }
            }

            var cards = reward.sms;

            if (cards != null)
            {
                foreach (var card in cards)
                {
                    ResRect2 view = Instantiate(rewardPrefab, rewardContainer, false);
                    view.InitSM(card.uid, card.weight, true);
                    view.ShowWithAnimation(0.3f + rewardsCount * DELAY_BETWEEN_REWARDS);
                    rewardsCount++;

                    // Checking stops after the first match. A card counts as new when the user's
                    // current count for its uid equals the amount in this reward, such as a weight
                    // of 3 with 3 owned.
                    if (!_hasNewCards)
                    {
                        if (NordeRen.Instance.User.GetSMCurrentCardsCount(card.uid) == card.weight)
                        {
                            _hasNewCards = true;
                        }
                    }
                }
            }

            bool hasSkins = false;

            var skins = reward.skins;

            if (skins != null)
            {
                foreach (var skin in skins)
                {
                    ResRect2 view = Instantiate(rewardPrefab, rewardContainer, false);
                    view.InitSkin(skin.first, skin.second);
                    view.ShowWithAnimation(0.3f + rewardsCount * DELAY_BETWEEN_REWARDS);
                    rewardsCount++;
                    // Adds the skin to the user under its icon name, built from the character uid
                    // and the skin name.
                    NordeRen.Instance.User.AddNewSkin(VAssets.Instance.GetCharacterIconName(skin.first, skin.second));
                    VAnalytics.Instance.SkinRecieved(skin.first,
                        VAnalytics.CharBoughtSource.CHEST, skin.second);
                }

                hasSkins = skins.Count > 0;
            }

            bool hasChars = false;

            var characters = reward.characters;
            if (characters != null)
            {
                foreach (var character in characters)
                {
                    CharInChestView view = Instantiate(charPrefab, charsContainer, false);
                    // Passing false keeps the new-character label visible, and the name stays
                    // hidden.
                    view.Init(character, false);
                    view.ShowWithAnimation(0.3f + rewardsCount * DELAY_BETWEEN_REWARDS);
                    rewardsCount++;
                    NordeRen.Instance.User.AddNewCharacter(character);
                    VAnalytics.Instance.CharacterRecieved(character,
                        VAnalytics.CharBoughtSource.CHEST, "default");
                }

                hasChars = characters.Count > 0;
            }

            // The collection notification and collection refresh happen once, however many skins
            // or characters came in.
            if (hasSkins || hasChars)
            {
                VUI.Instance.ShowCollectionNotification();
                NordeRen.Instance.User.UpdateMyCollection();
            }

            return rewardsCount;
        }

        private void OnCollectButtonClick()
        {
            VUI.Instance.ShowResourcesAddedVFX(rewardContainer);
            VUI.Instance.ClosePanel(_panelID);

            // The check is only on TutorialManager existing, not on a tutorial being in progress.
            // Whenever it exists, the hint, the SM notification update and the delayed reward are
            // all skipped.
            if (TutorialManager.Exist)
            {
                return;
            }

            if (_hasNewCards)
            {
                VUI.Instance.ShowHintAnimation(true);
            }

            VUI.Instance.UpdateSMNotification();
            NordeRen.Instance.User.ProcessDelayedReward();
        }

        public static GameObject GetPrefab()
        {
            // Comparing a Unity object to null also catches a destroyed one, so the prefab is
            // reloaded if it was destroyed.
            if (_prefab == null)
            {
                _prefab = VAssets.Instance.GetEventPanelPrefab("ChestOpenedPanel");
            }

            return _prefab;
        }
    }
}
