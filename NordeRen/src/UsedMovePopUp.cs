/*
 * Shows the icon of a consumable or special move by id, or a generic hidden icon when it is not
 * visible, and can destroy its own object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class UsedMovePopUp : MonoBehaviour
    {
        public Image image;

        public Sprite invisibleConsum;

        public Text titleText;

        public Text descText;

        public void Init(bool isConsum, bool isVisible, string id)
        {
            if (isConsum)
            {
                image.sprite = isVisible ? VAssets.Instance.GetIconForConsumable(id) : VAssets.Instance.GetIconForInvisibleConsum();
                // For consumables the Image on the popup's own object is also disabled.
                GetComponent<Image>().enabled = false;
            }
            else
            {
                image.sprite = isVisible ? VAssets.Instance.GetIconForSpecialMove(id) : VAssets.Instance.GetIconForInvisibleSM();
            }
        }

        public void DestroyPrefab()
		{
			Destroy(gameObject);
		}
    }
}
