/*
 * Displays one entry of a move history, either a consumable or a special move, with a border
 * colour; hidden entries show a placeholder icon. Init sets the images, remembers the id,
 * visibility and level, and wires the Button so that a click opens the matching info panel using
 * those stored values.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class HistorySMElement : MonoBehaviour
    {
        public string UID { get; set; }

        public Image borderImage;

        public Image smImage;

        public Image consumableImage;

        public Image invisibleIcon;

        public Sprite consumRoundBorder;

        private bool _isVisible;

        private int _moveLevel;

        private ModalPanel _currentPanel;

        public void Init(string moveID, bool isConsum, bool isVisible, Color borderColor, int movelevel = -1)
        {
            // Consumables hide the special-move image and use the round border; the consumable
            // image shows only when the entry is visible.
            if (isConsum)
            {
                smImage.gameObject.SetActive(false);
                consumableImage.gameObject.SetActive(isVisible);

                if (!isVisible)
                {
                    SetInvisibleIcon(VAssets.Instance.GetIconForInvisibleConsum());
                }
                else
                {
                    consumableImage.sprite = VAssets.Instance.GetIconForConsumable(moveID);
                }

                borderImage.sprite = consumRoundBorder;
            }
            else
            {
                if (!isVisible)
                {
                    SetInvisibleIcon(null);
                }
                else
                {
                    smImage.sprite = VAssets.Instance.GetIconForSpecialMove(moveID);
                }
            }

            borderImage.color = borderColor;
            UID = moveID;
            _isVisible = isVisible;
            // Hidden entries always store level -1, whatever movelevel was passed.
            _moveLevel = isVisible ? movelevel : -1;

            Button b = GetComponent<Button>();
            // Without a Button on the object the entry stays unclickable.
            if (b != null)
            {
                if (isConsum)
                {
                    b.onClick.AddListener(OnConsumClick);
                }
                else
                {
                    b.onClick.AddListener(OnSMClick);
                }
            }
        }

        /// <summary>
        /// Swaps the special-move image for the placeholder icon; a null sprite keeps the
        /// placeholder's current one.
        /// </summary>
        public void SetInvisibleIcon(Sprite sprite)
        {
            invisibleIcon.enabled = true;
            smImage.enabled = false;

            if (sprite != null)
            {
                invisibleIcon.sprite = sprite;
            }
        }

        private void OnSMClick()
        {
            VUI.Instance.ShowBattleSpecialMoveInfoPanel(VConfigs.Instance.GetSMBase(UID), _moveLevel, false, true, false, _isVisible);
        }

        private void OnConsumClick()
        {
            VUI.Instance.ShowConsumableInfoPanel(VConfigs.Instance.GetConsumableByID(UID), false, true);
        }
    }
}
