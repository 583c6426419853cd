/*
 * Shows a character level-up or purchase popup. Init sets the avatar, fills the four stat labels,
 * plays the level-up sound and wires the overlay click that triggers the Close animation.
 * InitModifiers compares the new level's modifiers with the previous level's and appends each gain
 * in newStatsColor. OnPanelClosed destroys the panel object.
 */
using TypeDefs.Character;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class CharacterLevelUpPanel : MonoBehaviour
    {
        public Image charIconImage;
        public Text dmgLabel;
        public Text hpLabel;
        public Text critLabel;
        public Text dodgeLabel;
        public Color newStatsColor;

        public Text titleLabel;
        public Text descLabel;

        public Button overlayButton;
        public Animator animator;

        public void Init(Character characterNewLevel)
        {
            charIconImage.sprite = VAssets.Instance.GetAvatarForCharacter(characterNewLevel.UID);
            InitModifiers(VConfigs.Instance.GetCharInfoByUID(characterNewLevel.UID), characterNewLevel);

            VSound.Instance.PlayUISound(UISFXHelper.UISounds.LEVEL_UP);
            overlayButton.onClick.AddListener(OnOverlayClick);
        }

        /// <summary>
        /// A null character counts as level 1. At level 1 the old and new modifiers are the same,
        /// so plain values show and the title reads as a purchase with the character's name. Higher
        /// levels show the level-up title and compare against level newLevel - 1.
        /// </summary>
        public void InitModifiers(CharInfo charInfo, Character characterNewLevel)
        {
            int newLevel = characterNewLevel == null ? 1 : characterNewLevel.Level;
            Modifiers mfsNew = charInfo.GetMFSForLevel(newLevel);
            Modifiers mfsOld = mfsNew;
            if (newLevel > 1)
            {
                titleLabel.text = VLocale.Instance.Text("SID_LVLUPP_TITLE");
                descLabel.text = VLocale.Instance.Text("SID_LVLUP_DESC") + " " + newLevel;
                mfsOld = charInfo.GetMFSForLevel(newLevel - 1);
            }
            else
            {
                titleLabel.text = VLocale.Instance.Text("SID_CHARBOUGHTP_TITLE");
                descLabel.text = VLocale.Instance.Text("SID_CHAR_" + characterNewLevel.UID + "_NAME");
            }

            SetModifierLabels(dmgLabel, Modifier.ModifierType.DMG, mfsOld, mfsNew);
            SetModifierLabels(hpLabel, Modifier.ModifierType.HP, mfsOld, mfsNew);
            SetModifierLabels(critLabel, Modifier.ModifierType.CRIT, mfsOld, mfsNew);
            SetModifierLabels(dodgeLabel, Modifier.ModifierType.DODGE, mfsOld, mfsNew);
        }

        /// <summary>
        /// Writes the old value, adding % for CRIT and DODGE, then any positive gain in a rich-text
        /// color tag; equal or lower values add nothing. For example, crit going from 5 to 7 shows
        /// 5% followed by + 2% in newStatsColor.
        /// </summary>
        private void SetModifierLabels(Text label, Modifier.ModifierType modifierType, Modifiers modifiersBefore, Modifiers modifiersNew)
        {
            int valueBefore = modifiersBefore.GetMF(modifierType).amount;
            label.text = valueBefore.ToString();
            if (modifierType == Modifier.ModifierType.CRIT || modifierType == Modifier.ModifierType.DODGE)
            {
                label.text += "%";
            }

            int valueNew = modifiersNew.GetMF(modifierType).amount;
            int difference = valueNew - valueBefore;
            if (difference > 0)
            {
                label.text += "<color=" + ColorUtils.ColorToHex(newStatsColor) + ">";

                label.text += " + " + difference;
                if (modifierType == Modifier.ModifierType.CRIT || modifierType == Modifier.ModifierType.DODGE)
                {
                    label.text += "%";
                }

                label.text += "</color>";
            }
        }

        /// <summary>
        /// Disabling the overlay keeps repeated clicks from triggering Close again while the
        /// animation plays.
        /// </summary>
        private void OnOverlayClick()
        {
            animator.SetTrigger("Close");
            overlayButton.interactable = false;
        }

        private void OnPanelClosed()
        {
            Destroy(gameObject);
        }

        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetEventPanelPrefab("CharacterLevelUpPanel");
        }
    }
}
