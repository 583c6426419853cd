/*
 * Drives one reusable icon widget that shows either a piece of gear or a special move, depending
 * on whether InitGear or InitSM is called. InitGear sets the gear's icon, rarity border, optional
 * owning-character portrait, first effect and durability, or a locked state with the rating needed
 * to unlock the slot. InitSM sets the move's icon, level, mana and card progress, or an empty or
 * locked placeholder. Both store what they showed (_gear, _smUID, _smType), and the later update,
 * durability and animation methods read that stored state, so one of the Init methods must run
 * first.
 */
using DG.Tweening;
using TypeDefs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Character = TypeDefs.Character;
using Craft = TypeDefs.Craft;
using Resources = TypeDefs.Resources;

namespace NordeRen
{
    public class CharItemsIcon : MonoBehaviour
    {
        public Button button;

        public ButtonAnimation buttonAnimation;
        public ButtonClickSound buttonClickSound;

        [Header("Gear properties")]
        public Color gearNearBrokeColor;
        public GameObject gearContainer;
        public GameObject normalGear;
        public GameObject lockedGear;
        public ResourceContainer resNeedLocked;
        public Image gearNormalBorder;
        public Image gearIconImage;
        public GameObject gearEffectContainer;
        public Image gearEffectImage;
        public GameObject durabilityContainer;
        public Text durabilityCurrentLabel;
        public Text durabilityMaxLabel;
        public GearBreakAnimation gearBreakAnimation;

        public GameObject gearCharacterContainer;
        public Image gearCharacterImage;
        public Image gearCharacterBorderImage;

        public Color[] gearRarityColors;

        public Material grayscaleMaterial;

        [Header("SpecialMove properties")]
        public Sprite emptySMSprite;
        public Sprite lockSMSprite;

        public GameObject smContainer;
        public GameObject normalSM;
        public GameObject emptySM;

        public Image smNormalBcgrImage;
        public Image smIconImage;

        public GameObject smManaContainer;
        public Text smManaLabel;

        public Image smLevelContainer;
        public Text smLevelLabel;

        public Sprite smFillSliderSprite;
        public Sprite smFillSliderUpdateSprite;

        public Color smSliderBorderColor;
        public Color smSliderBorderUpdateColor;

        public GameObject smDownContainer;

        public Slider smCountSlider;
        public Image smSliderBorder;

        public Text smCountLabel;
        public Image smFillSliderImage;

        public Image smCountImage;
        public Image smUpdateImage;
        public Image smSelectedBorder;
        public Image smEmptyIconImage;

        /// <summary>
        /// Set only when InitSM receives a non-null move; UpdateSM and UpdateTrapInfo look the move
        /// up again by this id.
        /// </summary>
        private string _smUID;
        private Character.SMInfo.SMType _smType;

        /// <summary>
        /// Kept from InitGear; SetDurability and InitGearBreakAnimaton both dereference it, so they
        /// need a prior InitGear with a non-null gear.
        /// </summary>
        private Craft.Gear _gear;

