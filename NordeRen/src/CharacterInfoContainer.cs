/*
 * Fills a character summary panel from a character UID: name and level labels, an experience bar,
 * a row of card-type icons and a badge counting upgradable SMs. InitCharInfo is the entry point;
 * it reads the player's character from NordeRen.Instance.User and the level cap from VConfigs. It
 * then calls EnableCharInfoContainer, which clears cardContainer and rebuilds one icon per SM type
 * through SetupCardIcons and InstanstiateCardTypeSprite. Last it calls EnableNotification, which
 * updates the badge. The panel's button opens the profile of the user's active character, which
 * need not be the UID last shown.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

using TypeDefs;

using System.Collections.Generic;
using TypeDefs.Character;

namespace NordeRen
{
	public class CharacterInfoContainer : MonoBehaviour
	{
		public Text charNameLabel;
		public Text levelLabel;
		public Text smToUpgradeLabel;
		public Transform cardContainer;
		public GameObject characterTypeCard;
		public Button button;
		public Slider experienceSlider;
		public Text experienceLabel;

		void Start()
		{
			// The button is optional. Its listener is added once here, not in InitCharInfo, so
			// repeated InitCharInfo calls do not stack listeners.
			if (button != null)
                button.onClick.AddListener(() => OnButtonClick());
		}

		public void InitCharInfo(string characterUID)
		{
			if (string.IsNullOrEmpty(characterUID))
			{
				// With no UID no label is touched; the container is only activated and its icons
				// rebuilt for the fixed "GUARD" UID.
				EnableCharInfoContainer("GUARD");
			}
            else
			{
				Character character = NordeRen.Instance.User.GetMyCharacter(characterUID);

				if (character == null || string.IsNullOrEmpty(character.Name))
				{
					GameLogger.Log("Player dont have character with UID = " + characterUID, GameLogger.LogLevel.ERROR);

					// A missing character, or one with an empty name, still gets a name from the
					// localized SID_CHAR_<uid>_NAME string, and the level and experience views are
					// hidden. The EnableNotification call below then returns at once because
					// character is null.
					charNameLabel.text = VLocale.Instance.Text("SID_CHAR_" + characterUID + "_NAME");
					levelLabel.enabled = false;
					if (experienceSlider != null)
						experienceSlider.gameObject.SetActive(false);
				}
				else
                {
					// This fallback applies when the config has no entry, so any realistic level
					// counts as below the cap. Example: a config with 10 levels shows experience
					// at Level 9 but the max-level text at Level 10.
					var maxLevels = 999;
					var charInfo = VConfigs.Instance.GetCharInfoByUID(characterUID);
					if (charInfo != null)
					{
						maxLevels = charInfo.levels.Count;
					}
					else
                    {
						GameLogger.Log("VConfigs dont have CharInfo for character with UID = " + characterUID, GameLogger.LogLevel.ERROR);
					}

					if (character.Level < maxLevels)
					{
						levelLabel.text = VLocale.Instance.Text("SID_LEVEL") + " " + character.Level;
						if (experienceSlider != null)
						{
							experienceSlider.gameObject.SetActive(true);
							experienceLabel.gameObject.SetActive(true);
							experienceLabel.text = character.EXP.count + "/" + character.EXP.maxCount;
							// The float casts give a fractional ratio; for example 30/120 gives
							// 0.25. Integer division would truncate it to 0.
							experienceSlider.value =(float)character.EXP.count / (float)character.EXP.maxCount;
						}
					}
					else
					{
						levelLabel.text = VLocale.Instance.Text("SID_MAXLEVEL") + " " + character.Level;
						if (experienceSlider != null)
						{
							experienceSlider.gameObject.SetActive(true);
							experienceLabel.gameObject.SetActive(false);
							// At max level the bar is shown full and the count label is hidden.
							experienceSlider.value = 1;
						}
					}
					levelLabel.enabled = true;
					charNameLabel.text = character.Name;
				}
				EnableCharInfoContainer(characterUID);
				EnableNotification(character);
			}
		}

		/// <summary>
		/// Enable container
		/// </summary>
		/// <param name="uid"></param>
		private void EnableCharInfoContainer(string uid)
		{
			if (this.gameObject == null || cardContainer == null)
			{
				GameLogger.Log("ENABLE CHAR INFO CONTAINER ERROR!", GameLogger.LogLevel.ERROR);
				return;
			}

			gameObject.SetActive(true);

			foreach (Transform child in cardContainer)
			{
				// Old icons are removed before new ones are added. Unity's Destroy takes effect at
				// the end of the frame, so these children still exist until then.
				Destroy(child.gameObject);
			}
           
			if (string.IsNullOrEmpty(uid))
			{
				GameLogger.Log("UID is empty!!", GameLogger.LogLevel.VERBOSE);
				return;
			}

			if (VConfigs.Exist)
			{
				CharactersInfo AllCharactersInfo = VConfigs.Instance.AllCharactersInfo;

				if (AllCharactersInfo != null)
				{
					CharInfo charInfo = AllCharactersInfo.GetCharInfoByUID(uid);

					if (charInfo != null)
					{
						SetupCardIcons(charInfo);
					}
					else
					{
						GameLogger.Log("CharInfo is null for " + uid, GameLogger.LogLevel.ERROR);
					}
				}
			}
		}

		/// <summary>
		/// Setup icons for Sm top panel
		/// </summary>
		/// <param name="charInfo"></param>
		private void SetupCardIcons(TypeDefs.Character.CharInfo charInfo)
		{
			List<SMInfo.SMType> listTypes = charInfo.sms;

			if (listTypes != null)
			{
				for (int i = 0; i < listTypes.Count; i++)
				{
					SMInfo.SMType type = listTypes[i];
					// Each entry in charInfo.sms gets its own icon, so duplicate types give
					// duplicate icons. Types with no sprite are skipped in
					// InstanstiateCardTypeSprite.
					InstanstiateCardTypeSprite(type, cardContainer);
				}
			}
		}

		/// <summary>
		/// Instanstiate Card sprite
		/// </summary>
		/// <param name="type"></param>
		/// <param name="parentTransform"></param>
		private void InstanstiateCardTypeSprite(SMInfo.SMType type, Transform parentTransform)
		{
			var cardSprite = VAssets.Instance.GetCardIconForSMType(type);
			if (cardSprite == null)
				return;
            else
            {
				var image = Instantiate(characterTypeCard, parentTransform, false).GetComponent<Image>();
				image.sprite = cardSprite;
			}
		}

		/// <summary>
		/// Enable notification if we can upgrade SM_CARD
		/// !!OLD FUNCTION!!
		/// </summary>
		/// <param name="character"></param>
		public void EnableNotification(Character character)
		{
			if (smToUpgradeLabel == null || character == null) return;

			//подсчитываем количество SM которые можно улучшить
			var smToUpdateCounter = 0;
			var sms = VConfigs.Instance.GetMovesForCharacter(character);
			for (var i = 0; i < sms.Count; i++)
			{
				var cardsСount = NordeRen.Instance.User.GetSMCurrentCardsCount(sms[i].uid);
				var nextLevel = sms[i].lvl.nextLevel;
				// An SM counts as upgradable once the owned card count reaches the next level's
				// requirement. For example, 12 cards against nextLevel 10 counts, but 9 does not.
				if (cardsСount >= nextLevel)
				{
					smToUpdateCounter++;
				}
			}

			//делаем активным соответствующую панель
			if (smToUpdateCounter > 0)
			{
				// The label's parent panel is what shows or hides the badge, not the label itself.
				smToUpgradeLabel.transform.parent.gameObject.SetActive(true);
				smToUpgradeLabel.text = smToUpdateCounter.ToString();
			}
			else
			{
				smToUpgradeLabel.transform.parent.gameObject.SetActive(false);
			}
		}

		private void OnButtonClick()
		{
			if (NordeRen.Instance.User.ActiveCharacter != null)
			{
				string characterUID = NordeRen.Instance.User.ActiveCharacter.UID;

				VUI.Instance.ShowCharacterProfilePanel(characterUID, VAssets.Instance.GetAvatarForCharacter(characterUID));
			}
		}
	}
}
