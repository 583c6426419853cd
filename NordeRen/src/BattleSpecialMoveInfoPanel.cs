/*
 * Fills a shared info panel in one of three modes, chosen by which Init overload runs: a special
 * move with its level, description and effect icons; a consumable's icon and localized texts; or a
 * gear description. In gear mode with a success callback, the panel subscribes to the user's
 * gear-sell event and shows a priced sell button. The button opens a yes/no prompt, and Yes sends
 * the sell request and waits. OnGearSellResponse then unsubscribes, closes the panel and, on
 * success, reports the sold gear's Guid. OnDestroy drops the subscription if the panel goes away
 * first.
 */
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class BattleSpecialMoveInfoPanel : MonoBehaviour
    {
        public GameObject titleDescriptionContainer;

        public Text titleLabel;
        public Text descriptionLabel;

        public GameObject buttonsContainer;
        public Button button;

        public GameObject specialMoveContainer;
        public CharItemsIcon smView;
        public Transform eValsBaseContainer;
        public GameObject effectsLine;
        public Transform moreEffectsContainer;
        public Transform smEffectPrefab;

        public GameObject consuable;
        public Image consumableImage;

        public GearDescriptionPanel gearContainer;

        public Button sellGearButton;
        public GameObject sellGearSellContainer;
        public GameObject sellGearWaitLabel;

        /// <summary>
        /// The gear shown; its guid and equipedOnChar are sent with the sell request.
        /// </summary>
        private TypeDefs.Craft.Gear _gear;
        private UnityAction<System.Guid> _successSellGearCallback;

        /// <summary>
        /// The modal wrapping this panel, closed after a sell response or a No answer.
        /// </summary>
        private ModalPanel _panel;
        private ModalPanel _yesNoPanel;

        /// <summary>
        /// Unsubscribes in case the panel is destroyed before a sell response arrives. The
        /// NordeRen.Exist check avoids touching the instance during teardown.
        /// </summary>
        private void OnDestroy()
        {
            if (NordeRen.Exist)
            {
                NordeRen.Instance.User.onGearSellEvent -= OnGearSellResponse;
            }
        }

        /// <summary>
        /// Hides the consumable view and shows a non-clickable card at lvl; the description text is
        /// also chosen by lvl.
        /// </summary>
        public void Init(SMBase specialMoveInfo, int lvl, bool isShowNumCards = false, bool isShowMana = true)
        {
            specialMoveContainer.SetActive(true);
            consuable.SetActive(false);

            smView.InitSM(specialMoveInfo, null, true, isShowNumCards, isShowMana);
            smView.MakeNotClickable();
            smView.SetSMLevel(lvl);

            titleLabel.text = VConfigs.Instance.GetSMTitle(specialMoveInfo.uid);
            descriptionLabel.text = VConfigs.Instance.GetSMDescription(specialMoveInfo.uid, lvl);

            SetSMEffects(specialMoveInfo);
        }

        /// <summary>
        /// Acts only when a button is assigned; see SetButtonResources.
        /// </summary>
        public void InitButton(UnityAction btnCallback, Resource resource)
        {
            if (button != null)
            {
                SetButtonResources(btnCallback, resource);
            }
        }

        /// <summary>
        /// Texts come from locale keys built around the consumable uid, in the form
        /// SID_CONS_&lt;uid&gt;_NAME and SID_CONS_&lt;uid&gt;_DESC.
        /// </summary>
        public void Init(TypeDefs.Consumables.ConsumableInfo consumableInfo)
        {
            specialMoveContainer.SetActive(false);
            consuable.SetActive(true);

            consumableImage.sprite = VAssets.Instance.GetIconForConsumable(consumableInfo.data.uid);
            titleLabel.text = VLocale.Instance.Text("SID_CONS_" + consumableInfo.data.uid + "_NAME");
            descriptionLabel.text = VLocale.Instance.Text("SID_CONS_" + consumableInfo.data.uid + "_DESC");
        }

        /// <summary>
        /// Hides the special-move, consumable and title views. Without a success callback, no sell
        /// button is set up and no event is subscribed.
        /// </summary>
        public void Init(TypeDefs.Craft.Gear gear, ModalPanel panel, UnityAction<System.Guid> successSellGearCallback)
        {
            _gear = gear;
            _panel = panel;
            _successSellGearCallback = successSellGearCallback;

            specialMoveContainer.SetActive(false);
            consuable.SetActive(false);
            titleDescriptionContainer.SetActive(false);

            gearContainer.gameObject.SetActive(true);
            gearContainer.SetSelectedGearDescription(gear);

            if (successSellGearCallback != null)
            {
                // Removed in OnGearSellResponse or, if no response has come yet, in OnDestroy.
                NordeRen.Instance.User.onGearSellEvent += OnGearSellResponse;
                SetupSellGearButton();
            }
        }

        /// <summary>
        /// The shown price is the first craft cost's count divided by its maxCount (1 when maxCount
        /// is 0 or less), truncated to int: a count of 100 with maxCount 3 shows 33. Without craft
        /// info the button stays hidden and an error is logged.
        /// </summary>
        private void SetupSellGearButton()
        {
            TypeDefs.Craft.CraftInfo craftInfo = VConfigs.Instance.GetCraftInfo();
            if (craftInfo != null)
            {
                buttonsContainer.SetActive(true);
                sellGearButton.gameObject.SetActive(true);
                // AddListener appends, so each call of this method adds another
                // OnClickSellGearButton listener.
                sellGearButton.onClick.AddListener(OnClickSellGearButton);

                Resource r = craftInfo.craftCost[0];

                float minGearLevel = r.maxCount;
                if (minGearLevel <= 0)
                {
                    minGearLevel = 1;
                }

                sellGearButton.GetComponentInChildren<ResourceContainer>().Init(new Resource(r.type, (int)(r.count / minGearLevel), -1), false, true);
            }
            else
            {
                GameLogger.Log("BattleSpecialMoveInfoPanel. CraftInfo dont exists", GameLogger.LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Runs on both success and failure. It unsubscribes, disables the sell button, swaps the
        /// wait label back for the price and closes the panel. Only success plays the resource VFX
        /// and passes the guid to the callback.
        /// </summary>
        private void OnGearSellResponse(bool isSuccess, System.Guid guid)
        {
            NordeRen.Instance.User.onGearSellEvent -= OnGearSellResponse;
            sellGearButton.interactable = false;
            sellGearSellContainer.SetActive(true);
            sellGearWaitLabel.SetActive(false);

            if (isSuccess)
            {
                VUI.Instance.ShowResourcesAddedVFX(sellGearSellContainer.transform);
                if (_successSellGearCallback != null)
                    _successSellGearCallback(guid);
            }

            VUI.Instance.ClosePanel(_panel.ID);
        }

        private void OnClickSellGearButton()
        {
            // The prompt is kept so Yes can close it.
            _yesNoPanel = VUI.Instance.ShowYesNoPanel(OnClickYesSellGearButton, OnClickNoSellGearButton, VLocale.Instance.Text("SID_GEAR_SELL_SURE"));
        }

        /// <summary>
        /// Shows the wait label and makes the overlay unclickable, so an outside click can't
        /// dismiss the panel before the response; OnGearSellResponse closes it.
        /// </summary>
        private void OnClickYesSellGearButton()
        {
            sellGearSellContainer.SetActive(false);
            sellGearWaitLabel.SetActive(true);

            NordeRen.Instance.User.SellGear(_gear.guid, _gear.equipedOnChar);

            _panel.SetOverlayClickable(false);

            if (_yesNoPanel != null)
            {
                VUI.Instance.ClosePanel(_yesNoPanel.ID);
                _yesNoPanel = null;
            }
        }

        /// <summary>
        /// No disables the sell button and closes the whole item panel.
        /// </summary>
        private void OnClickNoSellGearButton()
        {
            sellGearButton.interactable = false;
            VUI.Instance.ClosePanel(_panel.ID);
        }

        /// <summary>
        /// Each EVals adds its base icon to eValsBaseContainer and each extra effect icon to
        /// moreEffectsContainer, skipping empty sprite names. A container with no icons is hidden,
        /// and the separator line appears only when both have icons.
        /// </summary>
        private void SetSMEffects(SMBase specialMoveInfo)
        {
            List<EVals> eVals = specialMoveInfo.lvl.eVals;

            bool isEValsBase = false;
            bool isMoreEffects = false;
            foreach (EVals eval in eVals)
            {
                if (!string.IsNullOrEmpty(eval.eValsBase.spriteName))
                {
                    CreateEffect(eval.eValsBase.spriteName, smEffectPrefab, eValsBaseContainer);
                    isEValsBase = true;
                }

                foreach (EValsBase moreEffect in eval.moreEffects)
                {
                    if (!string.IsNullOrEmpty(moreEffect.spriteName))
                    {
                        CreateEffect(moreEffect.spriteName, smEffectPrefab, moreEffectsContainer);
                        isMoreEffects = true;
                    }
                }
            }

            eValsBaseContainer.gameObject.SetActive(isEValsBase);
            moreEffectsContainer.gameObject.SetActive(isMoreEffects);
            effectsLine.SetActive(isEValsBase && isMoreEffects);

        }

        private Transform CreateEffect(string effectSpriteName, Transform prefab, Transform parent)
        {
            Transform trnsf = Instantiate(prefab, parent, false);
            trnsf.GetComponentInChildren<Image>().sprite = VAssets.Instance.GetIconForEffect(effectSpriteName);

            return trnsf;
        }

        /// <summary>
        /// Shows the button row and appends btnCallback; the first ResourceContainer found in the
        /// panel's children shows the cost.
        /// </summary>
        private void SetButtonResources(UnityAction btnCallback, Resource resource)
        {
            button.gameObject.SetActive(true);
            buttonsContainer.SetActive(true);
            button.onClick.AddListener(btnCallback);

            ResourceContainer resourceContainer = GetComponentInChildren<ResourceContainer>();
            if (resourceContainer != null)
            {
                resourceContainer.Init(resource, false, true);
            }
        }

        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetGeneralUIPrefab("BattleSpecialMoveInfoPanel");
        }

    }
}