        /// <summary>
        /// Available slots show the gear; unavailable ones show a lock and the league rating that
        /// unlocks slot number index + 1. The click callback is added before the null-gear early
        /// return, so an empty slot still reacts to clicks but gets no durability or effect setup.
        /// </summary>
        public void InitGear(Craft.Gear gear, UnityAction callback, bool isAvailable, int index = -1, bool isShowCharacter = false)
        {
            _gear = gear;
            gearContainer.SetActive(true);
            if (isAvailable)
            {
                normalGear.SetActive(true);

                if (lockedGear != null)
                {
                    lockedGear.SetActive(false);
                }

                Sprite iconGear = null;

                if (gear != null)
                {
                    // If no icon is found, the image keeps whatever sprite it already had.
                    iconGear = AMonoSingleton<VAssets>.Instance.GetIconForGear(gear.sprite);

                    if (iconGear != null)
                    {
                        gearIconImage.sprite = iconGear;
                    }

                    // The rarity enum value is used directly as an index, so gearRarityColors
                    // needs one entry per rarity value.
                    gearNormalBorder.color = gearRarityColors[(int)gear.rarity];

                    // The portrait is only filled when the caller asks for it, the icon has a
                    // portrait image, and the gear is actually equipped on someone.
                    if (isShowCharacter && gearCharacterImage != null && !string.IsNullOrEmpty(gear.equipedOnChar))
                    {
                        Character.Character character = AMonoSingleton<NordeRen>.Instance.User.GetMyCharacter(gear.equipedOnChar);

                        if (character != null)
                        {
                            gearCharacterContainer.SetActive(true);
                            gearCharacterImage.sprite = AMonoSingleton<VAssets>.Instance.GetIconForCharacter(character.UID, character.ActiveSkinID);
                        }
                    }
                }
            }
            else
            {
                // Looks for the league whose gear limit equals this slot's 1-based number; for
                // index 2 that is the league with maxGears 3. If none matches, the lock shows -1.
                var leagueSetting = AMonoSingleton<VConfigs>.Instance.GetLeagueCollectionDict();
                int trophiesToUnlock = -1;

                for (int i = 0; i < leagueSetting.Count; i++)
                {
                    if (leagueSetting[i] != null && leagueSetting[i].maxGears == index + 1)
                    {
                        trophiesToUnlock = leagueSetting[i].ratingReq;
                        break;
                    }
                }

                normalGear.SetActive(false);
                lockedGear.SetActive(true);
                resNeedLocked.Init(new Resources.Resource(Resources.ResType.RATING, trophiesToUnlock, -1));
            }

            if (button != null && callback != null)
            {
                button.onClick.AddListener(callback);
            }

            if (gear == null)
            {
                return;
            }

            durabilityContainer.SetActive(true);

            // Only the first effect in the list gets an icon, even when the gear has several.
            if (gear.effects != null && gear.effects.Count > 0)
            {
                gearEffectContainer.SetActive(true);

                Sprite iconGearEffect = AMonoSingleton<VConfigs>.Instance.GetIconForGearEffect(gear.effects[0]);

                if (iconGearEffect == null)
                {
                    //Load from AB if not found - SHOULD NEVER HAPPEN
                    iconGearEffect = AMonoSingleton<VAssets>.Instance.GetIconForEffect(gear.effectIcon);
                }

                if (iconGearEffect != null)
                {
                    gearEffectImage.sprite = iconGearEffect;
                }


            }
            else
            {
                //Hide effect container
                gearEffectContainer.SetActive(false);
            }

            // Runs last because it writes back into _gear, which has just been set above.
            SetDurability(gear.durability);
        }


        /// <summary>
        /// Swaps every gear image to the grayscale material and forces both durability labels to
        /// white, which also clears the near-broken tint set by SetDurability. It does nothing if
        /// no grayscale material is assigned.
        /// </summary>
        public void SetGearUsedInTower()
        {
            if (grayscaleMaterial == null)
            {
                return;
            }

            gearIconImage.material = grayscaleMaterial;
            gearNormalBorder.material = grayscaleMaterial;
            gearEffectContainer.GetComponent<Image>().material = grayscaleMaterial;
            gearEffectImage.material = grayscaleMaterial;

            durabilityContainer.GetComponent<Image>().material = grayscaleMaterial;
            durabilityCurrentLabel.color = Color.white;
            durabilityMaxLabel.color = Color.white;

            gearCharacterImage.material = grayscaleMaterial;
            gearCharacterBorderImage.material = grayscaleMaterial;
        }


        /// <summary>
        /// Hands the break animation the current-durability label and the stored count, so it needs
        /// InitGear to have run with a non-null gear.
        /// </summary>
        public void InitGearBreakAnimaton()
        {
            gearBreakAnimation.Init(durabilityCurrentLabel, _gear.durability.count);
        }

        public void StartGearBreakAnimaton()
        {
            gearBreakAnimation.StartAnimation();
        }


        /// <summary>
        /// Tints the current value when it is at or below half of the maximum, using integer
        /// division. With a maximum of 7 the threshold is 3, so 3/7 is tinted and 4/7 is not. The
        /// value is also stored on _gear, which must therefore be set.
        /// </summary>
        public void SetDurability(Resources.Resource durability)
        {
            int curCount = durability.count;
            int maxCount = durability.maxCount;

            if (curCount <= maxCount / 2)
            {
                durabilityCurrentLabel.color = gearNearBrokeColor;
            }
            else
            {
                durabilityCurrentLabel.color = Color.white;
            }

            durabilityCurrentLabel.text = curCount.ToString();
            durabilityMaxLabel.text = "/" + maxCount;

            _gear.durability = durability;
        }


        public Craft.Gear GetGear()
        {
            return _gear;
        }


