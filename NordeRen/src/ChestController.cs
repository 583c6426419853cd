/*
 * Builds one ChestSlotElement per chest slot in the user's inventory and keeps them in step with
 * server chest-timer events and local inventory changes. It also tracks which paid chest is
 * currently opening, in openingPaidChestNum, because every slot element is given that index when
 * it is built or refreshed. Start subscribes to the events and then works out the opening slot
 * before creating the elements, so that the first render already has the right index. OnDestroy
 * removes the same subscriptions.
 */
using System.Collections.Generic;
using TypeDefs;
using TypeDefs.Codes;
using UnityEngine;
using Consumables = TypeDefs.Consumables;
using Utils = TypeDefs.Utils;

namespace NordeRen
{
    public class ChestController : MonoBehaviour
    {
        public Transform chestsContainer;
        public SpeedUpAllChestsBTN speedChestBTN;

        /// <summary>
        /// Index of the non-free slot whose timer is running, or -1 when none is opening.
        /// </summary>
        public int openingPaidChestNum = -1;

        private List<ChestSlotElement> _chestSlotElementsList; //ui representation of each chest slot
        /// <summary>
        /// A snapshot of the slot types from the last combat's rewards, kept only while the
        /// elements are being built.
        /// </summary>
        private List<Consumables.ChestInfo.ChestType> _oldInventoryChests;

        private void Start()
        {

            if (AMonoSingleton<NordeRen>.Exist)
            {
                AMonoSingleton<NordeRen>.Instance.User.resourcesChangedEvent += OnInventoryChanged;
            }

            if (AMonoSingleton<VServer>.Exist)
            {
                AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.ChestTimerStart, OnTimerEvent);
                AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.ChestTimerElapsed, OnTimerEvent);
            }

            // Must run before InitChestsIcons, which passes openingPaidChestNum to every element.
            InitTimerSettings();
            InitChestsIcons();

