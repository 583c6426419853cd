/*
 * Fills one league card with the league logo and name, the rating required or reached, the top
 * chest reward, and the special moves and consumables the league grants. For a league that unlocks
 * a feature, it shows a panel for crafting, an extra gear or consumable slot, or clans instead.
 * Init calls SetRatingSlider before building the icons because that call decides _isClosed, which
 * the icon builders and the feature panels read to grey themselves out. Greyed images are kept so
 * that UpdateOnNewLeague can later lift the grey, play a coloured fade on each icon and pulse the
 * league logo.
 */
using DG.Tweening;
using NordeRenUI;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Consumables;
using TypeDefs.League;
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class LeagueView : MonoBehaviour
    {
        public bool IsInit { get; private set; }

        public LayoutElement layoutElement;
        public GameObject noRewardLabel;
        public LayoutElement topPart;
        public GameObject middlepart;
        public Image leagueImage;
        public Text leagueNameLabel;
        public Text leagueRatingLabel;
        public Slider ratingSlider;
        public Image ratingSliderBorder;
        public VerticalLayoutGroup middlePart;
        public GameObject specialMovesGo;
        public Transform specialMovesContainer;
        public CharItemsIcon specialMovePrefab;
        public GameObject consumsGo;
        public Transform consumsContianer;
        public Transform consumPrefab;
        public Material grayscaleMaterial;
        public Material inOutMaterial;
        public GameObject rewardForNewLeagueGO;
        public Image chestImage;
        public Image chestRewardTopImage;
        public Button chestRewardTopButton;
        public GameObject craftAvailablePart;
        public GameObject gearSlotAvailablePart;
        public Transform gearSlotContainer;
        public GameObject consumSlotAvailablePart;
        public Transform consumSlotContainer;
        public GameObject clanAvailablePart;
        public Sprite openGearSprite;
        public Sprite openConsumSprite;
        public Image leagueIconImage;

        /// <summary>
        /// True when the league is above the player's or the card is marked new; it is decided in
        /// SetRatingSlider.
        /// </summary>
        private bool _isClosed;

        /// <summary>
        /// The move icons and consumable items built by the last Init; UpdateOnNewLeague walks both
        /// lists, so Init must run first.
        /// </summary>
        private List<CharItemsIcon> _viewsList;
        private List<Transform> _consumsList;

        private ChestInfo.ChestType _rewardChestType;
        private LeagueInfo _leagueInfo;
        /// <summary>
        /// Images greyed through ApplyGrayScale; the list is created fresh in each Init before any
        /// feature part can be greyed.
        /// </summary>
        private List<Image> greyedImages;

        public void Init(LeagueInfo leagueInfo, int nextLeagueReqRating, bool isNew, LeagueInfo prevLeagueInfo)
        {
            // Stored first because SetRatingSlider and the chest button both read it.
            _leagueInfo = leagueInfo;

            Sprite leagueSprite = VAssets.Instance.GetLogoLeagueSprite(leagueInfo.uid);
            if(leagueSprite != null) {
                leagueImage.sprite = leagueSprite;
            }
            leagueNameLabel.text = VLocale.Instance.Text("SID_LEAGUE_" + leagueInfo.uid + "_NAME");

            // Reward

            chestRewardTopImage.gameObject.SetActive(false);
            // Only the first chest of the league's reward is shown; its type is kept for the info
            // panel opened by the button.
            if(leagueInfo.reward != null) {
                var chests = leagueInfo.reward.chests;
                if(chests != null && chests.Count > 0) {
                    _rewardChestType = chests[0];
                    chestRewardTopImage.sprite = VAssets.Instance.GetIconForChest(_rewardChestType);
                    chestRewardTopImage.gameObject.SetActive(true);
                    chestRewardTopButton.onClick.AddListener(OnClickTopChestButton);
                }
            }

            // Rating

            SetRatingSlider(leagueInfo.ratingReq, nextLeagueReqRating, isNew);

            // These run after SetRatingSlider, so _isClosed is already known and each new icon can
            // be greyed as it is created.
            List<CharItemsIcon> charItemsIcons = InitSMs(VConfigs.Instance.GetSMForLeague(leagueInfo.uid));
            List<Transform> consumsTrans = InitConsumablesForLeague(leagueInfo.uid);

            bool showCraftPart = false;
            bool showGearSlot = false;
            bool showConsumSlot = false;

            bool isClanUnlockLeague = (VConfigs.Instance.GetSettings().clansUnlockLeague == leagueInfo.uid);

            greyedImages = new List<Image>();

            // Feature unlocks are found by comparing with the previous league, and without one
            // none of the three apply. Crafting counts as unlocked when maxGears goes from 0 to 1,
            // and that same step also sets showGearSlot.
            if(prevLeagueInfo != null) {
                showCraftPart = (leagueInfo.maxGears == 1 && prevLeagueInfo.maxGears == 0);
                showGearSlot = (leagueInfo.maxGears > prevLeagueInfo.maxGears);
                showConsumSlot = (leagueInfo.maxConsumables > prevLeagueInfo.maxConsumables);
            }
            // Only one feature panel is shown, by priority: crafting, then gear slot, then
            // consumable slot, then clans. Such a league is expected to grant no moves or
            // consumables, so both sections are hidden and a mismatch is only logged.
            if(showCraftPart || showGearSlot || showConsumSlot || isClanUnlockLeague) {
                if(charItemsIcons.Count > 0 || consumsTrans.Count > 0) {
                    GameLogger.Log("League with uid=" + leagueInfo.uid + " should not have SMs or consumables.", GameLogger.LogLevel.ERROR);
                }

                specialMovesGo.SetActive(false);
                consumsGo.SetActive(false);

                if(showCraftPart) {
                    craftAvailablePart.SetActive(true);
                    if(_isClosed) ApplyGrayScale(craftAvailablePart.GetComponentInChildren<Image>());
                    // A spacing of -50 pulls the middle part's children closer while a feature
                    // panel is shown.
                    middlepart.GetComponent<VerticalLayoutGroup>().spacing = -50;
                } else if(showGearSlot) {
                    gearSlotAvailablePart.SetActive(true);
                    middlepart.GetComponent<VerticalLayoutGroup>().spacing = -50;
                    if(_isClosed) ApplyGrayScale(gearSlotContainer.GetComponentInChildren<Image>());
                    int i = 0;
                    // The first maxGears children get the open-slot sprite: with maxGears 2 and
                    // four children, the first two open and the rest keep their sprite. When
                    // closed, every child is greyed whatever its sprite.
                    foreach(Transform child in gearSlotContainer) {
                        if(i < leagueInfo.maxGears) {
                            child.GetComponent<Image>().sprite = openGearSprite;
                        }
                        i++;
                        if(_isClosed) ApplyGrayScale(child.GetComponent<Image>());
                    }
                } else if(showConsumSlot) {
                    consumSlotAvailablePart.SetActive(true);
                    middlepart.GetComponent<VerticalLayoutGroup>().spacing = -50;
                    if(_isClosed) ApplyGrayScale(consumSlotContainer.GetComponentInChildren<Image>());
                    int i = 0;
                    // Works like the gear slots, but counts up to maxConsumables.
                    foreach(Transform child in consumSlotContainer) {
                        if(i < leagueInfo.maxConsumables) {
                            child.GetComponent<Image>().sprite = openConsumSprite;
                        }
                        i++;
                        if(_isClosed) ApplyGrayScale(child.GetComponent<Image>());
                    }
                } else if(isClanUnlockLeague) {
                    clanAvailablePart.SetActive(true);
                    if(_isClosed) ApplyGrayScale(clanAvailablePart.GetComponentInChildren<Image>());
                }
            } else {
                // Empty sections are hidden and the layout stretches the remaining children; with
                // neither moves nor consumables, the no-reward label is shown.
                if(charItemsIcons.Count == 0) {
                    specialMovesGo.SetActive(false);
                    middlePart.childForceExpandHeight = true;
                }
                if(consumsTrans.Count == 0) {
                    consumsGo.SetActive(false);
                    middlePart.childForceExpandHeight = true;
                }
                if(charItemsIcons.Count == 0 && consumsTrans.Count == 0) {
                    noRewardLabel.SetActive(true);
                }
            }


            leagueIconImage.gameObject.SetActive(true);
            leagueIconImage.sprite = VAssets.Instance.GetBaseSprite(leagueInfo.uid);

            CombatRewardsList cr = NordeRen.Instance.User.CombatRewards;
            // The new-league chest appears only on a card marked new when the player has pending
            // league chests, and the first of them sets the icon.
            if(isNew && cr != null && cr.leagueChestsList != null && cr.leagueChestsList.Count > 0) {
                rewardForNewLeagueGO.SetActive(true);
                chestImage.sprite = VAssets.Instance.GetIconForChest(cr.leagueChestsList[0]);
            }

            IsInit = true;
        }

        public void UpdateOnNewLeague()
        {
            // Reaching the league clears _isClosed, and every image greyed through ApplyGrayScale
            // goes back to its default material.
            _isClosed = false;

            // Each move icon fades in a colour chosen by its move type, while all consumables use
            // the NONE colour, which is the grey-blue default.
            foreach(CharItemsIcon icon in _viewsList) AddInOutEffect(icon.smIconImage, GetColorForSMEffect(icon.GetSMType()));
            foreach(Transform tr in _consumsList) {
                var im = tr.GetChild(0).GetComponent<Image>();
                AddInOutEffect(im, GetColorForSMEffect(SMInfo.SMType.NONE));
            }
            foreach(Image im in greyedImages) {
                im.material = null;
            }

            // Join starts the scale to 1.1 over 0.8 s, and Append then scales back to 1 over
            // another 0.8 s, giving a 1.6 s pulse.
            Sequence seq = DOTween.Sequence();
            seq.Join(leagueImage.transform.DOScale(1.1f, 0.8f));
            seq.Append(leagueImage.transform.DOScale(1f, 0.8f));
            leagueImage.material = null;
        }

        private void OnClickTopChestButton()
        {
            // Looks up the chest info for this league and the stored chest type; nothing opens
            // when none is found.
            var chestInfo = VConfigs.Instance.GetChestInfoCollection().GetInfoLeagueType(_leagueInfo.uid, _rewardChestType);
            if(chestInfo != null)
                VUI.Instance.ShowChestInfoPanel(chestInfo, null, _leagueInfo.uid, null, null, null);
        }

        private void AddInOutEffect(Image image, Color color)
        {
            // The fade component is added to the image's object, and when the fade finishes the
            // callback clears the material so the image draws normally.
            var mat = image.gameObject.AddComponent<SMCombatMaterialInOut>();
            mat.mat = inOutMaterial;
            mat.Fade(color, true, () => {
                image.material = null;
            });
        }

        private void ApplyGrayScale(Image image)
        {
            image.material = grayscaleMaterial;
            // Recorded so that UpdateOnNewLeague can undo the grey.
            greyedImages.Add(image);
        }

        private Color GetColorForSMEffect(SMInfo.SMType type)
        {
            // Every colour has alpha 127, about half opacity.
            switch(type) {
                case SMInfo.SMType.BUFF:     return new Color32(194, 49, 45, 127);
                case SMInfo.SMType.DMG:      return new Color32(73, 170, 41, 127);
                case SMInfo.SMType.DRAIN_HP: return new Color32(49, 129, 225, 127);
                case SMInfo.SMType.ULT:      return new Color32(196, 39, 233, 127);
                default:
                    return new Color32(94, 115, 136, 127);
            }
        }

        // Rating Part //
        private void SetRatingSlider(int ratingReq, int nextLeagueReqRating, bool isNew)
        {
            int rating = NordeRen.Instance.User.GetResCount(ResType.RATING);
            _isClosed = false;

            // A card marked new starts greyed and closed even for the player's own league; the
            // branches below may grey more parts but never set _isClosed back to false.
            if(isNew) {
                leagueImage.material = grayscaleMaterial;
                _isClosed = true;
            }

            int selectedUID = _leagueInfo.uid;
            int userUID = NordeRen.Instance.User.Profile.LeagueUID;
            // A higher league than the player's is locked: it shows the required rating and greys
            // the logo and slider border. A lower one is passed: the slider is full, the top chest
            // is hidden, and the label shows the required rating, or the max-league text when
            // there is no next league (-1). For the same league the label shows current over next,
            // e.g. 1500/2000 with the slider at 0.75.
            if(selectedUID > userUID) {
                leagueRatingLabel.text = ratingReq.ToString();
                leagueImage.material = grayscaleMaterial;
                ratingSliderBorder.material = grayscaleMaterial;
                _isClosed = true;
            } else if(selectedUID < userUID) {
                if(nextLeagueReqRating == -1) {
                    leagueRatingLabel.text = VLocale.Instance.Text("SID_MAXLEAGUE");
                } else {
                    leagueRatingLabel.text = ratingReq.ToString();
                }
                ratingSlider.value = 1;
                chestRewardTopImage.gameObject.SetActive(false);
            } else {
                if(nextLeagueReqRating == -1) {
                    leagueRatingLabel.text = VLocale.Instance.Text("SID_MAXLEAGUE");
                } else {
                    leagueRatingLabel.text = rating + "/" + nextLeagueReqRating;
                }
                ratingSlider.value = (float)rating / nextLeagueReqRating;
            }
        }

        private List<CharItemsIcon> InitSMs(List<string> smIDList)
        {
            _viewsList = new List<CharItemsIcon>();

            if(smIDList != null && smIDList.Count > 0) {
                List<SMInfo> smList = new List<SMInfo>();
                foreach(var smID in smIDList) {
                    smList.Add(VConfigs.Instance.GetSMInfo(smID));
                }

                // Moves are ordered by the numeric value of their type, so moves of one type sit
                // together.
                smList.Sort((x, y) => {
                    if((int)x.type < (int)y.type)
                        return -1;
                    if((int)x.type > (int)y.type)
                        return 1;

                    return (0);
                });

                int index = 0;
                Transform row = null;

                foreach(SMInfo sm in smList) {
                    // A new four-column row object is made for the first move and after every
                    // fourth, so six moves give rows of 4 and 2.
                    if(row == null || index % 4 == 0) {
                        var rowGO = new GameObject("Row");
                        var rowGrid = rowGO.AddComponent<GridLayoutGroup>();

                        rowGrid.padding = new RectOffset(0, 0, 14, 6);
                        rowGrid.cellSize = new Vector2(112, 112);
                        rowGrid.spacing = new Vector2(16, 16);
                        rowGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                        rowGrid.constraintCount = 4;
                        rowGrid.childAlignment = TextAnchor.MiddleCenter;

                        rowGO.transform.SetParent(specialMovesContainer, false);
                        row = rowGO.transform;
                    }

                    CharItemsIcon icon = Instantiate(specialMovePrefab, row, false);
                    icon.InitSM(sm, 1, OnSMClick, true, -1, false);
                    icon.SetUpdateArrowVisibility(false);
                    icon.HideSMLevel();
                    icon.HideSMMana();
                    if(_isClosed) icon.SetIconMaterial(grayscaleMaterial);

                    RectTransform icontRect = icon.smIconImage.GetComponent<RectTransform>();
                    // The icon image is set to 104 by 104 inside a 112 by 112 grid cell.
                    icontRect.sizeDelta = new Vector2(104, 104);

                    _viewsList.Add(icon);
                    index++;
                }
            } else
                GameLogger.Log("League dont have special moves",GameLogger.LogLevel.WARNING);

            return _viewsList;
        }

        private List<Transform> InitConsumablesForLeague(int leagueID)
        {
            List<string> consumableUIDs = VConfigs.Instance.GetConsumablesForLeague(leagueID);
            _consumsList = new List<Transform>();
            if(consumableUIDs != null && consumableUIDs.Count > 0) {
                foreach(string uid in consumableUIDs) {
                    Transform trans = Instantiate(consumPrefab, consumsContianer, false);

                    Image image = trans.GetChild(0).GetComponent<Image>();
                    image.sprite = VAssets.Instance.GetIconForConsumable(uid);
                    trans.GetComponent<Image>().raycastTarget = false;

                    // Each button's lambda captures its own copy of the uid, so every consumable
                    // opens its own info panel.
                    string tempConsumUID = uid;

                    trans.gameObject.GetComponent<CanvasGroup>().blocksRaycasts = true;
                    trans.gameObject.GetComponent<Button>().onClick.AddListener(() => { OnConsumClick(tempConsumUID); });

                    if(_isClosed) image.material = grayscaleMaterial;
                    _consumsList.Add(trans);
                }
            } else
                GameLogger.Log("League " + leagueID + " dont have consumables", GameLogger.LogLevel.WARNING);

            return _consumsList;
        }

        private void OnSMClick(SMBase smBase)
        {
            VUI.Instance.ShowBattleSpecialMoveInfoPanel(smBase, smBase.lvl.lvl, false, true, false, true);
        }

        private void OnConsumClick(string consumUID)
        {
            VUI.Instance.ShowConsumableInfoPanel(VConfigs.Instance.GetConsumableByID(consumUID), false, true);
        }
    }
}