        /// <summary>
        /// Available with a move shows its icon; available without one shows the empty sprite;
        /// unavailable shows the lock sprite. As in InitGear, the click callback is attached before
        /// the null check. The lambda passes smBase as it was, possibly null, to the handler.
        /// </summary>
        public void InitSM(Character.SMBase smBase, UnityAction<Character.SMBase> callback, bool isAvailable, bool isShowNumCards, bool isShowMana = true)
        {
            if (smBase != null)
            {
                _smUID = smBase.uid;
            }

            smContainer.SetActive(true);

            if (isAvailable)
            {
                if (smBase != null)
                {
                    normalSM.SetActive(true);
                    emptySM.SetActive(false);

                    Sprite spriteSM = AMonoSingleton<VAssets>.Instance.GetIconForSpecialMove(smBase.uid);

                    if (spriteSM != null)
                    {
                        smIconImage.sprite = spriteSM;
                    }
                }
                else
                {
                    normalSM.SetActive(false);
                    emptySM.SetActive(true);

                    smEmptyIconImage.sprite = emptySMSprite;
                }


            }
            else
            {
                normalSM.SetActive(false);
                emptySM.SetActive(true);

                smEmptyIconImage.sprite = lockSMSprite;
            }


            if (button != null && callback != null)
            {
                button.onClick.AddListener(() => callback(smBase));
            }

            if (smBase == null)
            {
                return;
            }
            // Everything from here on needs a real move, so the empty and locked cases stop above.
            _smType = smBase.type;

            smNormalBcgrImage.sprite = AMonoSingleton<VAssets>.Instance.GetSMBcgrForSMType(smBase.type);

            SetSMLevel(smBase.lvl.lvl);

            //Set SM mana
            smManaContainer.SetActive(isShowMana);
            smManaLabel.text = smBase.manaCost.ToString();

            //Set SM level container color from VUI
            Color colorSMButton = AMonoSingleton<VUI>.Instance.GetColorForSmType(smBase.type);
            // The type colour is used at half opacity as the level badge background.
            colorSMButton.a = 0.5f;
            smLevelContainer.color = colorSMButton;

            if (smDownContainer != null)
            {
                if (isShowNumCards)
                {
                    smDownContainer.SetActive(true);
                    SetSMCardsContainer(smBase);
                }
                else
                {
                    smDownContainer.SetActive(false);

                    // With the card row hidden, the element's preferred height is set to its
                    // preferred width, which assumes a LayoutElement on this object.
                    GetComponent<LayoutElement>().preferredHeight = GetComponent<LayoutElement>().preferredWidth; //make it a square
                }


            }



        }


        /// <summary>
        /// Builds an SMBase from the config info and the given level and delegates, with mana
        /// always shown. The index argument is not passed on.
        /// </summary>
        public void InitSM(Character.SMInfo smInfo, int level, UnityAction<Character.SMBase> callback, bool isAvailable, int index, bool isShowNumCards)
        {
            InitSM(new Character.SMBase(smInfo, level), callback, isAvailable, isShowNumCards);
        }

        public void SetUpdateArrowVisibility(bool isVisible)
        {
            smUpdateImage.gameObject.SetActive(isVisible);
        }


        public void SetIconMaterial(Material material)
        {
            this.smIconImage.material = material;
        }

        /// <summary>
        /// A negative level hides the badge. The label is still written, with "?" in place of the
        /// number.
        /// </summary>
        public void SetSMLevel(int level)
        {
            string levelStr = level < 0 ? "?" : level.ToString();
            smLevelContainer.gameObject.SetActive(level >= 0);

            smLevelLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_LEVEL") + " " + levelStr;
        }

        public void HideSMLevel()
        {
            smLevelContainer.gameObject.SetActive(false);
        }

        public void HideSMMana()
        {
            smManaContainer.SetActive(false);
        }

        /// <summary>
        /// The card count comes from the user's inventory and the target from the move's next-level
        /// requirement. Reaching or passing the target switches the arrow, fill sprite and border
        /// to the upgrade look. For example, 12 cards against a target of 10 shows "12/10" with a
        /// full slider and the upgrade arrow.
        /// </summary>
        private void SetSMCardsContainer(Character.SMBase smBase)
        {
            int curCount = AMonoSingleton<NordeRen>.Instance.User.GetSMCurrentCardsCount(smBase.uid);
            int maxCount = smBase.lvl.nextLevel;

            //Set new sprite
            smCountImage.sprite = AMonoSingleton<VAssets>.Instance.GetCardIconForSMType(smBase.type);

            smCountLabel.text = curCount + "/" + maxCount;

            smCountSlider.maxValue = maxCount;
            smCountSlider.value = curCount;

            if (curCount >= maxCount)
            {
                smUpdateImage.gameObject.SetActive(true);
                smFillSliderImage.sprite = smFillSliderUpdateSprite;
                smSliderBorder.color = smSliderBorderUpdateColor;
            }
            else
            {
                smUpdateImage.gameObject.SetActive(false);
                smFillSliderImage.sprite = smFillSliderSprite;
                smSliderBorder.color = smSliderBorderColor;
            }
        }


        /// <summary>
        /// Disables the animation and sound components referenced in the inspector fields, as well
        /// as the button.
        /// </summary>
        public void MakeUnavailable()
        {
            if (buttonAnimation != null)
            {
                buttonAnimation.enabled = false;
            }

            if (buttonClickSound != null)
            {
                buttonClickSound.enabled = false;
            }

            if (button != null)
            {
                button.interactable = false;
            }
        }

