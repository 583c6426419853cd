/*
 * Builds the end-of-combat screen and reveals it in timed stages from one coroutine. Init stores
 * the CombatResult, then ShowPanelCoroutine plays the result sounds and shows the result header.
 * It then shows the character's experience, then resource and chest rewards, then, after a loss or
 * draw outside random PvP arenas, the equipped gears with their break animation. Last it pops in
 * the OK button, which loads the main scene. Each stage's reward count sets how long the coroutine
 * waits, so the reveals run one after another. _combatResult is shared by every stage, and
 * _activeGearViewsList passes gear views from setup to the break-animation callback.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
using TypeDefs.Resources;
using TypeDefs.Character;
using TypeDefs.Combat.Logic;
using TypeDefs.General;
using TypeDefs.Craft;
using TypeDefs.Combat;
using TypeDefs.Consumables;
using TypeDefs.Boosts;

namespace NordeRen
{
    public class BattleResultPanel : MonoBehaviour
    {
        /// <summary>
        /// Fewest gear slots shown; missing ones are padded with empty icons.
        /// </summary>
        private const int MIN_NUM_SLOTS_GEARS = 3;
        /// <summary>
        /// Seconds between successive reward reveals; it spaces the resource icons and scales the
        /// coroutine's waits.
        /// </summary>
        public const float DELAY_BETWEEN_REWARDS = 0.5f;
        public Transform topHeaderWinPrefab;
        public Transform topHeaderDefeatPrefab;
        public Transform topHeaderDrawPrefab;
        public Text resultTitleText;
        public Text strikeText;
        public Image winGlowImage;
        public Color greenColor;
        [Header("Х2 Animation")]
        public CanvasGroup overlayCanvasGroup;
        public CanvasGroup titleCanvasGroup;
        [Header("Character")]
        public GameObject charAvatarPart;
        public GameObject charNameContainer;
        public Image charAvatarImage;
        public Text charNameLabel;
        public Slider expSlider;
        public Text expLabel;
        public Text newExpLabel;
        public Text newExpExtraLabel;
        public Text levelLabel;
        public GameObject boostTextGO;
        [Header("Resources container")]
        public Transform resourcesContainer;
        public Transform gearsContainer;
        public Transform chestContainer;
        public ResRect resourcePrefab;
        public CharItemsIcon gearPrefab;
        public Transform topHeaderCanvas;
        public Button okButton;
        private CombatResult _combatResult;
        /// <summary>
        /// Holds only views for real gears, not empty padding slots; stays null unless SetupGears
        /// ran.
        /// </summary>
        private List<CharItemsIcon> _activeGearViewsList;
        public void Init(CombatResult cResult, Character character)
        {
            _combatResult = cResult;
            // _combatResult must be set before this call, because StartCoroutine runs the
            // coroutine up to its first yield at once, and PlaySounds reads the result there.
            StartCoroutine(ShowPanelCoroutine(character));
            okButton.transform.localScale = Vector3.zero;
            okButton.onClick.AddListener(OnOkButtonClick);
            // The key is built from the enum name, so a win looks up "SID_win".
            resultTitleText.text = VLocale.Instance.Text("SID_" + cResult.result);
            if (cResult.result == CombatResult.Result.win)
            {
                winGlowImage.gameObject.SetActive(true);
            }
        }
        #region -- Animation --
        IEnumerator ShowPanelCoroutine(Character character)
        {
            // Play sounds
            PlaySounds();
            yield return null;
            // Setup header
            SetupTopHeader();
            yield return new WaitForSeconds(2f);
            // Setup char view
            SetCharacterView(character);
            yield return new WaitForSeconds(DELAY_BETWEEN_REWARDS);
            // Setup resources
            int numRes = SetupResources();
            // Rewards start at 0.3 + i * 0.5 s, so with 3 rewards the last starts at 1.3 s and
            // this waits 1.8 s, one step after it.
            yield return new WaitForSeconds(0.3f + (DELAY_BETWEEN_REWARDS * numRes));
            // Setup gears
            int numGears = 0;
            ArenaProperties arenaProps = NordeRen.Instance.MM.ArenaProps;
            // Gears are skipped only when the arena is both random and PvP; any other pairing
            // shows them.
            if (arenaProps.combatSubType != ArenaProperties.CombatSubType.randomArena
                || arenaProps.combatType != ArenaProperties.CombatType.pvp)
            {
            	numGears = SetupGears();
            }
            // Fade in ok button
            okButton.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).SetDelay(0.5f * numGears);
        }
        private void PlaySounds()
        {
            // The voice line starts 1.5 s after the result sting. A result outside the three cases
            // plays nothing.
            float delay = 1.5f;
            switch (_combatResult.result)
            {
                case CombatResult.Result.win:
                    AMonoSingleton<VSound>.Instance.PlayBattleResultSound(true);
                    AMonoSingleton<VSound>.Instance.PlayVoiceSound(CombatSFX.VoiceSound.WIN, delay);
                    break;
                case CombatResult.Result.lose:
                    AMonoSingleton<VSound>.Instance.PlayBattleResultSound(false);
                    AMonoSingleton<VSound>.Instance.PlayVoiceSound(CombatSFX.VoiceSound.LOSE, delay);
                    break;
                case CombatResult.Result.draw:
                    AMonoSingleton<VSound>.Instance.PlayBattleResultSound(false);
                    AMonoSingleton<VSound>.Instance.PlayVoiceSound(CombatSFX.VoiceSound.DRAW, delay);
                    break;
            }
        }
        private void SetupTopHeader()
        {
            Transform topHeaderGo = CreateTopHeaderGo(_combatResult.result, topHeaderCanvas);
            // Moving the header to the first sibling draws it behind the other children of the
            // header canvas.
            topHeaderGo.SetAsFirstSibling();
            // Win streak
            if (NordeRen.Instance.MM.ArenaProps != null)
            {
                ArenaProperties.CombatSubType combatSubType = NordeRen.Instance.MM.ArenaProps.combatSubType;
                // The streak line appears only for a win with a streak of at least 2 in a rift or
                // ranked arena.
                if (_combatResult.result == CombatResult.Result.win && _combatResult.winStreak > 1)
                {
                    if (combatSubType == ArenaProperties.CombatSubType.riftArena
                         || combatSubType == ArenaProperties.CombatSubType.rankedArena)
                    {
                        strikeText.gameObject.SetActive(true);
                        strikeText.text = VLocale.Instance.Text("SID_WIN_TITLE2") + " " + _combatResult.winStreak;
                    }
                }
            }
            // The canvas fade and the header scale run together over 1 s; only after both finish
            // do the overlay and title fade in.
            Sequence overlaySequence = DOTween.Sequence();
            overlaySequence.Join(topHeaderCanvas.GetComponent<CanvasGroup>().DOFade(1.0f, 1.0f));
            overlaySequence.Join(topHeaderGo.DOScale(1.0f, 1.0f));
            overlaySequence.OnComplete(() =>
            {
                overlayCanvasGroup.DOFade(1.0f, 1.0f);
                titleCanvasGroup.DOFade(1.0f, 1.0f);
            });
        }
        private void SetCharacterView(Character character)
        {
            if (character == null)
            {
                GameLogger.Log("character is null!", GameLogger.LogLevel.ERROR);
                charAvatarPart.SetActive(false);
                return;
            }

            // Во время битвы опыт был начислен. Но нам нужно анимировать заполнение линии,
            // поэтому нужно откатить значение на одно заполнение. Анимацию производим на тот опыт, который был начислен за эту битву.
            int oldExpVal = 0;
            int expBonusVal = 0;
            if (_combatResult != null)
            {
                Reward reward = _combatResult.reward;
                Reward rewardBonus = _combatResult.bonusReward;
                if (reward != null)
                {
                    Resource resEXP = GetResFromList(ResType.EXP, reward.ress);
                    oldExpVal = resEXP == null ? 0 : resEXP.count;
                }
                if (rewardBonus != null)
                {
                    Resource resBonusEXP = GetResFromList(ResType.EXP, rewardBonus.ress);
                    expBonusVal = resBonusEXP == null ? 0 : resBonusEXP.count;
                }
            }
            else
            {
                GameLogger.Log("Combat Result is NULL!", GameLogger.LogLevel.ERROR);
            }

            // Example: EXP count 150, base reward 40 and bonus 10 give a start of 100, and the bar
            // animates from 100 to 150. A negative start is clamped to 0.
            int startExpVal = character.EXP.count - (oldExpVal + expBonusVal);
            if (startExpVal < 0) startExpVal = 0;

			bool isRandomArena = NordeRen.Instance.MM.ArenaProps.combatSubType == ArenaProperties.CombatSubType.randomArena
                                && NordeRen.Instance.MM.ArenaProps.combatType == ArenaProperties.CombatType.pvp;
			// In a random PvP arena the name is hidden and the avatar key is "RANDOM". None of the
			// level or experience widgets are filled in.
			charNameContainer.SetActive(!isRandomArena);
            charAvatarImage.sprite = AMonoSingleton<VAssets>.Instance.GetAvatarForCharacter(isRandomArena ? "RANDOM" : character.UID);
            charAvatarPart.GetComponent<Image>().enabled = true;
            // Slides the avatar part's first child to local x = 0 over 0.5 s.
            charAvatarPart.transform.GetChild(0).DOLocalMoveX(0, 0.5f, false);
            if (!isRandomArena)
            {
                charNameLabel.text = character.Name;
                levelLabel.text = character.Level.ToString();
	            expSlider.value = (float)startExpVal / (float)character.EXP.maxCount;
	            expLabel.text = startExpVal + "/" + character.EXP.maxCount;
	            // Shows "+40" when there is base EXP, and "+0" when only the bonus gave EXP, so
	            // the bonus label beside it still has a base value. With neither, the label is
	            // hidden.
	            if (oldExpVal > 0)
	            {
	                newExpLabel.text = "+" + oldExpVal;
	            }
	            else if (expBonusVal > 0)
	            {
	                newExpLabel.text = "+0";
	            }
	            else
	            {
	                newExpLabel.gameObject.SetActive(false);
	            }
	            if (expBonusVal > 0)
	            {
	                // With a bonus of 10 this reads "( +10 )".
	                newExpExtraLabel.text = "( +" + expBonusVal + " )";
	            }
	            else
	            {
	                newExpExtraLabel.gameObject.SetActive(false);
	            }
	            // The fill starts 2 s after this view appears and lasts 0.5 s.
	            if (character.EXP.count - startExpVal > 0)
	            {
	                StartCoroutine(AddExpCoroutine(2f, character, startExpVal, character.EXP.count, 0.5f));
	            }
		    }            
        }
        private int SetupGears()
        {
            List<Gear> activeGearsList = NordeRen.Instance.User.ActiveCharacter.Gears;
            // Gears are shown only after a loss or draw, when the active character has gears and a
            // prefab is assigned. The return value tells the coroutine whether to delay the OK
            // button.
            if (_combatResult.result != CombatResult.Result.win && activeGearsList != null && activeGearsList.Count > 0 && gearPrefab != null)
            {
                gearsContainer.transform.localScale = Vector3.zero;
                gearsContainer.gameObject.SetActive(true);
                // A copy of the character's gear list is passed, and the profile's MaxGears limits
                // which slot indexes count as available.
                InitElementsListForGears(new List<Gear>(activeGearsList), gearsContainer, gearPrefab.transform, MIN_NUM_SLOTS_GEARS, NordeRen.Instance.User.Profile.MaxGears);
                // The container grows from zero, and the break animations start only once it
                // reaches full size.
                gearsContainer.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).OnComplete(OnCompleteScaleGearsContainer);
                return 1;
            }
            return 0;
        }
        private void OnCompleteScaleGearsContainer()
        {
            if (_activeGearViewsList != null)
            {
                foreach(CharItemsIcon item in _activeGearViewsList)
                {
                    // Only real gear views are in this list, so empty slots never play the break
                    // animation; the sound plays once for all of them.
                    item.StartGearBreakAnimaton();
                }
                AMonoSingleton<VSound>.Instance.PlayUISound(UISFXHelper.UISounds.GEAR_BREAK);
            }
        }
        private int SetupResources()
        {
            if (_combatResult == null || _combatResult.reward == null)
            {
                if (_combatResult.reward == null)
                {
                    GameLogger.Log("reward is null!", GameLogger.LogLevel.ERROR);
                }
                return 0;
            }
            // Both lists are copied so that removing EXP and matching bonuses never changes the
            // lists in the CombatResult.
            List<Resource> resList = new List<Resource>(_combatResult.reward.ress);
            List<Resource> resBonusList = null;
            if (_combatResult.bonusReward != null)
            {
                resBonusList = new List<Resource>(_combatResult.bonusReward.ress);
            }
            // Удаляем опыт, он отображается отдельно в панели персонажа
            resList = RemoveResFromList(ResType.EXP, resList);
            resBonusList = RemoveResFromList(ResType.EXP, resBonusList);
            int numRewards = FillResources(resList, resBonusList);

            // Both the base and bonus lists go to analytics after EXP is stripped; the bonus list
            // may be null here.
            AMonoSingleton<VAnalytics>.Instance.ProcessCurrencySpent(resList, "battle_reward", true, false);
            AMonoSingleton<VAnalytics>.Instance.ProcessCurrencySpent(resBonusList, "battle_reward", true, false);

            // The boost note appears only on a rift arena win while the user holds the
            // ARENA_WIN_REWARD boost. Its child grows from zero after 0.3 s.
            if (NordeRen.Instance.MM.ArenaProps.combatSubType == ArenaProperties.CombatSubType.riftArena
                && NordeRen.Instance.User.GetBoost(BoostID.ARENA_WIN_REWARD) != null
                && _combatResult.result == CombatResult.Result.win)
            {
                boostTextGO.transform.GetChild(0).localScale = Vector3.zero;
                boostTextGO.SetActive(true);
                boostTextGO.transform.GetChild(0).DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).SetDelay(0.3f);
            }

            ChestInfo.ChestType chestType = ChestInfo.ChestType.COMMON;
            if (_combatResult.reward.chests != null && _combatResult.reward.chests.Count > 0)
            {
                chestContainer.gameObject.SetActive(true);
                // Only the first chest in the list is shown. It is scheduled one step after the
                // last resource, and the count goes up so the coroutine also waits for it.
                chestType = _combatResult.reward.chests[0];
                FillChest(chestType, 0.3f + numRewards * DELAY_BETWEEN_REWARDS);
                ++numRewards;
            }
            return numRewards;
        }
        #endregion

        private void OnOkButtonClick()
        {
			// Disabling the button stops repeated clicks from starting more scene loads.
			okButton.enabled = false;
            NordeRen.Instance.LoadMainScene(1f);
        }

        private Transform CreateTopHeaderGo(CombatResult.Result combatResultType, Transform parent)
        {
            switch (combatResultType)
            {
                case CombatResult.Result.win:
                    return Instantiate<Transform>(topHeaderWinPrefab, parent, false);
                case CombatResult.Result.lose:
                    return Instantiate<Transform>(topHeaderDefeatPrefab, parent, false);
                case CombatResult.Result.draw:
                    return Instantiate<Transform>(topHeaderDrawPrefab, parent, false);
                // Any other result value falls back to the win header.
                default:
                    return Instantiate<Transform>(topHeaderWinPrefab, parent, false);
            }
        }
        private List<Resource> RemoveResFromList(ResType resTypeRemove, List<Resource> resList)
        {
            if (resList == null) return null;

            List<Resource> list = new List<Resource>(resList);
            // Scans from the end and stops at the first match, so only the last entry of that type
            // is removed. A null list returns null.
            for (int i = list.Count - 1; i >= 0 ; --i)
            {
                Resource res = list[i];

                if (res.type == resTypeRemove)
                {
                    list.RemoveAt(i);
                    break;
                }
            }
            return list;
        }
        private IEnumerator AddExpCoroutine(float delayBeforeSec, Character character, float startExp, float endExp, float timeSec)
        {
            // Equal start and end exit at once, so no delay or update happens.
            if (startExp == endExp) yield break;

            if(delayBeforeSec > 0) 
                yield return new WaitForSeconds(delayBeforeSec);

            float maxExpCount = character.EXP.maxCount;
            float currentTimeSec = 0f;
            float startSliderVal = startExp / maxExpCount;
            float endSliderVal = endExp / maxExpCount;
            while (currentTimeSec < timeSec)
            {
                currentTimeSec += Time.deltaTime;
                // On the last frame lerpValue can go past 1. Mathf.Lerp clamps it, so the bar and
                // label end exactly at endExp.
                float lerpValue = currentTimeSec / timeSec;
                expSlider.value = Mathf.Lerp(startSliderVal, endSliderVal, lerpValue);
                // The label rounds up; with 100 to 150 of 200, it shows 125/200 halfway.
                expLabel.text = Mathf.CeilToInt(Mathf.Lerp(startExp, endExp, lerpValue)) + "/" + maxExpCount;
                yield return null;
            }
        }

        #region -- methods for gears --
        private void InitElementsListForGears(List<Gear> activeGearsList, Transform parent, Transform prefab, int minNumSlots, int numAvailableSlots)
        {
            int index = 0;
            _activeGearViewsList = new List<CharItemsIcon>();
            if (activeGearsList != null)
            {
                foreach (Gear gear in activeGearsList)
                {
                    // A slot counts as available when its index is below numAvailableSlots, and
                    // empty padding slots go on with the same indexes.
                    CharItemsIcon itemIcon = CreateGearIconView(gear, parent, prefab, index < numAvailableSlots, index);
					itemIcon.InitGearBreakAnimaton();
                    _activeGearViewsList.Add(itemIcon);
                    index++;
                }
            }
            // With 1 gear and a minimum of 3, two empty slots are added at indexes 1 and 2; with
            // MaxGears 2, index 2 is marked unavailable.
            int numEmptySlots = minNumSlots - activeGearsList.Count;
            if ( numEmptySlots > 0)
            {
                for (int i = 0; i < numEmptySlots; ++i)
                {
                    CreateGearIconView(null, parent, prefab, index < numAvailableSlots, index);
                    index++;
                }
            }
        }
        private CharItemsIcon CreateGearIconView(Gear gear, Transform parent, Transform prefab, bool isAvailable, int index)
        {
            // The icon is created under the container with local placement kept, filled with the
            // gear, or null for an empty slot, and made not clickable.
            Transform itemGo = Instantiate<Transform>(prefab, parent, false);
            CharItemsIcon charItemsIcon = itemGo.GetComponent<CharItemsIcon>();
            charItemsIcon.InitGear(gear, null, isAvailable, index, false);
            charItemsIcon.MakeNotClickable();
            return charItemsIcon;
        }
        #endregion

        #region -- methods for resources --
        private int FillResources(List<Resource> resList, List<Resource> resBonusList)
        {
            int numRewards = 0;
            for (int i = 0; i < resList.Count; ++i)
            {
                Resource res = resList[i];
                // Zero-count entries are skipped, except CHEST entries, which are always shown and
                // go to the chest container.
                if (res.count == 0 && res.type != ResType.CHEST)
                {
                    continue;
                }
                // The base entry is paired with the first bonus entry of the same type. That bonus
                // is then removed, so the second loop shows only bonuses with no base match.
                Resource resBonus = GetResFromList(res.type, resBonusList);
                ResRect resRectTmp = Instantiate<ResRect>(resourcePrefab);
                resRectTmp.Init(res, resBonus, greenColor);
                if (res.type == ResType.CHEST)
                {
                    resRectTmp.GetComponent<LayoutElement>().preferredWidth = 200.0f;
                    resRectTmp.transform.SetParent(chestContainer, false);
                }
                else
                {
                    resRectTmp.transform.SetParent(resourcesContainer, false);    
                }
                
                // Example: base [A 50, B 0] and bonus [A 5, C 3] show A with its bonus at 0.3 s,
                // skip B, and show C on its own at 0.8 s, returning 2.
                resRectTmp.ShowWithAnimation(0.3f + numRewards * DELAY_BETWEEN_REWARDS);
                ++numRewards;
                if (resBonusList != null)
                {
                    resBonusList.Remove(resBonus);
                }
            }
            if (resBonusList != null)
            {
                foreach (Resource resBonus in resBonusList)
                {
                    // Bonus-only entries with a zero or negative count are not shown.
                    if (resBonus.count <= 0)
                    {
                        continue;
                    }
                    ResRect resRectTmp = Instantiate<ResRect>(resourcePrefab, resourcesContainer, false);
                    resRectTmp.Init(null, resBonus, greenColor);
                    resRectTmp.ShowWithAnimation(0.3f + numRewards * DELAY_BETWEEN_REWARDS);
                    ++numRewards;
                }
            }
            return numRewards;
        }
        private void FillChest(ChestInfo.ChestType chestType, float delayBeforeSec)
        {
            ResRect resRectChest = Instantiate<ResRect>(resourcePrefab, chestContainer, false);
            // The chest tile is given a preferred width of 200, the same as CHEST resources,
            // inside the chest container.
            resRectChest.GetComponent<LayoutElement>().preferredWidth = 200.0f;
            resRectChest.InitChest(chestType, true, false, 0);
            resRectChest.ShowWithAnimation(delayBeforeSec);
        }
        /// <summary>
        /// Returns the first entry of the given type, or null when the list is null or has no such
        /// entry.
        /// </summary>
        private Resource GetResFromList(ResType resType, List<Resource> resList)
        {
            if (resList == null)
            {
                return null;
            }
            foreach (Resource res in resList)
            {
                if (res.type == resType)
                {
                    return res;
                }
            }
            return null;
        }
        #endregion
    }
}
