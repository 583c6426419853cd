/*
 * Fills a tower roster card with a character's name, level, avatar, modifiers and gear icons, and
 * wires its buttons. A card is filled either directly through Init, or through InitForShortData,
 * which shows the loader and reaches Init through OnGetCharacterInfoEvent. That path takes a
 * level-based character when ownerID is -1, and otherwise subscribes to the clan's
 * onGetCharacterEvent and requests the character. The handler unsubscribes itself once it has run,
 * and OnDisable also unsubscribes, so a disabled card stops reacting to later clan responses.
 * InitForInvisibleChar blanks the card for a hidden character instead.
 */
using UnityEngine;
using UnityEngine.UI;
using TypeDefs.Character;
using System.Collections.Generic;

namespace NordeRen
{
	public class TowerCharacterInfo : MonoBehaviour
	{
		public Text nameLabel;
		public Text nameLvlLabel;
		public Image avatarImage;
		public Button characterInfoButton;
		public Button getBackButton;
		public ModifiersContainer modifiersContainer;
		public Transform gearsParent;
		public GameObject gearsPrefab;
		public GameObject loaderPart;
		public Loader loader;
		public GameObject innerContainer;
		public GameObject charAlreadyFoughtGO;
		public Material greyScaleMaterial;

		/// <summary>
		/// Init assigns this before its null check, so WarCharacter returns null after Init was
		/// given null.
		/// </summary>
		TypeDefs.Character.Character _character;

		public TypeDefs.Character.Character WarCharacter {
			get {
				return _character;
			}
		}

		void OnDisable()
		{
			if (AMonoSingleton<NordeRen>.Exist) {
				if (AMonoSingleton<NordeRen>.Instance.Clan!=null)
  					AMonoSingleton<NordeRen>.Instance.Clan.onGetCharacterEvent -= OnGetCharacterInfoEvent;
			}
		}

		/// <summary>
		/// Listeners are only ever added here, never removed, so calling Init twice on one card
		/// registers each callback twice. The fought check comes before the in-tower check, so a
		/// character with fights is greyed out and never gets listeners, whatever
		/// showDonatedAndWasted says.
		/// </summary>
		public void Init (TypeDefs.Character.Character character, string playerName, UnityEngine.Events.UnityAction onClickCallback = null, UnityEngine.Events.UnityAction onGetBackCallback = null, bool selectable = true, bool showDonatedAndWasted = false)
		{
			_character = character;
			if (character == null) {
				GameLogger.Log ("Character is null", GameLogger.LogLevel.ERROR);
				return;
			}

			nameLabel.text = character.Name;
			nameLvlLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_LEVEL") + " " + character.Level;

			InitStats ();
			// Shows at least three gear slots, and the first three count as available.
			InitGears (3, 3);

			if (character.TowerSpecific.fightsCount > 0) {
				charAlreadyFoughtGO.SetActive (true);
				avatarImage.material = greyScaleMaterial;
				return;
			}

			// Reuses the fought overlay with different text and leaves the avatar in colour; like
			// the fought case, it returns before any button is wired.
			if (character.TowerSpecific.inTower && showDonatedAndWasted) {
				charAlreadyFoughtGO.SetActive (true);
				Text overlayText = charAlreadyFoughtGO.GetComponentInChildren<Text> ();
				overlayText.text = AMonoSingleton<VLocale>.Instance.Text ("SID_CHAR_IN_TOWER");
				return;
			}

			// OnGetCharacterInfoEvent passes false, so cards filled from short data never show the
			// selection highlight.
			if (selectable) {
				characterInfoButton.onClick.AddListener (SelectThisCharacter);
			}

			if (onClickCallback != null) {
				characterInfoButton.gameObject.AddComponent<ButtonAnimation> ();
				characterInfoButton.onClick.AddListener (onClickCallback);
			}

			if (onGetBackCallback != null) {
				getBackButton.transform.parent.gameObject.SetActive (true);
				getBackButton.onClick.AddListener (onGetBackCallback);
			}
		}

		public void InitForShortData(TypeDefs.Clans.CharacterShortData characterShort)
		{
			SetLoading(true);
			if (characterShort.ownerID == -1)
			{
				// This path calls the handler synchronously without subscribing, and it reads Clan
				// without the Exist check used below.
				OnGetCharacterInfoEvent(AMonoSingleton<NordeRen>.Instance.Clan.GetDronCharacterByLevel(characterShort.level));
			}
			else
			{
				if (AMonoSingleton<NordeRen>.Exist) {
					if (AMonoSingleton<NordeRen>.Instance.Clan!=null)
					{
						// Subscribing before the request means the response is caught even if it
						// is raised during GetCharacterInfo.
						AMonoSingleton<NordeRen>.Instance.Clan.onGetCharacterEvent += OnGetCharacterInfoEvent;
						AMonoSingleton<NordeRen>.Instance.Clan.GetCharacterInfo(characterShort.ownerID, characterShort.characterUID);
					}
				}
			}
		}

