/*
 * Builds the in-combat sticker picker and shows or hides it as a scaling bubble over a dimmed
 * backdrop. In story combat Start disables the whole object. Otherwise it creates one sticker per
 * StickerType value, locks those past the first four for users without a subscription, and closes
 * the bubble. Clicking an unlocked sticker sends it through the combat state and hides the bubble;
 * clicking the backdrop also hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

namespace NordeRen
{
    public class StickersMenuBubble : MonoBehaviour
    {
        public Transform[] stickerLines;
        public GameObject stickerPrefab;
        public GameObject premiumStickersHeader;
        public Material greyScaleMaterial;
        public Transform bubble;
        public Button shadowedBackground;

        private const int NORMAL_STICKERS_AMOUNT = 4;
        private const float SCALE_IN_DURATION = 0.3f; 
        private const float TWEEN_DURATION = 0.3f;

        void Start()
        {
            //block stickers feature for story mode
            if (AMonoSingleton<NordeRen>.Instance.MM.storyCombat)
            {
                gameObject.SetActive(false);
                return;
            }
            
            
            // The enum's declared order decides each sticker's index, and so which line it lands
            // in and whether it can be locked.
            Array types = Enum.GetValues(typeof(TypeDefs.Combat.StickerType));
            
            bool isSubscribed = NordeRen.Instance.User.HasSubscription();
            premiumStickersHeader.SetActive(!isSubscribed);
            shadowedBackground.onClick.AddListener(HideBubble);
            int num = 0;
            foreach (TypeDefs.Combat.StickerType type in types)
            {
                AddStickerToTheLine(type, num, isSubscribed);
                num++;
            }
            // Moves the second child under the bubble while keeping its world position, so it
            // scales along with the bubble.
            transform.GetChild(1).SetParent(bubble, true);
            HideBubble();
        }
        
        private void OnStickerClick(TypeDefs.Combat.StickerType stickerType)
        {
            CombatController.Instance.CombatState.SendSticker(stickerType);
            HideBubble();
        }
        
        private void AddStickerToTheLine(TypeDefs.Combat.StickerType stickerType, int stickerNum, bool isSubscribed)
        {
            // Indices 0 to 3 go into stickerLines[1], all later ones into stickerLines[0].
            Transform stickerLine = stickerNum < NORMAL_STICKERS_AMOUNT ? stickerLines[1] : stickerLines[0];
            GameObject sticker = Instantiate(stickerPrefab, stickerLine);

            Image stickerImage = sticker.GetComponent <Image>();
            if (stickerImage != null)
            {
                stickerImage.sprite = VAssets.Instance.GetStickerSprite(stickerType.ToString());
                // Locked stickers are greyed out and their Button is disabled, so they never get a
                // click listener.
                if (stickerNum >= NORMAL_STICKERS_AMOUNT && !isSubscribed)
                {
                    stickerImage.material = greyScaleMaterial;
                    sticker.GetComponent<Button>().enabled = false;
                }
                else
                {
                    sticker.GetComponent<Button>().onClick.AddListener(() => OnStickerClick(stickerType));
                }
            }
        }
        
        public void ShowBubble(bool toShow)
        {
            // The backdrop image is turned on before fading to half alpha, and it takes clicks
            // only once the fade ends.
            shadowedBackground.GetComponent<Image>().enabled = true;
            bubble.DOScale(1, TWEEN_DURATION);
            shadowedBackground.GetComponent<Image>().DOFade(0.5f, TWEEN_DURATION).OnComplete(() =>
            {
                shadowedBackground.interactable = true;
            });
        }

        public void HideBubble()
        {
            bubble.DOScale(0, TWEEN_DURATION);
            // After fading out, the backdrop stops taking clicks, its image turns off and the
            // combat sticker menu button becomes interactable again.
            shadowedBackground.GetComponent<Image>().DOFade(0, TWEEN_DURATION).OnComplete(() =>
            {
                shadowedBackground.interactable = false;
                shadowedBackground.GetComponent<Image>().enabled = false;
                CombatUI.Instance.battleBottomPanel.stickerMenuButton.interactable = true;
            });
        }
    }
}
