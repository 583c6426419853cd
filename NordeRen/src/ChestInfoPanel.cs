/*
 * Fills the modal panel that describes a chest before it is opened. Init sets the label from the
 * chest type, wires the optional buy and ad callbacks, and picks one of four button setups from
 * the cost, the remaining seconds and the openChest flag. It then lists the possible rewards. The
 * speed-up setup starts a coroutine that ticks once per second, keeps the price on the buy button
 * in step with the time left, and closes the top panel when time runs out. Reward sections with no
 * content are hidden rather than left empty.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Resources;
using TypeDefs.Consumables;
using TypeDefs.Boosts;

namespace NordeRen
{
    public class ChestInfoPanel : MonoBehaviour
    {
        private const int NUM_CONSUM_IN_COLUMN = 4;
        private const int NUM_GEARS = 1;

        public Text currentLeagueLabel;
        public Image iconImage;

        public GameObject buttonsContainer;
        public Button buyButton;
        public Button watchAdsButton;
        public ResourceContainer resOnBuyButton;
        public GameObject charsPart;
        public GameObject resPart;
        public GameObject cardsPart;
        public GameObject gearsConsumsPart;
        public Transform resContainer;
        public ResourceContainer resPrefab;

        public Text buttonText;
        public GameObject timerContainer;
        public Text timerLabel;
        public Text explanationLabel;

        public GameObject chestBoostContainer;

        public Text[] numCardsLabels;
        public Text numConsumsLabel;

        public Image gearsIcon;
        public Text numGearsLabel;
        public Sprite gearIconChestDSprite;
        public Sprite gearIconChestESprite;

        public int panelID;

        public void Init(ChestInfo chestInfo, Resource cost,
            float seconds, bool openChest, ModalPanel panel, UnityAction buyClickCallback,
            UnityAction watcAdsCallback, int leagueOrChestLevel)
        {
            // The panel ID is stored before the null check, so it is set even when Init returns
            // early and configures nothing else.
            panelID = panel.ID;
            if (chestInfo == null)
            {
                GameLogger.Log("chestInfo is NULL for ChestInfoPanel!", GameLogger.LogLevel.ERROR);
                return;
            }

            // Only the two LEG_ chest types show the number as a level. Every other type treats it
            // as a league, so 3 looks up SID_LEAGUE_3_NAME.
            if (chestInfo.type == ChestInfo.ChestType.LEG_NORMAL
                || chestInfo.type == ChestInfo.ChestType.LEG_SUPER)
            {
                currentLeagueLabel.text = VLocale.Instance.Text("SID_LEVEL") + " " + leagueOrChestLevel;
            }
            else
            {
                currentLeagueLabel.text = VLocale.Instance.Text("SID_LEAGUE") + ":\n" + VLocale.Instance.Text("SID_LEAGUE_" + leagueOrChestLevel + "_NAME");
            }

            if (buyClickCallback != null)
            {
                buyButton.onClick.AddListener(buyClickCallback);
            }

            // The ad button is shown only if an ad is ready at the moment Init runs. Otherwise it
            // keeps its prefab state and the callback is never attached.
            if (watcAdsCallback != null)
            {
                if (NordeRen.Instance.VAds.AdIsReady())
                {
                    watchAdsButton.gameObject.SetActive(true);
                    watchAdsButton.onClick.AddListener(watcAdsCallback);
                }
            }

            // A cost means the chest can be paid for. Positive seconds give a live speed-up
            // countdown, otherwise openChest offers opening now, and with neither only the price
            // is set. Without a cost, non-free chests get the unlock setup and free chests the
            // free setup.
            if (cost != null)
            {
                resOnBuyButton.Init(cost, false, true, false);
                if (seconds > 0)
                {
                    SetUpSpeedUpChest(seconds);
                }
                else if (openChest)
                {
                    SetUpOpenNowChest();
                }
            }
            else
            {
                if (chestInfo.type != ChestInfo.ChestType.FREE)
                {
                    SetUpUnlockChest(seconds);
                }
                else
                {
                    SetUpFreeChest();
                }
            }

            iconImage.sprite = VAssets.Instance.GetIconForChestInfo(chestInfo.type);

            InitRewardsPart(chestInfo);

            var boostInfo = NordeRen.Instance.User.GetBoost(BoostID.CHEST_TIME);
            // The boost badge is shown whenever the user holds a CHEST_TIME boost, whatever the
            // chest's state.
            chestBoostContainer.SetActive(boostInfo != null);

            if (TutorialManager.Exist && TutorialManager.Instance.TutorialIsInProgress)
            {
                TutorialManager.Instance.SendAnalytics(12);
                TutorialManager.Instance.ChangeRaycast(buyButton.transform, false, false, true);
            }
        }

        /// <summary>
        /// An unlock time of exactly -1 hides both the timer and the buttons. Any other value hides
        /// the price, labels the button as unlock and shows the time.
        /// </summary>
        private void SetUpUnlockChest(float unlockTime)
        {
            if (unlockTime == -1)
            {
                timerContainer.SetActive(false);
                buttonsContainer.SetActive(false);
            }
            else
            {
                resOnBuyButton.gameObject.SetActive(false);
                buttonText.text = VLocale.Instance.Text("SID_UNLOCK");
                timerContainer.SetActive(true);
                // The hh:mm format shows only the hours and minutes components of the TimeSpan, so
                // 3725 seconds reads 01:02 and whole days are not shown.
                timerLabel.text = string.Format("{0:hh\\:mm}", TimeSpan.FromSeconds(unlockTime));
                explanationLabel.text = VLocale.Instance.Text("SID_UNLOCK_CHEST");
            }
        }

        /// <summary>
        /// Free chests get no buy button and no buttons row. Only the explanation text stays
        /// visible in the timer container, with the timer label hidden.
        /// </summary>
        private void SetUpFreeChest()
        {
            buyButton.gameObject.SetActive(false);
            timerContainer.SetActive(true);
            timerLabel.gameObject.SetActive(false);
            explanationLabel.text = VLocale.Instance.Text("SID_CANT_SPEEDUP");
            buttonsContainer.SetActive(false);
        }

        private void SetUpSpeedUpChest(float seconds)
        {
            buttonText.text = VLocale.Instance.Text("SID_SPEEDUP");
            timerContainer.SetActive(true);
            StartCoroutine(TimerCoroutine(seconds));
            explanationLabel.text = VLocale.Instance.Text("SID_SPEEDUP_CHEST");
        }

        private void SetUpOpenNowChest()
        {
            buttonText.text = VLocale.Instance.Text("SID_UNLOCK");
            timerContainer.SetActive(true);
            timerLabel.gameObject.SetActive(false);
            explanationLabel.text = VLocale.Instance.Text("SID_OPEN_NOW_CHEST");
        }

        /// <summary>
        /// Each pass shows the time left, subtracts one second, and sets the price to the remaining
        /// seconds divided by the TIME exchange rate, rounded up. With 125 seconds and a rate of
        /// 60, the label reads 00:02 and the price is ceil(124 / 60) = 3.
        /// </summary>
        private IEnumerator TimerCoroutine(float seconds)
        {
            yield return null;

            int exchangeRate = VBankClerk.Instance.GetExchangeRate(ResType.TIME);
            // The loop stops once seconds drops below zero, after which the top panel is closed.
            // For example, 2.5 shows 2.5, 1.5 and 0.5 before ending. A coroutine started with
            // StartCoroutine also stops if this object is disabled or destroyed.
            while (seconds >= 0)
            {
                TimeSpan sec = TimeSpan.FromSeconds(seconds);
                timerLabel.text = string.Format("{0:hh\\:mm}", sec);
                seconds -= 1f;
                resOnBuyButton.countLabel.text = Mathf.CeilToInt(seconds / exchangeRate).ToString();
                yield return new WaitForSeconds(1f);
            }

            VUI.Instance.CloseTopPanel();
        }

        /// <summary>
        /// Each reward section is either filled or hidden. rewardsNotFound stays true only if
        /// resources, cards, consumables, gears and characters are all empty, and then an error is
        /// logged but the panel still shows.
        /// </summary>
        private void InitRewardsPart(ChestInfo chestInfo)
        {
            bool rewardsNotFound = true;

            var resources = chestInfo.ress;
            if (resources != null && resources.Count > 0)
            {
                rewardsNotFound = false;
                foreach (var res in resources)
                {
                    // Creates one tile per resource entry under resContainer, passing whether the
                    // user has a subscription.
                    ResourceContainer view = Instantiate(resPrefab, resContainer, false);
                    view.InitMinMaxResource(0, 0, res, NordeRen.Instance.User.HasSubscription());
                    view.SetCountLabelSize(32);
                }
            }
            else
            {
                resPart.SetActive(false);
            }

            // All three card slots start hidden, and one is revealed per card entry in order, so
            // entries map to slots by position.
            numCardsLabels[0].transform.parent.gameObject.SetActive(false);
            numCardsLabels[1].transform.parent.gameObject.SetActive(false);
            numCardsLabels[2].transform.parent.gameObject.SetActive(false);
            var cards = chestInfo.sms;
            if (cards != null && cards.Count > 0)
            {
                rewardsNotFound = false;
                int i = 0;
                foreach (var card in cards)
                {
                    numCardsLabels[i].transform.parent.gameObject.SetActive(true);
                    // Equal bounds print one number, otherwise a range: min 2 and max 5 give "2 -
                    // 5". Consumables use the same rule.
                    if (card.totalMin == card.totalMax)
                    {
                        numCardsLabels[i].text = card.totalMin.ToString();
                    }
                    else
                    {
                        numCardsLabels[i].text = card.totalMin + " - " + card.totalMax;
                    }

                    i++;
                }
            }
            else
            {
                cardsPart.SetActive(false);
            }

            var consumables = chestInfo.consums;
            var gears = chestInfo.gears;
            // The combined section stays visible if either consumables (counted only when totalMax
            // is above zero) or gears are present. The row of the absent kind is hidden on its
            // own.
            if ((consumables != null && consumables.totalMax > 0)
                || (gears != null && gears.Count > 0))
            {
                rewardsNotFound = false;
                if (consumables != null && consumables.totalMax > 0)
                {
                    if (consumables.totalMin == consumables.totalMax)
                    {
                        numConsumsLabel.text = consumables.totalMin.ToString();
                    }
                    else
                    {
                        numConsumsLabel.text = consumables.totalMin + " - " + consumables.totalMax;
                    }
                }
                else
                {
                    numConsumsLabel.transform.parent.gameObject.SetActive(false);
                }

                if (gears != null && gears.Count > 0)
                {
                    //gear chest now contains one and only one.
                    numGearsLabel.text = NUM_GEARS.ToString();
                    // The count label always shows NUM_GEARS, whatever the size of gears. Only
                    // GEAR_D and GEAR_E swap the icon, and any other type keeps the prefab's
                    // sprite.
                    if (chestInfo.type == ChestInfo.ChestType.GEAR_D)
                    {
                        gearsIcon.sprite = gearIconChestDSprite;
                    }
                    else if (chestInfo.type == ChestInfo.ChestType.GEAR_E)
                    {
                        gearsIcon.sprite = gearIconChestESprite;
                    }
                }
                else
                {
                    numGearsLabel.transform.parent.gameObject.SetActive(false);
                }
            }
            else
            {
                gearsConsumsPart.SetActive(false);
            }

            // Characters only toggle charsPart; no per-character views are built here.
            var characters = chestInfo.characters;
            if (characters == null || characters.Count == 0)
            {
                charsPart.SetActive(false);
            }
            else
            {
                rewardsNotFound = false;
            }

            if (rewardsNotFound)
            {
                GameLogger.Log("ChestInfo dont have any rewards!", GameLogger.LogLevel.ERROR);
            }
        }

        public static GameObject GetPrefab()
        {
            // Loads the prefab on each call, with nothing cached here.
            return VAssets.Instance.GetMainScenePrefab("ChestInfoPanel");
        }
    }
}