		public void InitForInvisibleChar()
		{
			avatarImage.sprite = AMonoSingleton<VAssets>.Instance.GetInvisibleCharIcon();
			modifiersContainer.gameObject.SetActive(false);
			nameLabel.text = string.Empty;
			nameLvlLabel.text = string.Empty;
		}

		public void SelectThisCharacter ()
		{
			characterInfoButton.GetComponent<Image> ().enabled = true;
		}

		public void DeselectThisCharacter ()
		{
			characterInfoButton.GetComponent<Image> ().enabled = false;
		}

		void InitStats ()
		{
			avatarImage.sprite = AMonoSingleton<VAssets>.Instance.GetIconForCharacter (_character.UID, _character.ActiveSkinID);

			modifiersContainer.InitModifiers(AMonoSingleton<VConfigs>.Instance.GetCharInfoByUID(_character.UID), _character);
		}

		/// <summary>
		/// Example: two gears with minNumSlots 3 give gear icons at indices 0 and 1 and one empty,
		/// unavailable slot at index 2. Five gears with numAvailableSlots 3 give indices 3 and 4
		/// the value false for availability.
		/// </summary>
		void InitGears (int minNumSlots, int numAvailableSlots)
		{
			int itemIndex = 0;
			List<TypeDefs.Craft.Gear> gears = _character.Gears;

			if (gears != null && gears.Count > 0) {
				foreach (var gear in gears) {
					GameObject itemIcon = Instantiate (gearsPrefab, gearsParent, false);
					if (itemIcon != null) {
						CharItemsIcon charItemIcon = itemIcon.GetComponent<CharItemsIcon> ();
						charItemIcon.GetComponent<AspectRatioFitter> ().enabled = true;
						if (charItemIcon != null) {
							charItemIcon.InitGear (gear, () => OnGearClick (gear), itemIndex < numAvailableSlots, itemIndex);
							itemIndex++;
						}
					}
				}
			} else {
				// The empty slots below are still created under this parent even though it is now
				// hidden.
				gearsParent.gameObject.SetActive (false);
			}

			// A negative result, meaning more gears than minNumSlots, skips the loop.
			int numEmptyItems = minNumSlots - (gears != null ? gears.Count : 0);
			if (numEmptyItems > 0) {
				for (int i = 0; i < numEmptyItems; i++) {
					GameObject itemIcon = Instantiate (gearsPrefab, gearsParent, false);
					if (itemIcon != null) {
						CharItemsIcon charItemIcon = itemIcon.GetComponent<CharItemsIcon> ();
						charItemIcon.GetComponent<AspectRatioFitter> ().enabled = true;
						if (charItemIcon != null) {
							charItemIcon.InitGear (null, null, itemIndex < numAvailableSlots, itemIndex);
							charItemIcon.MakeUnavailable ();
						}
						charItemIcon.GetComponent<CanvasGroup> ().blocksRaycasts = false;
					}
					itemIndex++;
				}
			}
		}

		/// <summary>
		/// The loader is only enabled here, never disabled; hiding loaderPart is what removes it.
		/// </summary>
		void SetLoading (bool isLoading)
		{
			innerContainer.SetActive (!isLoading);

			if (isLoading)
				loader.EnableLoader ();

			loaderPart.SetActive (isLoading);
		}

		void OnGearClick (TypeDefs.Craft.Gear gear)
		{
			AMonoSingleton<VUI>.Instance.ShowGearInfoPanel (gear, false);
		}	

		/// <summary>
		/// Fetched cards are display-only, because they get no callbacks and are not selectable.
		/// SetLoading(false) runs after Init, so the content appears only once it is filled.
		/// </summary>
		void OnGetCharacterInfoEvent(TypeDefs.Character.Character opponentCharacter)
		{
			Init(opponentCharacter, null, null, null, false);
			if (AMonoSingleton<NordeRen>.Exist) {
				if (AMonoSingleton<NordeRen>.Instance.Clan!=null)
  					AMonoSingleton<NordeRen>.Instance.Clan.onGetCharacterEvent -= OnGetCharacterInfoEvent;
			}
			SetLoading(false);
		}

		public static GameObject GetPrefab()
		{
			return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("TowerCharacterInfo");
		}
	}
}