        /// <summary>
        /// Same effect as MakeUnavailable, but the animation and sound components are found with
        /// GetComponent on this object rather than taken from the fields.
        /// </summary>
        public void MakeNotClickable()
        {
            if (button != null)
            {
                button.interactable = false;
            }

            ButtonAnimation buttonAnimation = GetComponent<ButtonAnimation>();
            if (buttonAnimation != null) buttonAnimation.enabled = false;

            ButtonClickSound buttonClickSound = GetComponent<ButtonClickSound>();
            if (buttonClickSound != null) buttonClickSound.enabled = false;
        }

        /// <summary>
        /// Without tweening, running tweens on the transform are killed without completing, so they
        /// cannot overwrite the scale that is set next. With tweening, the target is compared to
        /// the current x scale; an equal target takes the scale-up path.
        /// </summary>
        public void Scale(float scale, bool isUseTween)
        {
            if (!isUseTween)
            {
                transform.DOKill(false);
                transform.localScale = new Vector3(scale, scale, 1f);
            }
            else
            {
                if (scale >= this.transform.localScale.x)
                {
                    RunUpAnimation(scale);
                }
                else if (scale < this.transform.localScale.x)
                {
                    RunDownAnimation(scale);
                }
            }
        }

        /// <summary>
        /// Needs the buttonAnimation field to be assigned.
        /// </summary>
        public void SetIsScaleUpButtonAnimation(bool isScaleUp)
        {
            this.buttonAnimation.isScaleUp = isScaleUp;
        }

        /// <summary>
        /// Sets only the minimum size on the LayoutElement; preferred sizes, including the square
        /// set in InitSM, are left as they are.
        /// </summary>
        public void SetSize(float newWidth, float newHeight)
        {
            LayoutElement layoutElement = GetComponent<LayoutElement>();

            layoutElement.minWidth = newWidth;
            layoutElement.minHeight = newHeight;
        }

        /// <summary>
        /// Like SetGearUsedInTower but with a caller-supplied material. Only the border is
        /// null-checked, and the character portrait and labels are left untouched.
        /// </summary>
        public void SetGearGrayScale(Material material)
        {
            gearIconImage.material = material;
            gearEffectContainer.GetComponent<Image>().material = material;
            durabilityContainer.GetComponent<Image>().material = material;
            if (gearNormalBorder != null)
            {
                gearNormalBorder.material = material;
            }
            gearEffectImage.material = material;
        }

        /// <summary>
        /// Re-reads the move from config by the stored UID and refreshes the level, mana and card
        /// progress. Unlike SetSMLevel, it writes the level number directly and never hides the
        /// badge.
        /// </summary>
        public void UpdateSM()
        {
            Character.SMBase smBase = AMonoSingleton<VConfigs>.Instance.GetSMBase(_smUID);

            smLevelLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_LEVEL") + " " + smBase.lvl.lvl;

            //Set SM mana
            smManaLabel.text = smBase.manaCost.ToString();

            SetSMCardsContainer(smBase);
        }
        
        public string GetUID() {
            return _smUID;
        }

        public Character.SMInfo.SMType GetSMType()
        {
            return _smType;
        }

        /// <summary>
        /// The maximum level is the number of level entries in the config. When both the count is
        /// full and lvl has reached that number, an error is logged, but the display is still
        /// updated. For example, with 5 levels, lvl 5 and 10/10, the error is logged.
        /// </summary>
        public void UpdateTrapInfo(int lvl, int amount, int maxAmount)
        {
            Character.SMInfo smInfo = AMonoSingleton<VConfigs>.Instance.GetSMInfo(_smUID);

            if (smInfo != null)
            {
                int maxLevel = smInfo.levels.Count;

                if (amount >= maxAmount && lvl >= maxLevel)
                {
                    GameLogger.Log("Max level", GameLogger.LogLevel.ERROR);
                }

                SetSMLevel(lvl);

                smCountLabel.text = amount + "/" + maxAmount;
                smCountSlider.maxValue = maxAmount;
                smCountSlider.value = amount;
            }
            else
            {
                GameLogger.Log("SMInfo is null for " + _smUID, GameLogger.LogLevel.ERROR);
                return;
            }
        }



        /// <summary>
        /// Both helpers scale x and y uniformly and keep z at 1.
        /// </summary>
        private void RunUpAnimation(float scale)
        {
            buttonAnimation.RunUpAnimation(true, new Vector3(scale, scale, 1f));
        }


        private void RunDownAnimation(float scale)
        {
            buttonAnimation.RunDownAnimation(new Vector3(scale, scale, 1f));
        }


    }
}
