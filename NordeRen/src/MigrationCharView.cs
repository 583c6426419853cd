/*
 * Character tile for the migration screens with three Init forms: a numeric level with an optional
 * name, a skin with a preformatted level string, or a skin shown as new with the level hidden and
 * the new mark shown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class MigrationCharView : MonoBehaviour
    {
        public Image charImage;
        public Text levelLabel;
        public Text nameLabel;
        public GameObject levelContainer;
        public GameObject newMark;

        /// <summary>
        /// Passes a null skin for the icon; the name label is written only when a name is given and
        /// the label is assigned, so tiles without a name label work.
        /// </summary>
        public void Init(string uid, int level, string name)
        {
            charImage.sprite = VAssets.Instance.GetIconForCharacter(uid, null);
            levelLabel.text = level.ToString();
            if (!string.IsNullOrEmpty(name) && nameLabel != null)
            {
                nameLabel.text = name;
            }
        }

        public void Init(string uid, string skin, string levelStr)
        {
            charImage.sprite = VAssets.Instance.GetIconForCharacter(uid, skin);
            levelLabel.text = levelStr;
        }

        /// <summary>
        /// Leaves the level label untouched because its container is hidden.
        /// </summary>
        public void Init(string uid, string skin)
        {
            charImage.sprite = VAssets.Instance.GetIconForCharacter(uid, skin);
            levelContainer.SetActive(false);
            newMark.SetActive(true);
        }
    }
}
