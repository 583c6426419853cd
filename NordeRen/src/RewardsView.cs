/*
 * Builds the visual list of a reward's contents. Init waits until the end of the frame so the
 * container's layout width can be read, while InitWithoutCoroutine takes the width from the
 * caller; both feed SetAllRows. Sms entries, gear, consumables and skins are packed into wrapping
 * horizontal rows created under allOtherContainer, and each kind starts on a fresh row. Resources
 * and chests go into their own fixed containers, and characters are placed directly under this
 * object. Empty groups hide their containers, and clicking gear, consumables or chests opens the
 * matching info panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TypeDefs.General;
using static TypeDefs.Consumables.ChestInfo;
using TypeDefs.Craft;
using TypeDefs.Resources;
using TypeDefs.Utils;
using UnityEngine.UI;

namespace NordeRen
{
    public class RewardsView : MonoBehaviour
    {
        public Transform allOtherContainer;
        public Transform resourcesChestsBlock;
        public Transform chestsContainer;
        public Transform resourcesContainer;

        public ResRect2 resViewPrefab;
        public Transform chestViewPrefab;
        public Transform consumableViewPrefab;
        public CharItemsIcon gearViewPrefab;
        public CharInChestView characterPrefab;
        public MigrationCharView skinViewPrefab;

        /// <summary>
        /// Transforms of the resource views, rebuilt only when the reward has resources; otherwise
        /// the previous value is kept.
        /// </summary>
        public List<Transform> ResViewsList { get; private set; }

        public void Init(Reward reward)
        {
            if (reward == null)
            {
                GameLogger.Log("Reward is null", GameLogger.LogLevel.ERROR);
                return;
            }

            // Row building is deferred to the coroutine so the container width it reads reflects
            // this frame's layout.
            StartCoroutine(InitRewardsCoroutine(reward));
        }

        public void InitWithoutCoroutine(Reward reward, float newWidth)
        {
            if (reward == null)
            {
                GameLogger.Log("Reward is null", GameLogger.LogLevel.ERROR);
                return;
            }

            SetAllRows(newWidth, reward);
        }
        
        IEnumerator InitRewardsCoroutine(Reward reward)
        {
            yield return new WaitForEndOfFrame();

            // The laid-out width of allOtherContainer becomes the maximum row width.
            SetAllRows(allOtherContainer.GetComponent<RectTransform>().sizeDelta.x, reward);
        }

        private void SetAllRows(float maxWidth, Reward reward)
        {
            List<ChestType> chests = reward.chests;
            List<Gear> gears = reward.gears;
            List<Resource> ress = reward.ress;
            List<StringINTPair> consums = reward.consums;
            List<StringINTPair> sms = reward.sms;
            List<StringPair> skins = reward.skins;
            List<string> characters = reward.characters;

            // These flags decide which blocks are built or hidden, and a null list counts as
            // empty.
            bool isAllOtherEmpty = (gears == null || gears.Count == 0) && (consums == null || consums.Count == 0) && (sms == null || sms.Count == 0) && (skins == null || skins.Count == 0);
            bool isResourcesChestsEmpty = (ress == null || ress.Count == 0) && (chests == null || chests.Count == 0);
            bool isCharactersEmpty = characters == null || characters.Count == 0;

            if (isAllOtherEmpty)
            {
                allOtherContainer.gameObject.SetActive(false);
            }
            else
            {
                // Будем обрезать. Чтобы попадало в кнопку
                maxWidth -= 30;

                // curRow is the row being filled; it is reset before each group, so different
                // kinds never share a row.
                Transform curRow = null;

                if (sms != null)
                {
                    foreach (StringINTPair reg in sms)
                    {
                        // The wrapping rule compares the row's current width plus spacing 20 and
                        // the fixed width 164 with the trimmed maximum. Example: maxWidth 600 is
                        // trimmed to 570. A row with padding 30 and two items measures
                        // 30+164+20+164=378, and a third gives 562, which still fits. A fourth
                        // gives 746 and opens a new row.
                        float curWidth = curRow != null ? CalculateRowWidth(20, 30, curRow) : 30;
                        float widthWithNewElem = curWidth + 20 + 164; // SM Width
                        if (curRow == null || widthWithNewElem > maxWidth)
                        {
                            curRow = CreateRow(20, 30);
                        }

                        // The row's minimum height comes from the gear prefab's height plus 5,
                        // even for sms entries.
                        SetRowWidth(curRow, (int)GetElementHeight(gearViewPrefab.transform) + 5);

                        ResRect2 resourceView = Instantiate(resViewPrefab, curRow, false);
                        resourceView.InitSM(reg.uid, reg.weight, false);
                        
                        // The explicit preferred width of 164 matches the width assumed in the
                        // wrapping check, so later row-width sums over these children stay
                        // consistent.
                        resourceView.GetComponent<LayoutElement>().preferredHeight = 210;
                        resourceView.GetComponent<LayoutElement>().preferredWidth = 164;

                        resourceView.smContainer.GetComponent<LayoutElement>().preferredHeight = 128;
                        resourceView.smContainer.GetComponent<LayoutElement>().preferredWidth = 128;
                    }
                }

                curRow = null;

                if (gears != null)
                {
                    foreach (Gear gear in gears)
                    {
                        float curWidth = curRow != null ? CalculateRowWidth(20, 30, curRow) : 30;
                        float widthWithNewElem = curWidth + 20 + GetElementWidth(gearViewPrefab.transform);
                        if (curRow == null || widthWithNewElem > maxWidth)
                        {
                            curRow = CreateRow(20, 30);
                        }

                        SetRowWidth(curRow, (int)GetElementHeight(gearViewPrefab.transform) + 5);

                        CharItemsIcon gearView = Instantiate(gearViewPrefab, curRow, false);
                        gearView.InitGear(gear, () => OnGearClick(gear), true);

                        // Each gear shown here also reports its rarity to analytics.
                        AMonoSingleton<VAnalytics>.Instance.GearAdd(gear.rarity.ToString());
                    }
                }

                curRow = null;
                if (consums != null)
                {
                    foreach (StringINTPair consum in consums)
                    {
                        float curWidth = curRow != null ? CalculateRowWidth(20, 30, curRow) : 30;
                        float widthWithNewElem = curWidth + 20 + GetElementWidth(consumableViewPrefab);
                        if (curRow == null || widthWithNewElem > maxWidth)
                        {
                            curRow = CreateRow(20, 30);
                        }

                        // Unlike the other groups, consumable rows get no minimum height.
                        ResRect consumableView = Instantiate(consumableViewPrefab, curRow, false).GetComponent<ResRect>();
                        consumableView.InitConsumable(consum.uid, consum.weight);
                        consumableView.SetPreferredSize(120, 120);
                        consumableView.AddButton(() => OnConsumableClick(consum.uid));
                    }
                }

                curRow = null;
                if (skins != null)
                {
                    foreach (StringPair pair in skins)
                    {
                        // Skins use a wider spacing of 40, and their new rows get a top padding of
                        // 22.
                        float curWidth = curRow != null ? CalculateRowWidth(40, 30, curRow) : 30;
                        float widthWithNewElem = curWidth + 40 + GetElementWidth(skinViewPrefab.transform);
                        if (curRow == null || widthWithNewElem > maxWidth)
                        {
                            curRow = CreateRow(40, 30, 22);
                        }

                        SetRowWidth(curRow, (int)GetElementHeight(skinViewPrefab.transform) + 5);

                        MigrationCharView gearView = Instantiate(skinViewPrefab, curRow, false);
                        gearView.Init(pair.first, pair.second);
                    }
                }
            }

            if (isResourcesChestsEmpty)
            {
                resourcesChestsBlock.gameObject.SetActive(false);
            }
            else
            {
                if (ress != null && ress.Count > 0)
                {
                    // A fresh list is created on each build that has resources, replacing the
                    // previous one.
                    ResViewsList = new List<Transform>();
                    foreach (Resource res in ress)
                    {
                        ResRect2 resourceView = Instantiate(resViewPrefab, resourcesContainer, false);
                        resourceView.InitRes(res);
                        resourceView.gameObject.AddComponent<ResourceContainer>().Res = res;
                        ResViewsList.Add(resourceView.transform);
                    }
                }
                else
                {
                    resourcesContainer.gameObject.SetActive(false);
                }

                if (chests != null && chests.Count > 0)
                {
                    foreach (ChestType chestType in chests)
                    {
                        // NONE and LOOKALIKE_QUEST get no view. If every entry is one of these,
                        // the chest container stays visible but empty.
                        if (chestType == ChestType.NONE || chestType == ChestType.LOOKALIKE_QUEST) continue;

                        Transform chestView = Instantiate(chestViewPrefab, chestsContainer, false);
                        chestView.GetComponentInChildren<Image>().sprite = AMonoSingleton<VAssets>.Instance.GetIconForChestShop(chestType);
                        // The chest name comes from a locale key built from the enum name, such as
                        // SID_CHEST_X_NAME for a type named X.
                        chestView.GetComponentInChildren<Text>().text = AMonoSingleton<VLocale>.Instance.Text("SID_CHEST_" + chestType + "_NAME");
                        chestView.gameObject.GetComponentInChildren<Button>().onClick.AddListener(() => OnChestEntryClick(chestType));
                    }
                }
                else
                {
                    chestsContainer.gameObject.SetActive(false);
                }
            }

            if (!isCharactersEmpty)
            {
                for (var i = 0; i < characters.Count; i++)
                {
                    var cString = characters[i];
                    // Character views are parented to this object itself, outside the other
                    // containers, so they appear even when the other blocks are hidden.
                    var view = Instantiate(characterPrefab, transform, false);
                    view.Init(cString, true, true);
                    view.modifiersContainer.SetModifiersColor(Color.white);
                }
            }
        }
        /// <summary>
        /// Sums the paddings, each child's preferred width and one spacing between each adjacent
        /// pair. Example: paddings 30, spacing 20 and children 100 and 120 give 30+100+20+120=270.
        /// </summary>
        private float CalculateRowWidth(int spacing, int paddings, Transform row)
        {
            float width = paddings;

            int childsCounter = 0;
            foreach (Transform child in row)
            {
                if (childsCounter > 0)
                {
                    width += spacing;
                }

                float childWid = GetElementWidth(child);

                width += childWid;
                childsCounter++;
            }

            return width;
        }

        /// <summary>
        /// Sets the row's minimum height rather than its width, and adds a LayoutElement when the
        /// row lacks one.
        /// </summary>
        private void SetRowWidth(Transform row, int newHeight)
        {
            LayoutElement e = row.GetComponent<LayoutElement>();
            if (e == null)
            {
                e = row.gameObject.AddComponent<LayoutElement>();
            }
            e.minHeight = newHeight;
        }

        /// <summary>
        /// Reads the preferred width from the object's LayoutElement, which must be present.
        /// </summary>
        private float GetElementWidth(Transform obj)
        {
            return obj.GetComponent<LayoutElement>().preferredWidth;
        }
        private float GetElementHeight(Transform obj)
        {
            return obj.GetComponent<LayoutElement>().preferredHeight;
        }

        /// <summary>
        /// Creates a centred horizontal row under allOtherContainer that does not expand its
        /// children. paddingLeftRight is split in half per side, so 30 gives 15 each and an odd
        /// value loses one unit.
        /// </summary>
        private Transform CreateRow(int spacing, int paddingLeftRight, int paddingTop = 0)
        {
            GameObject row = new GameObject("Row");
            HorizontalLayoutGroup group = row.AddComponent<HorizontalLayoutGroup>();
            group.childForceExpandWidth = false;
            group.childForceExpandHeight = false;
            group.childAlignment = TextAnchor.MiddleCenter;
            group.spacing = spacing;
            group.padding.left = paddingLeftRight / 2;
            group.padding.right = paddingLeftRight / 2;
            group.padding.top = paddingTop;
            row.transform.SetParent(allOtherContainer, false);
            return row.transform;
        }

        private void OnGearClick(Gear gear)
        {
            AMonoSingleton<VUI>.Instance.ShowGearInfoPanel(gear, false);
        }

        private void OnConsumableClick(string uid)
        {
            AMonoSingleton<VUI>.Instance.ShowConsumableInfoPanel(AMonoSingleton<VConfigs>.Instance.GetConsumableByID(uid), false);
        }

        /// <summary>
        /// Chest info is looked up for the user's current league together with the clicked chest
        /// type.
        /// </summary>
        private void OnChestEntryClick(ChestType type)
        {
            AMonoSingleton<VUI>.Instance.ShowChestInfoPanel(
                AMonoSingleton<VConfigs>.Instance.GetChestInfoCollection()
                    .GetInfoLeagueType(AMonoSingleton<NordeRen>.Instance.User.Profile.LeagueUID, type),
                null,
                AMonoSingleton<NordeRen>.Instance.User.Profile.LeagueUID
            );
        }
    }
}
