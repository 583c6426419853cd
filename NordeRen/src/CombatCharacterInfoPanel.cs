/*
 * Builds the in-combat character info panel. Init records the character and the gear-disabled
 * flag, picks the level to display, then fills in stats, an innate field, gear icons and active
 * effect rows, in that order. Gear icons and effect rows are instantiated from prefabs under their
 * parent transforms. The effects section reads live combat state from the CombatController
 * singleton, so it is only filled during a combat whose models are initialized. Clicking a gear
 * icon swaps the icon row for a description panel, and the close button swaps them back.
 */
using System.Collections.Generic;
using TypeDefs.Character;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class CombatCharacterInfoPanel : MonoBehaviour
    {
        public Text nameLabel;

        public Text nameLvlLabel;

        public Image avatarImage;

        public ModifiersContainer modifiersContainer;

        public GameObject effectDescPrefab;

        public Transform positiveEffectsParent;

        public Transform negativeEffectsParent;

        public GameObject effectsContainer;

        public GameObject upperSeparatorLine;

        public GameObject lowerSeparatorLine;

        public Transform innateParent;

        public GameObject innatePrefab;

        public Transform gearsParent;

        public GameObject gearsPrefab;

        public GearDescriptionPanel gearDescPanel;

        public Button gearClosePanelButton;

        public GameObject gearDontWorkLabel;

        /// <summary>
        /// Set once by Init and read by every Init* helper, so none of those helpers can run before
        /// Init.
        /// </summary>
        private TypeDefs.Character.Character _character;

        /// <summary>
        /// When true, the not-working label is shown and gear icons are marked with
        /// SetGearUsedInTower unless the gear carries GEAR_DENIED. An empty gear list then
        /// collapses to a short strip instead of being hidden.
        /// </summary>
        private bool _gearDontWork;

        public void Init(TypeDefs.Character.Character character, string playerName, int id, bool isMyTeam, bool gearDontWork = false)
        {
            _character = character;
            _gearDontWork = gearDontWork;
            nameLabel.text = playerName;
            // In Brawl combat every character is shown at the brawl level from the challenge
            // config instead of its own Level. The same value is passed to InitStats, so the stats
            // and the label agree.
            int num = ((AMonoSingleton<NordeRen>.Instance.MM.ArenaProps.combatType == TypeDefs.Combat.ArenaProperties.CombatType.Brawl) ? AMonoSingleton<VConfigs>.Instance.GetChallengesData().brawlInfo.charLvl : character.Level);
            nameLvlLabel.text = character.Name + "  lvl " + num;
            InitStats(num);
            InitInnates();
            // Minimum and available are both 3: a character with one gear gets one real icon and
            // two locked placeholders.
            InitGears(3, 3);
            InitEffects(id, isMyTeam);
            // The close button is optional in the prefab, so the listener is only added when it
            // exists.
            if (gearClosePanelButton != null)
            {
                gearClosePanelButton.onClick.AddListener(OnCloseGearPanelClick);
            }
        }

        private void InitStats(int lvl)
        {
            avatarImage.sprite = AMonoSingleton<VAssets>.Instance.GetIconForCharacter(_character.UID, _character.ActiveSkinID);
            modifiersContainer.InitModifiers(AMonoSingleton<VConfigs>.Instance.GetCharInfoByUID(_character.UID), _character, lvl, _gearDontWork);
        }

        private void InitInnates()
        {
            // Either reference can be left unassigned in the prefab, and then no innate field is
            // created.
            if (innateParent != null && innatePrefab != null)
            {
                GameObject gameObject = Object.Instantiate(innatePrefab, innateParent, false);
                InnateFieldView component = gameObject.GetComponent<InnateFieldView>();
                if (component != null)
                {
                    component.Init(_character.UID);
                }
            }
        }

        private void InitGears(int minNumSlots, int numAvailableSlots)
        {
            int num = 0;
            List<TypeDefs.Craft.Gear> gears = _character.Gears;
            gearDontWorkLabel.SetActive(_gearDontWork);
            if (gears != null && gears.Count > 0)
            {
                foreach (TypeDefs.Craft.Gear item in gears)
                {
                    GameObject gameObject = Object.Instantiate(gearsPrefab, gearsParent, false);
                    // Skipped entries do not advance num, so slot indices stay contiguous across
                    // the icons that were actually created.
                    if (!(gameObject != null))
                    {
                        continue;
                    }
                    CharItemsIcon component = gameObject.GetComponent<CharItemsIcon>();
                    if (!(component != null))
                    {
                        continue;
                    }
                    // Each icon's click opens its own gear, because the foreach variable is
                    // captured per iteration. A slot is marked available while num is below
                    // numAvailableSlots, so with a limit of 3 only a fourth or later gear is
                    // passed false.
                    component.InitGear(item, delegate
                    {
                        OnGearClick(item);
                    }, num < numAvailableSlots, num, false);
                    // With gear disabled, gears whose effects list GEAR_DENIED keep their normal
                    // look; all others are marked as used in tower.
                    if (_gearDontWork && !item.effects.Contains("GEAR_DENIED"))
                    {
                        component.SetGearUsedInTower();
                    }
                    num++;
                }
            }
            else if (_gearDontWork)
            {
                // No gears while gear is disabled: the icon row is hidden, but its parent stays
                // visible and is resized to 540 by 28.
                gearsParent.gameObject.SetActive(false);
                gearsParent.parent.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(540f, 28f);
            }
            else
            {
                // No gears while gear works: the whole gear section is hidden. The placeholder
                // loop below still runs and fills the hidden parent.
                gearsParent.parent.gameObject.SetActive(false);
            }
            // Pads up to minNumSlots. With 1 gear, 3 - 1 = 2 placeholders at indices 1 and 2. With
            // 4 gears the result is -1 and nothing is added.
            int missingSlots = minNumSlots - (gears != null ? gears.Count : 0);
            if (missingSlots <= 0)
            {
                return;
            }
            for (int i = 0; i < missingSlots; i++)
            {
                GameObject slotObject = Object.Instantiate(gearsPrefab, gearsParent, false);
                if (slotObject != null)
                {
                    CharItemsIcon slotIcon = slotObject.GetComponent<CharItemsIcon>();
                    if (slotIcon != null)
                    {
                        // Placeholders get no gear and no click handler, and are then made
                        // unavailable. Here num advances even when instantiation fails.
                        slotIcon.InitGear(null, null, num < numAvailableSlots, num, false);
                        slotIcon.MakeUnavailable();
                    }
                }
                num++;
            }
        }

        private void InitEffects(int id, bool isMyTeam)
        {
            // Without a combat controller, a combat state or initialized models, the effects
            // section is left exactly as the prefab has it.
            if (!AMonoSingleton<CombatController>.Exist || AMonoSingleton<CombatController>.Instance.CombatState == null || !AMonoSingleton<CombatController>.Instance.CombatVisuals.ModelsInitialized)
            {
                return;
            }
            TypeDefs.Combat.CombatCharacter characterByID = AMonoSingleton<CombatController>.Instance.CombatState.GetCharacterByID(id);
            if (characterByID == null)
            {
                GameLogger.Log("CombatCharacter is null for id = " + id, GameLogger.LogLevel.ERROR);
                return;
            }
            // For an enemy that is not visible, only E_INVISIBLE is listed, so the viewer only
            // learns that it is invisible. Characters on the viewer's own team always show every
            // effect.
            bool flag = characterByID.visible || isMyTeam;
            List<TypeDefs.Combat.Effect> effects = characterByID.Effects;
            foreach (TypeDefs.Combat.Effect item in effects)
            {
                if (flag || item.uid == "E_INVISIBLE")
                {
                    FillEffect(item);
                }
            }
            // childCount already includes the rows FillEffect just instantiated. When both parents
            // are empty, the whole effects block is hidden.
            if (positiveEffectsParent.childCount == 0 && negativeEffectsParent.childCount == 0)
            {
                effectsContainer.SetActive(false);
                return;
            }
            effectsContainer.SetActive(true);
            positiveEffectsParent.gameObject.SetActive(positiveEffectsParent.childCount > 0);
            negativeEffectsParent.gameObject.SetActive(negativeEffectsParent.childCount > 0);
            upperSeparatorLine.SetActive(true);
            // The lower separator divides the two groups, so it appears only when both groups have
            // rows.
            lowerSeparatorLine.SetActive(positiveEffectsParent.childCount > 0 && negativeEffectsParent.childCount > 0);
        }

        private void FillEffect(TypeDefs.Combat.Effect effect)
        {
            if (!(effectDescPrefab != null))
            {
                return;
            }
            Sprite iconForEffect = AMonoSingleton<VAssets>.Instance.GetIconForEffect(effect.spriteName);
            // An effect whose sprite name has no icon is skipped entirely rather than shown
            // without an icon.
            if (!(iconForEffect == null))
            {
                // Any impact other than Negative goes into the positive group.
                GameObject gameObject = Object.Instantiate(effectDescPrefab, ((effect.impact != EValsBase.Impact.Negative) ? positiveEffectsParent : negativeEffectsParent), false);
                EffectDescriptionBlock component = gameObject.GetComponent<EffectDescriptionBlock>();
                component.iconImage.sprite = iconForEffect;
                component.descritionLabel.text = GetEffectDescriptionFromUID(effect);
            }
        }
        private string GetEffectDescriptionFromUID(TypeDefs.Combat.Effect effect)
        {
            // The description key is built as SID_ + uid + _DESC, for example SID_E_DOT_DESC for
            // E_DOT.
            string text = AMonoSingleton<VLocale>.Instance.Text("SID_" + effect.uid + "_DESC");
            // A second entry in vals only acts as a percent marker: its presence appends %, and
            // its value is never read.
            if (effect.vals != null && effect.vals.Count > 0)
            {
                string value = string.Empty;
                value = effect.vals[0].ToString();
                switch (effect.uid)
                {
                    case "E_TRIGGER_SM":
                        value = string.Empty;
                        break;
                    case "E_DMG_IGNORE":
                        value = "<" + value;
                        break;
                    case "E_HURT_LIMIT":
                        if (effect.vals.Count > 1)
                        {
                            value += "%";
                        }
                        break;
                    case "E_CRIT_DMG_UP":
                        value = "+" + value + "%";
                        break;
                    // A positive E_DOT switches to the SID_E_HOT text and gains a plus sign: vals
                    // [3, 1] gives the HOT text followed by +3%.
                    case "E_DOT":
                        if (effect.vals[0] > 0)
                        {
                            text = AMonoSingleton<VLocale>.Instance.Text("SID_E_HOT");
                            value = "+" + value;
                        }

                        if (effect.vals.Count > 1)
                        {
                            value += "%";
                        }
                        break;
                    // For E_DMG_MF the percent form wins over the sign: vals [10] gives +10, while
                    // vals [10, 1] gives 10%.
                    case "E_DMG_MF":
                        if (effect.vals.Count > 1)
                        {
                            value += "%";
                        }
                        else if (effect.vals[0] > 0)
                        {
                            value = "+" + value;
                        }
                        break;
                    case "E_DMG_RETURN":
                        if (effect.vals.Count > 1)
                        {
                            value += "%";
                        }
                        break;
                    // E_IGNORE_E shows a localized word instead of a number: 2 selects
                    // SID_NEGATIVE_E, and any other value selects SID_POSITIVE_E.
                    case "E_IGNORE_E":
                        if (effect.vals[0] == 2)
                        {
                            value = AMonoSingleton<VLocale>.Instance.Text("SID_NEGATIVE_E");
                        }
                        else
                        {
                            value = AMonoSingleton<VLocale>.Instance.Text("SID_POSITIVE_E");
                        }
                        break;
                    // Default formatting: vals [5, 1] gives +5%, vals [-5] gives -5, and 0 stays 0
                    // with no sign.
                    default:
                        if (effect.vals[0] > 0)
                        {
                            value = "+" + value;
                        }

                        if (effect.vals.Count > 1)
                        {
                            value += "%";
                        }
                        break;
                }
                // E_TRIGGER_SM cleared its value above, so only its description is shown.
                if (!string.IsNullOrEmpty(value))
                {
                    text = text + " " + value;
                }
            }
            // A remaining duration of 50 or more is shown as unlimited. Otherwise, remained 3
            // gives the remained label followed by ": 3", and the result is joined after a comma.
            string remainedText = ((effect.remained >= 50) ? AMonoSingleton<VLocale>.Instance.Text("SID_UNLIMITED") : (AMonoSingleton<VLocale>.Instance.Text("SID_EFFECT_REMAINED") + ": " + effect.remained));
            return text + ", " + remainedText;
        }

        /// <summary>
        /// Replaces the gear icon row with the description panel for the clicked gear.
        /// OnCloseGearPanelClick restores the row.
        /// </summary>
        private void OnGearClick(TypeDefs.Craft.Gear gear)
        {
            gearsParent.gameObject.SetActive(false);
            gearDescPanel.gameObject.SetActive(true);
            gearDescPanel.SetSelectedGearDescription(gear);
        }

        private void OnCloseGearPanelClick()
        {
            gearsParent.gameObject.SetActive(true);
            gearDescPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Loads the prefab by name from the combat UI assets. CombatUI.ShowCharacterInfoPanel
        /// instantiates it and then calls Init.
        /// </summary>
        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetCombatUIPrefab("CombatCharacterInfoPanel");
        }
    }
}
