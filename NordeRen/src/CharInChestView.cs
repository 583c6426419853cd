/*
 * Shows one character reward tile. Init fills the avatar, modifiers and optional name from the
 * character's UID, and ShowWithAnimation pops the tile in from zero scale and plays a sound when
 * the scale-in finishes.
 */
using DG.Tweening;
using TypeDefs.Character;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class CharInChestView : MonoBehaviour
    {
        public Image charImage;
        public ModifiersContainer modifiersContainer;
        public Text newCharLabel;
        public GameObject nameLabelContainer;

        /// <summary>
        /// Built once in the static constructor and shared by every instance, so each tween reuses
        /// one delegate. It plays nothing when no VSound instance exists.
        /// </summary>
        private static TweenCallback _playSound;

        static CharInChestView()
        {
            _playSound = () =>
            {
                if (VSound.Exist)
                {
                    VSound.Instance.PlayUISound(UISFXHelper.UISounds.NEW_LEAGUE);
                }
            };
        }

        public void Init(string charUID, bool hideNewCharLabel = false, bool showName = false)
        {
            charImage.sprite = VAssets.Instance.GetAvatarForCharacter(charUID);
            var charInfo = VConfigs.Instance.GetCharInfoByUID(charUID);
            Character character = NordeRen.Instance.User.Characters.Get(charUID);
            modifiersContainer.InitModifiers(charInfo, character, -1);

            if (hideNewCharLabel)
            {
                newCharLabel.gameObject.SetActive(false);
            }

            if (showName)
            {
                nameLabelContainer.SetActive(true);
                nameLabelContainer.GetComponentInChildren<Text>().text = VLocale.Instance.Text("SID_CHAR_" + charUID + "_NAME");
            }
        }

        public void ShowWithAnimation(float delayBeforeSec)
        {
            transform.localScale = Vector3.zero;
            // With Ease.OutBack the scale overshoots past one before settling. The callback fires
            // on completion, which is the delay plus 0.25 seconds.
            transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack)
                .SetDelay(delayBeforeSec).OnComplete(_playSound);
        }
    }
}
