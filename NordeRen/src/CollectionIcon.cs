/*
 * Drives one tile in a character or skin collection: its portrait, level caption, and a border
 * color and grayscale material chosen by CollectionElementState. It also handles the selection
 * highlight, war markers and a "new" mark. Init sets the look and wires the click to the caller's
 * callback. The Make* methods switch the look later, and the CheckIfIsNew* methods add the mark
 * when the user reports the item as new.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace NordeRen
{
	public class CollectionIcon : MonoBehaviour
	{
		public CollectionElementState State { get; set; }
		public Image borderImage;
		public Image selectedImage;
		public Image iconImage;

		public Image inTowerImage;
		public Image donatedImage;

		public Button button;
		public Text lvlLabel;
		public GameObject lvlContainer;
		/// <summary>
		/// Indexed by state: 0 for CAN_CHOOSE, 1 for ACTIVE and 2 for grayed. It needs at least
		/// three entries.
		/// </summary>
		public Color[] borderColors;
		public Material grayscaleMaterial;

		private GameObject _newMark;
		
		public void Init(string uid, string lvl, CollectionElementState state, Sprite skinSprite, UnityAction<CollectionIcon> callback)
		{
            if(skinSprite == null)
            {
				// With no skin sprite, the default character icon for the UID is used.
				iconImage.sprite = VAssets.Instance.GetIconForCharacter(uid, null);
            }
            else
            {
				iconImage.sprite = skinSprite;
            }

			if (!string.IsNullOrEmpty(lvl))
			{
				lvlLabel.text = VLocale.Instance.Text("SID_LEVEL") + " " + lvl;
			}
			else
			{
				lvlContainer.SetActive(false);
			}

			State = state;
			if (State == CollectionElementState.ACTIVE)
			{
				MakeActiveColor();
			}
			else if (State == CollectionElementState.CAN_CHOOSE)
			{
				MakeInCollectionColor();
			}
			else
			{
				MakeGreyScale();
			}

			if (callback != null && button != null)
				button.onClick.AddListener(() => OnCollectionIconClick(callback));
		}

		private void OnCollectionIconClick(UnityAction<CollectionIcon> callback)
		{
			// The callback runs before this tile is highlighted, so a caller can clear other
			// tiles' highlights without losing this one.
			callback?.Invoke(this);
			MakeSelectedColor();
		}

		public void MakeSelectedColor(bool selected = true)
		{
            selectedImage.enabled = selected;
		}

		public void MakeActiveColor()
		{
			selectedImage.enabled = false;
			borderImage.color = borderColors[1];
		}

		public void MakeGreyScale()
		{
			selectedImage.enabled = false;
			borderImage.color = borderColors[2];
			iconImage.material = grayscaleMaterial;
		}
		
		public void MakeInCollectionColor()
		{
			// Among the Make* methods only this one writes State; MakeActiveColor and
			// MakeGreyScale leave it as it was.
			State = CollectionElementState.CAN_CHOOSE;
			borderImage.color = borderColors[0];
			iconImage.material = null;
		}

		public void UpdateCharIcon(int lvl)
		{
			MakeInCollectionColor();
			lvlContainer.SetActive(true);
			lvlLabel.text = VLocale.Instance.Text("SID_LEVEL") + " " + lvl;
		}

		public void CheckWarIcons(bool inTower, bool donated)
		{
			// This method only turns markers on; it never hides them.
			if (donated)
				donatedImage.enabled = true;

			if (inTower)
				inTowerImage.enabled = true;
		}

        public void RemoveNewMark()
        {
            if(_newMark != null)
            {
				Destroy(_newMark.gameObject);
				_newMark = null;
            }
        }

		public bool CheckIfIsNewCharacter(string charUID)
        {
            if (NordeRen.Instance.User.IsCharacterNew(charUID))
            {
				AddNewMark();
				return true;
            }
			return false;
        }

		public bool CheckIfIsNewSkin(string skinName)
		{
            if (NordeRen.Instance.User.IsSkinNew(skinName))
			{
				AddNewMark();
				return true;
			}
			return false;
		}

		public void AddNewMark()
        {
			// A tile holds at most one mark, and the mark is created under the button's transform.
			if (_newMark != null)
				return;

			var markPrefab = VAssets.Instance.GetMainScenePrefab("NewMark");
			if (markPrefab != null)
				_newMark = Instantiate(markPrefab, button.transform, false);
        }
	}
}