            //turorial stuff
            if (AMonoSingleton<TutorialManager>.Exist && AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress)
            {
                // The tutorial is handed the second child of the container, which needs at least
                // two slot elements to exist at that point.
                AMonoSingleton<TutorialManager>.Instance.CheckTheChests(chestsContainer.GetChild(1));
            }

        }



        private void OnDestroy()
        {
            // The User is null-checked here, as well as the singleton, before unsubscribing.
            if (AMonoSingleton<NordeRen>.Exist && AMonoSingleton<NordeRen>.Instance.User != null)
            {
                AMonoSingleton<NordeRen>.Instance.User.resourcesChangedEvent -= OnInventoryChanged;
            }


            if (AMonoSingleton<VServer>.Exist)
            {
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.ChestTimerStart, OnTimerEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.ChestTimerElapsed, OnTimerEvent);
            }
        }




        /// <summary>
        /// A slot is marked as added from combat when the rewards snapshot had NONE at that index
        /// and the live inventory now holds a chest there. This reads the snapshot by slot index,
        /// so it must have at least as many entries as there are slots.
        /// </summary>
        private void InitChestsIcons()
        {
            _chestSlotElementsList = new List<ChestSlotElement>();
            List<Consumables.ChestSlot> chestSlots = AMonoSingleton<NordeRen>.Instance.User.Inventory.ChestSlots;

            if (chestSlots == null)
            {
                GameLogger.Log("Chests are null", GameLogger.LogLevel.ERROR);
                return;
            }

            GameObject chestSlotPrefab = AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("ChestSlotElement");

            if (chestSlotPrefab == null)
            {
                GameLogger.Log("ChestSlotElement prefab is null", GameLogger.LogLevel.ERROR);
                return;
            }
            //store inventory chests so we can access what we got from combat by slot number
            if (AMonoSingleton<NordeRen>.Instance.User.CombatRewards != null && AMonoSingleton<NordeRen>.Instance.User.CombatRewards.inventoryChests != null)
            {
                //save a copy of it
                _oldInventoryChests = new List<Consumables.ChestInfo.ChestType>(AMonoSingleton<NordeRen>.Instance.User.CombatRewards.inventoryChests);

                //if league is the same
                if (AMonoSingleton<NordeRen>.Instance.User.CombatRewards.oldLeague == AMonoSingleton<NordeRen>.Instance.User.Profile.LeagueUID)
                {
                    //set combatRewards to null, we don't need it at all
                    AMonoSingleton<NordeRen>.Instance.User.CombatRewards = null;
                }
            }


            for (int i = 0; i < chestSlots.Count; i++)
            {
                bool isAddedFromCombat = false;
                //check if we won this chest in combat
                if (_oldInventoryChests != null && _oldInventoryChests[i] == Consumables.ChestInfo.ChestType.NONE
                    && chestSlots[i].cType != Consumables.ChestInfo.ChestType.NONE)
                {
                    isAddedFromCombat = true;
                }

                ChestSlotElement chestSlotElement = Instantiate(chestSlotPrefab, chestsContainer, false).GetComponent<ChestSlotElement>();
                chestSlotElement.Init(chestSlots[i], openingPaidChestNum, isAddedFromCombat);

                _chestSlotElementsList.Add(chestSlotElement);


            }


            // Dropped so that later rebuilds do not reuse stale combat data.
            _oldInventoryChests = null;
        }


        /// <summary>
        /// Picks the first slot that is not FREE and has time left. If no slot matches, the
        /// previous value of openingPaidChestNum is kept rather than reset.
        /// </summary>
        private void InitTimerSettings()
        {
            var chestSlots = AMonoSingleton<NordeRen>.Instance.User.Inventory.ChestSlots;

            if (chestSlots != null)
            {
                for (int i = 0; i < chestSlots.Count; i++)
                {
                    if (chestSlots[i].cType != Consumables.ChestInfo.ChestType.FREE && chestSlots[i].remainedTime > 0)
                    {
                        openingPaidChestNum = i;
                        break;
                    }
                }
            }
            else
            {
                GameLogger.Log("Chests are null in User.Inventory", GameLogger.LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Both events carry a serialized ChestSlot. It replaces the inventory entry at the slot's
        /// own num, so num must be a valid index. An elapsed timer refreshes only that slot, while
        /// a started timer refreshes all of them because the opening index they share may have
        /// changed. Both cases schedule a notification from the remaining time and whether the
        /// chest is FREE.
        /// </summary>
        private void OnTimerEvent(EventCode eCode, Dictionary<byte, object> parameters)
        {
            switch (eCode)
            {
                case EventCode.ChestTimerElapsed:
                    {
                        if (parameters.ContainsKey((byte)ParameterCode.ChestSlot))
                        {
                            Consumables.ChestSlot chestSlotTemp = Utils.Serializable<Consumables.ChestSlot>.FromByteArray((byte[])parameters[(byte)ParameterCode.ChestSlot]);
                            AMonoSingleton<NordeRen>.Instance.User.Inventory.ChestSlots[chestSlotTemp.num] = chestSlotTemp;

                            //stop timer if this chest is in progress
                            StopTimer(chestSlotTemp.num);

                            UpdateChestTimer(chestSlotTemp);

                            //add notification
                            AMonoSingleton<NordeRen>.Instance.Notifications.AddChestNotification(chestSlotTemp.remainedTime, chestSlotTemp.cType == Consumables.ChestInfo.ChestType.FREE);
                        }
                    }
                    break;

                //an user is opening a new chest, should restart a timer
                case EventCode.ChestTimerStart:
                    {
                        if (parameters.ContainsKey((byte)ParameterCode.ChestSlot))
                        {
                            Consumables.ChestSlot chestSlotTemp = Utils.Serializable<Consumables.ChestSlot>.FromByteArray((byte[])parameters[(byte)ParameterCode.ChestSlot]);
                            AMonoSingleton<NordeRen>.Instance.User.Inventory.ChestSlots[chestSlotTemp.num] = chestSlotTemp;

                            if (chestSlotTemp.cType != Consumables.ChestInfo.ChestType.FREE)
                            {
                                openingPaidChestNum = chestSlotTemp.num;
                            }

                            List<Consumables.ChestSlot> chestSlots = AMonoSingleton<NordeRen>.Instance.User.Inventory.ChestSlots;

                            for (int i = 0; i < chestSlots.Count; i++)
                            {
                                UpdateChestTimer(chestSlots[i]);
                            }

                            //add notification
                            AMonoSingleton<NordeRen>.Instance.Notifications.AddChestNotification(chestSlotTemp.remainedTime, chestSlotTemp.cType == Consumables.ChestInfo.ChestType.FREE);
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// Does nothing before the elements exist or when the slot number is beyond the element
        /// list.
        /// </summary>
        private void UpdateChestTimer(Consumables.ChestSlot chestSlot)
        {
            if (_chestSlotElementsList != null && _chestSlotElementsList.Count > chestSlot.num)
            {
                _chestSlotElementsList[chestSlot.num].UpdateChestSlot(chestSlot, openingPaidChestNum);
            }
        }


        /// <summary>
        /// Recomputes the opening slot, redraws every slot, and refreshes the speed-up-all button,
        /// which can depend on the same chest state.
        /// </summary>
        private void OnInventoryChanged(bool instantChange = true)
        {
            var chestSlots = AMonoSingleton<NordeRen>.Instance.User.Inventory.ChestSlots;

            if (chestSlots != null)
            {
                InitTimerSettings();

                for (int i = 0; i < chestSlots.Count; i++)
                {
                    UpdateChestTimer(chestSlots[i]);
                }
            }

            if (speedChestBTN != null)
            {
                speedChestBTN.Refresh();
            }
        }

        /// <summary>
        /// Only clears the opening index when the given slot is the one currently opening.
        /// </summary>
        public void StopTimer(int chestSlotNum)
        {
            if (chestSlotNum == openingPaidChestNum)
            {
                openingPaidChestNum = -1;
            }
        }


        /// <summary>
        /// Schedules a notification for the slot's new remaining time. When hasNewChest is true, it
        /// also reports the speed-up to analytics with -1 as the second argument.
        /// </summary>
        public void UpdateAfterAdWatched(int slotNum, bool hasNewChest)
        {
            Consumables.ChestSlot chestSlot = AMonoSingleton<NordeRen>.Instance.User.Inventory.ChestSlots[slotNum];
            AMonoSingleton<NordeRen>.Instance.Notifications.AddChestNotification(chestSlot.remainedTime, chestSlot.cType == Consumables.ChestInfo.ChestType.FREE);

            if (hasNewChest)
            {
                AMonoSingleton<VAnalytics>.Instance.OpenChestSpeedUp(chestSlot.cType.ToString(), -1);
            }
        }

    }
}
