/*
 * A drop slot in the clan tower layout that holds one war character. A leader fills it by dropping
 * a character or by tapping the plus button, which reports the slot's line and position to a
 * callback. Each slot packs its line and position into one slot index that is decoded again when a
 * drop arrives. A donated slot with index -1 is the target that removes a character from its
 * previous slot. Non-leaders get a leader-only message instead.
 */
using TypeDefs.Clans.ClanData;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class CharacterDropSlot : DropSlot
    {
        public Button    plusButton;
        public Transform childContainer;
        public Text      emptyTextLabel;
        public Text      slotLetterText;

        private int                      _towerLineNum = -1;
        private int                      _slotNum      = -1;
        
        /// <summary>
        /// Receives the line and slot number when a leader taps the plus button.
        /// </summary>
        private UnityAction<int, int>    _callback;

        private const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        
        public int TowerLineNum
        {
            get { return _towerLineNum; }
        }

        public int SlotNum
        {
            get { return _slotNum; }
        }

        public void InitCharDropSlot(int lineNum, int slotNum, UnityAction<int, int> callback)
        {
            slotLetterText.text = GetTowerPointLetter(slotNum);
            plusButton.enabled = true;
            bool isLeader = NordeRen.Instance.Clan.IsLeader(true);
            _towerLineNum = lineNum;
            _slotNum = slotNum;
            _callback = callback;
            
            if (!isLeader)
            {
                emptyTextLabel.enabled = false;
                // Non-leaders get the leader-only message from the plus button only during
                // CLAN_WAR_AVAILABLE_MATCHMAKING; at other times no listener is added here.
                if (NordeRen.Instance.Clan.ClanData.currentEvent.type == ClanEventData.EventType.CLAN_WAR_AVAILABLE_MATCHMAKING)
                {
                    plusButton.onClick.AddListener(ShowOnlyLeaderCanPanel);
                }
            }
            else
            {
                emptyTextLabel.text = VLocale.Instance.Text("SID_ADD_CHAR");
                plusButton.onClick.AddListener(OnPlusButtonClick);
            }
            Init(OnDropHappened, EditSpecConsumSubpanel.ElementType.WAR_CHARACTER, lineNum*10+slotNum, null, true, isLeader);
        }

        public void InitDonatedDropSlot()
        {
            Init(OnDropHappened, EditSpecConsumSubpanel.ElementType.WAR_CHARACTER, -1, null, false, true);
        }

        private void OnPlusButtonClick()
        {
            if (_callback != null)
            {
                _callback.Invoke(_towerLineNum, _slotNum);
            }
        }

        private void OnDropHappened(DragIcon dragIcon, bool isDropped, DropSlot dropSlot)
        {
            if (!isDropped && !NordeRen.Instance.Clan.IsLeader(true))
            {
                ShowOnlyLeaderCanPanel();
                return;
            }

            // Dropping onto the donated slot (index -1) clears the position the character was
            // dragged from by assigning -1.
            if (dropSlot.slotIndex == -1)
            {
                CharacterDropSlot dragSlot = dragIcon.GetPreviousDropSlot() as CharacterDropSlot; //unequip
                NordeRen.Instance.Clan.AssignCharacterToTower(dragSlot.TowerLineNum, dragSlot.SlotNum, -1);
                return;
            }
            if (dropSlot.dropContainer.childCount > 1)
            {
                Destroy(dropSlot.dropContainer.GetChild(0).gameObject);
            }
            dragIcon.BlockRaycast();
            WarCharacterElement warChar = dragIcon.GetComponent<WarCharacterElement>();
            int charId = warChar.GetID();
            
            int towerLineNum = dropSlot.slotIndex / 10;
            int slotNum = dropSlot.slotIndex % 10;
            
            NordeRen.Instance.Clan.AssignCharacterToTower(towerLineNum, slotNum, charId);
        }

        private string GetTowerPointLetter(int slotNum)
        {
            if (slotNum > letters.Length) { return string.Empty; }
            // Slot 0 maps to "A", slot 2 to "C".
            return letters[slotNum].ToString();
        }

        private void ShowOnlyLeaderCanPanel()
        {
            VUI.Instance.ShowInfoPanel(VLocale.Instance.Text("SID_OOPS"),
                VLocale.Instance.Text("SID_ONLY_LEADER_CAN"), -1);
        }
    }
}
