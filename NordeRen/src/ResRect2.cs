/*
 * Drives one reward tile. InitRes shows a resource with a type-specific background and border.
 * InitConsum, InitGear, InitSM and InitSkin hide the default image and number and show their own
 * content, and most attach a click handler that opens an info or upgrade panel. ShowWithAnimation
 * scales the tile in after a delay and plays a sound as the tween starts. Card tiles that can be
 * upgraded subscribe to the user's upgrade event, and OnDestroy removes that subscription.
 */
using DG.Tweening;
using TypeDefs.Character;
using TypeDefs.Craft;
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class ResRect2 : MonoBehaviour
    {
        public const float SCALEIN_TIME_SEC = 0.25f;

        /// <summary>
        /// Indexed by GetResBcgrSprite and GetResBorderSprite: 0 for most resources, 1 for gems, 2
        /// for gold. Each array therefore needs at least three entries.
        /// </summary>
        public Sprite[] bcgrSpritesArray;
        public Sprite[] borderSpritesArray;

        public Sprite goldSprite;
        public Sprite gemsSprite;

        public Image bcgrImage;
        public Image borderImage;
        public Image resImage;
        public Text numLabel;
        public Button button;
        public CanvasGroup canvasGroup;

        public GameObject consumableContainer;
        public Image consumableImage;

        public GameObject gearContainer;
        public CharItemsIcon gearViewPrefab;
        public Image gearModifierImage;
        public Text gearModifierLabel;

        public CharItemsIcon smContainer;
        public Text smNumLabel;
        public GameObject newMark;

        public MigrationCharView skinViewPrefab;

        /// <summary>
        /// Set by InitSM and read by both card click handlers. It stays null for other tile kinds,
        /// which never attach those handlers.
        /// </summary>
        private SMBase _smBase;

        /// <summary>
        /// Created once in the static constructor and shared by all tiles. It plays the card sound
        /// only if a VSound instance exists.
        /// </summary>
        private static TweenCallback _playSound;

        static ResRect2()
        {
            _playSound = () =>
            {
                if (VSound.Exist)
                {
                    VSound.Instance.PlayUISound(UISFXHelper.UISounds.CARD_SHOW);
                }
            };
        }

        /// <summary>
        /// NordeRen may already be gone during teardown, hence the guard. Removing a handler that was
        /// never added does nothing, so this runs for every tile.
        /// </summary>
        private void OnDestroy()
        {
            if (NordeRen.Exist && NordeRen.Instance.User != null)
            {
                NordeRen.Instance.User.onSmUpgradedEvent -= OnSmUpgradedEvent;
            }
        }

        public void InitRes(Resource res, bool hideBackground = false)
        {
            if (res.type == ResType.GOLD)
            {
                resImage.sprite = goldSprite;
            }
            else if (res.type == ResType.GEMS)
            {
                resImage.sprite = gemsSprite;
            }
            else
            {
                resImage.sprite = VAssets.Instance.GetIconForResourceBig(res.type, true);
            }

            bcgrImage.sprite = GetResBcgrSprite(res.type);
            borderImage.sprite = GetResBorderSprite(res.type);
            numLabel.text = "+" + res.count;

            // hideBackground turns off the tile's own Image and the border, while the background
            // sprite is still assigned.
            if (hideBackground)
            {
                GetComponent<Image>().enabled = false;
                borderImage.enabled = false;
            }
        }

        public void InitConsum(string consumUID, int count)
        {
            resImage.gameObject.SetActive(false);
            consumableContainer.SetActive(true);
            numLabel.text = "+" + count;
            consumableImage.sprite = VAssets.Instance.GetIconForConsumable(consumUID);
            // Tile raycasts are turned on only for clickable kinds. The listener captures
            // consumUID and looks up the consumable at click time.
            canvasGroup.blocksRaycasts = true;
            button.onClick.AddListener(delegate
            {
                VUI.Instance.ShowConsumableInfoPanel(VConfigs.Instance.GetConsumableByID(consumUID));
            });
        }

        public void InitGear(Gear gear)
        {
            resImage.gameObject.SetActive(false);
            numLabel.gameObject.SetActive(false);
            gearContainer.SetActive(true);

            var gearView = Instantiate(gearViewPrefab, gearContainer.transform, false);
            gearView.InitGear(gear, null, true, -1, true);
            // The nested gear icon stops taking raycasts so clicks reach the tile's button.
            gearView.GetComponent<CanvasGroup>().blocksRaycasts = false;

            if (gear.boost != null && gear.boost.Count > 0)
            {
                // Only the first boost is shown, so an amount of 5 reads +5. A gear with no boost
                // logs a warning and hides the modifier row.
                var mod = gear.boost[0];
                gearModifierImage.sprite = VAssets.Instance.GetIconForStat(mod.type.ToString());
                gearModifierLabel.text = "+" + mod.amount.ToString();
            }
            else
            {
                GameLogger.Log("Gear dont have any modifier", GameLogger.LogLevel.WARNING);
                gearModifierImage.transform.parent.gameObject.SetActive(false);
            }

            canvasGroup.blocksRaycasts = true;
            button.onClick.AddListener(delegate
            {
                VUI.Instance.ShowGearInfoPanel(gear);
            });
        }

        public void InitSM(string uid, int count, bool isBoughtOrGot)
        {
            resImage.gameObject.SetActive(false);
            numLabel.gameObject.SetActive(false);
            smContainer.gameObject.SetActive(true);
            _smBase = VConfigs.Instance.GetSMBase(uid);

            // With no SMBase, the card container is active but uninitialised and no click handler
            // is added.
            if (_smBase == null)
            {
                GameLogger.Log("The SMBase is null for " + uid, GameLogger.LogLevel.ERROR);
                return;
            }

            smContainer.InitSM(_smBase, null, true, true);
            smContainer.GetComponent<CanvasGroup>().blocksRaycasts = false;
            smNumLabel.text = "x" + count;
            var col = VUI.Instance.GetColorForSmType(_smBase.type);
            // Alpha is forced to 1 so the count text is fully opaque, whatever alpha the type
            // color has.
            col.a = 1f;
            smNumLabel.color = col;

            var currentCount = NordeRen.Instance.User.GetSMCurrentCardsCount(uid);

            if (!isBoughtOrGot)
            {
                newMark.gameObject.SetActive(false);
            }

            // The new mark is shown, and the card registered as a new special, only when the card
            // was obtained, the owned count equals this reward's count and the card level is at
            // most 1. When not obtained, the mark is hidden; otherwise it keeps its prefab state.
            if (isBoughtOrGot && count == currentCount && _smBase.lvl.lvl <= 1)
            {
                newMark.SetActive(true);
                NordeRen.Instance.User.AddNewSpecial(uid);
            }
            canvasGroup.blocksRaycasts = true;
            var upgradeCount = _smBase.lvl.nextLevel;

            // Owning at least nextLevel cards, such as 12 owned against 10 needed, subscribes to
            // upgrades and makes the click open the upgrade panel. Otherwise the click opens the
            // info panel at the current level.
            if (currentCount >= upgradeCount)
            {
                NordeRen.Instance.User.onSmUpgradedEvent += OnSmUpgradedEvent;
                button.onClick.AddListener(OnSmInfoCanUpgradeClick);
            }
            else
            {
                button.onClick.AddListener(OnSmInfoCanNOTUpgradeClick);
            }
        }

        public MigrationCharView InitSkin(string uid, string skin)
        {
            resImage.gameObject.SetActive(false);
            numLabel.gameObject.SetActive(false);
            // The skin view becomes a child of the tile itself and is returned to the caller.
            var skinView = Instantiate(skinViewPrefab, transform, false);
            skinView.Init(uid, skin);
            return skinView;
        }

        public void ShowWithAnimation(float delayBeforeSec)
        {
            transform.localScale = Vector3.zero;
            // OnStart fires when the tween begins after its delay, so the sound plays as the tile
            // starts to grow rather than when it finishes.
            transform.DOScale(Vector3.one, SCALEIN_TIME_SEC).SetEase(Ease.OutBack)
                .SetDelay(delayBeforeSec).OnStart(_playSound);
        }

        private Sprite GetResBcgrSprite(ResType resType)
        {
            if (resType == ResType.GOLD)
            {
                return bcgrSpritesArray[2];
            }

            if (resType == ResType.GEMS)
            {
                return bcgrSpritesArray[1];
            }

            return bcgrSpritesArray[0];
        }

        private Sprite GetResBorderSprite(ResType resType)
        {
            if (resType == ResType.GOLD)
            {
                return borderSpritesArray[2];
            }

            if (resType == ResType.GEMS)
            {
                return borderSpritesArray[1];
            }

            return borderSpritesArray[0];
        }

        private void OnSmUpgradedEvent(string smUID)
        {
            // The upgraded uid is ignored, so any card upgrade refreshes this tile's card.
            smContainer.UpdateSM();
        }

        private void OnSmInfoCanUpgradeClick()
        {
            VUI.Instance.ShowSMUpgradePanel(_smBase.uid, false);
        }

        private void OnSmInfoCanNOTUpgradeClick()
        {
            VUI.Instance.ShowBattleSpecialMoveInfoPanel(_smBase, _smBase.lvl.lvl);
        }
    }
}
