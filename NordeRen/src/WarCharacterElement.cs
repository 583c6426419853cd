/*
 * Shows one character or trap slot in war views. It can show a character's avatar, name and level,
 * a hidden placeholder, or a trap's special move icon. It also carries an integer id that is
 * returned on selection. The two Init overloads are linked: the tower-point overload decides
 * visibility and the in-battle or defeated state, and sends visible data on to the short-data
 * overload. InitDragIcon turns the element into a draggable icon at runtime.
 */
using TypeDefs.Character;
using TypeDefs.Clans;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class WarCharacterElement : MonoBehaviour
    {
        public Image avatarImage;
        public Image avatarBorder;
        public Text nameLabel;
        public Text nameLvlLabel;
        public Button button;
        public Image selectedBorder;
        public GameObject levelContainer;
        public Image defeatedImage;
        public Material grayScaleMaterial;
        public Image inBattleImage;        

        /// <summary>
        /// Set only by InitForTrap. It stays null for character elements.
        /// </summary>
        SMInfo _trapInfo;

        /// <summary>
        /// Stays -1 unless Init is given an id or InitDragIcon sets one.
        /// </summary>
        int _ID = -1;

        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("WarCharacterElement");
        }

        /// <summary>
        /// An id of -1 leaves the existing _ID in place. A missing custom name falls back to a
        /// localized name key built from the character UID.
        /// </summary>
        public void Init(CharacterShortData characterShort, int id = -1)
        {
            if (id != -1)
            {
                _ID = id;
            }
            avatarImage.sprite = VAssets.Instance.GetIconForCharacter(characterShort.characterUID, characterShort.skinID);

            if (string.IsNullOrEmpty(characterShort.charName))
            {
                nameLabel.text = VLocale.Instance.Text("SID_CHAR_" + characterShort.characterUID + "_NAME");
            }
            else
            {
                nameLabel.text = characterShort.charName;
            }
            nameLvlLabel.text = VLocale.Instance.Text("SID_LEVEL") + " " + characterShort.level.ToString();
        }

        /// <summary>
        /// A fallen point is always shown, even when it is not visible. Being in combat wins over
        /// having fallen. The method returns false only for a point that has fallen and is not in
        /// combat.
        /// </summary>
        public bool Init(TowerPointData towerData, bool isVisible = true)
        {
            if (isVisible || towerData.fall)
            {
                Init(towerData.characterShort);
            }
            else
            {
                SetInvisibleWarCharacter();
            }

            if (towerData.inCombat)
            {
                SetInBattle();
            }
            else if (towerData.fall)
            {
                SetDefeated();
                return false;
            }
            return true;
        }

        void SetInvisibleWarCharacter()
        {
            avatarImage.sprite = VAssets.Instance.GetInvisibleCharIcon();
            nameLabel.text = string.Empty;
            nameLvlLabel.text = string.Empty;
        }

        /// <summary>
        /// Hides the level area and shows the move's type background and icon instead of a
        /// character.
        /// </summary>
        public void InitForTrap(SMInfo info)
        {
            _trapInfo = info;
            levelContainer.SetActive(false);
            avatarBorder.sprite = VAssets.Instance.GetSMBcgrForSMType(info.type);
            avatarImage.sprite = VAssets.Instance.GetIconForSpecialMove(info.uid);
        }

        public int SelectThisCharacter()
        {
            selectedBorder.enabled = true;
            return _ID;
        }

        public void DeselectThisCharacter()
        {
            selectedBorder.enabled = false;
        }

        public void DisableButton()
        {
            avatarBorder.raycastTarget = false;
            button.enabled = false;
        }

        public SMInfo GetTrapInfo()
        {
            return _trapInfo;
        }

        public void SetDefeated()
        {
            defeatedImage.enabled = true;
            avatarImage.material = grayScaleMaterial;
            DisableButton();
        }

        public void SetInBattle()
        {
            inBattleImage.enabled = true;
        }

        public int GetID()
        {
            return _ID;
        }

        /// <summary>
        /// Does nothing without both a drop slot and a UID. Otherwise it assumes a ButtonAnimation
        /// component is present, turns it off, and adds a manual animation in its place for the new
        /// DragIcon.
        /// </summary>
        public void InitDragIcon(string characterUID, DropSlot dropSlot, int id)
        {
            if (dropSlot == null
                || string.IsNullOrEmpty(characterUID))
            {
                GameLogger.Log("Can't init dragIcon!", GameLogger.LogLevel.VERBOSE);
                return;
            }

            _ID = id;

            DragIcon dragIcon = gameObject.AddComponent<DragIcon>();
            dragIcon.gameObject.GetComponent<ButtonAnimation>().enabled = false;
            dragIcon.buttonAnimationManual = dragIcon.gameObject.AddComponent<ButtonAnimationManual>();
            dragIcon.InitWarTowerCharacter(characterUID, dropSlot);
        }
    }
}
