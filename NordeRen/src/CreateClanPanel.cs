/*
 * Form for creating a clan or editing the current one. Init fills a working ClanBaseData copy:
 * edit mode copies the current clan's fields and locks the name field, and create mode sets a
 * default badge and the OPEN type. The input fields, arrow buttons and badge picker change only
 * that copy. The create button checks name and description length again before closing the panel
 * and passing the copy to CreateClan. OnEnable and OnDisable show and hide the create button with
 * the panel.
 */
using System;
using TypeDefs.Clans.ClanData;
using TypeDefs.Clans.InfoSettings;
using TypeDefs.Resources;
using TypeDefs.Utils;
using TypeDefs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NordeRen {
    public class CreateClanPanel : MonoBehaviour {
        /// <summary>
        /// Name and description limits are inclusive character counts checked by IsStringValid: a
        /// name of 3 to 32 and a description of 1 to 255.
        /// </summary>
        private const int MIN_NAME_LENGTH = 3;
        private const int MAX_NAME_LENGTH = 32;
        private const int MIN_DESC_LENGTH = 1;
        private const int MAX_DESC_LENGTH = 255;
        public InputField clanNameInputField;
        public Button badgeButton;
        public ClanIcon badgeImage;
        public InputField descriptionInputField;
        public Text typeLabel;
        public Button clanTypeLeftButton;
        public Button clanTypeRightButton;
        public Text requiredLabel;
        public Button clanReqLeftButton;
        public Button clanReqRightButton;
        public Button createClanButton;
        public Text createClanButtonLabel;
        public ResourceContainer createClanCostView;
        public Image createClanButtonBorder;
        public Color createColor;
        public Color editColor;
        
        public Color validStrColor;
        public Color notValidStrColor;
    
        /// <summary>
        /// Working copy that is sent on create. In edit mode it is a field-by-field copy, so
        /// changes are not written into the clan data held by NordeRen.Instance.Clan.
        /// </summary>
        private ClanBaseData _clanBaseData;
        
        private void OnEnable() {
            createClanButton.gameObject.SetActive(true);
        }
        
        private void OnDisable() {
            createClanButton.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Every call adds all button and input listeners again, so the panel should be initialised
        /// once per instance.
        /// </summary>
        public void Init(bool isEdit) {
            _clanBaseData = new ClanBaseData();
            if (isEdit) {
                ClanBaseData clanData = NordeRen.Instance.Clan.ClanData.baseData;
                _clanBaseData.uid = clanData.uid;
                _clanBaseData.icon = clanData.icon;
                _clanBaseData.type = clanData.type;
                _clanBaseData.name = clanData.name;
                _clanBaseData.description = clanData.description;
                _clanBaseData.reqRating = clanData.reqRating;
                
                clanNameInputField.interactable = false;
                clanNameInputField.text = _clanBaseData.name;
                descriptionInputField.text = _clanBaseData.description;
                SetReqRating(_clanBaseData.reqRating);
                createClanButtonBorder.color = editColor;
                createClanButtonLabel.text = VLocale.Instance.Text("SID_CLANINFOP_EDIT");
                // The edit cost display reuses the charNameChangeCost setting.
                createClanCostView.Init(VConfigs.Instance.GetSettings().charNameChangeCost, false, true);
            } else {
                _clanBaseData.icon = new StringPair("black", "axe");
                _clanBaseData.type = ClansGeneralInfo.ClanType.OPEN;
                createClanButtonBorder.color = createColor;
                createClanButtonLabel.text = VLocale.Instance.Text("SID_CLANP_CREATEB");
                createClanCostView.Init(VConfigs.Instance.GetClansGeneralInfo().createRequirements.cost, false, true);
            }
            
            createClanButton.onClick.AddListener(OnCreateClanButtonClick);
            
            badgeImage.SetBack(VAssets.Instance.GetClanBadgeIcon(_clanBaseData.icon.first, true));
            badgeImage.SetFront(VAssets.Instance.GetClanBadgeIcon(_clanBaseData.icon.second, false));
            clanNameInputField.onEndEdit.AddListener(OnClanNameEndEdit);
            badgeButton.onClick.AddListener(OnBadgeButtonClick);
            descriptionInputField.onEndEdit.AddListener(OnDescriptionEndEdit);
            
            typeLabel.text = VLocale.Instance.Text("SID_CLANTYPE_" + _clanBaseData.type);
            // The arrows hide at the ends of the enum, which keeps the type in range when arrows
            // are clicked. This assumes ClanType values run from 0 to count-1: with three values,
            // type 0 hides the left arrow and type 2 hides the right.
            clanTypeLeftButton.gameObject.SetActive((int)_clanBaseData.type > 0);
            clanTypeRightButton.gameObject.SetActive((int)_clanBaseData.type < Enum.GetNames(typeof(ClansGeneralInfo.ClanType)).Length - 1);
            
            clanTypeLeftButton.onClick.AddListener(()=>OnСlanTypeArrowClick(true));
            clanTypeRightButton.onClick.AddListener(()=>OnСlanTypeArrowClick(false));
            
            clanReqLeftButton.onClick.AddListener(()=>OnReqArrowClick(true));
            clanReqRightButton.onClick.AddListener(()=>OnReqArrowClick(false));
            createClanButton.gameObject.SetActive(true);
        }
        
        private void OnClanBadgeChoosed(StringPair icon) {
            // A pick with both parts null, or one matching the current badge by ordinal
            // comparison, changes nothing. Otherwise each non-null part replaces only its own
            // layer.
            if ((icon.first == null && icon.second == null) || (_clanBaseData.icon.first.Equals(icon.first, StringComparison.Ordinal)
                                                               && _clanBaseData.icon.second.Equals(icon.second, StringComparison.Ordinal))) {
                return;
            }
            
            if (icon.first != null) {
                _clanBaseData.icon.first = icon.first;
                badgeImage.SetBack(VAssets.Instance.GetClanBadgeIcon(_clanBaseData.icon.first, true));
            }
            
            if (icon.second != null) {
                _clanBaseData.icon.second = icon.second;
                badgeImage.SetFront(VAssets.Instance.GetClanBadgeIcon(_clanBaseData.icon.second, false));
            }
        }
        
        /// <summary>
        /// An invalid name clears the field and stores null, so the empty field shows its
        /// placeholder in the invalid color. For example "Ax" fails the 3-character minimum and
        /// "Axe" passes.
        /// </summary>
        private void OnClanNameEndEdit(string finalText) {
            string outString = finalText;
            if(!IsStringValid(outString, MIN_NAME_LENGTH, MAX_NAME_LENGTH)) {
                outString = null;
                clanNameInputField.placeholder.GetComponent<Text>().color = notValidStrColor;
                GameLogger.Log("Not valid clan name", GameLogger.LogLevel.VERBOSE);
            } else {
                clanNameInputField.placeholder.GetComponent<Text>().color = validStrColor;
            }
            clanNameInputField.text = outString;
            _clanBaseData.name = outString;
        }
        
        private void OnBadgeButtonClick() {
            VUI.Instance.ShowChooseClanBadgePanel(_clanBaseData.icon, OnClanBadgeChoosed);
        }

        /// <summary>
        /// The placeholder color marks whether the description is valid; the create click checks it
        /// again.
        /// </summary>
        private void OnDescriptionEndEdit(string finalText) {
            string outString = finalText;
            if (!IsStringValid(outString, MIN_DESC_LENGTH, MAX_DESC_LENGTH)) {
                outString = null;
                descriptionInputField.placeholder.GetComponent<Text>().color = notValidStrColor;
                GameLogger.Log("Not valid clan description", GameLogger.LogLevel.VERBOSE);
            } else {
                descriptionInputField.placeholder.GetComponent<Text>().color = validStrColor;
            }
            descriptionInputField.text = finalText;
            _clanBaseData.description = finalText;
        }
        
        /// <summary>
        /// Moves the type one enum step; the label's localisation key is built from the enum name.
        /// Arrow visibility is then recomputed with the same bounds as in Init.
        /// </summary>
        private void OnСlanTypeArrowClick(bool isLeft) {
            string[] enumNames = Enum.GetNames(typeof(ClansGeneralInfo.ClanType));
            _clanBaseData.type = isLeft ? _clanBaseData.type - 1 : _clanBaseData.type + 1;
            
            typeLabel.text = VLocale.Instance.Text("SID_CLANTYPE_" + _clanBaseData.type);
            clanTypeLeftButton.gameObject.SetActive((int)_clanBaseData.type > 0);
            clanTypeRightButton.gameObject.SetActive((int)_clanBaseData.type < enumNames.Length - 1);
        }
        
        private void OnReqArrowClick(bool isLeft) {
            // Required rating moves in steps of 100.
            int newRat = isLeft ? _clanBaseData.reqRating - 100 : _clanBaseData.reqRating + 100;
            SetReqRating(newRat);
        }
        
        private void SetReqRating(int reqRating) {
            // Clamped at zero, so 50 minus a step of 100 gives 0 rather than -50. The left arrow
            // is hidden at 0.
            if (reqRating < 0) {
                reqRating = 0;
            }
            _clanBaseData.reqRating = reqRating;
            clanReqLeftButton.gameObject.SetActive(reqRating > 0);
            requiredLabel.text = reqRating.ToString();
        }

        /// <summary>
        /// Both fields are checked again here because untouched fields never raise onEndEdit, and a
        /// new clan's name and description start out null.
        /// </summary>
        private void OnCreateClanButtonClick() {
            bool isNameValid = IsStringValid(_clanBaseData.name, MIN_NAME_LENGTH, MAX_NAME_LENGTH);
            bool isDescValid = IsStringValid(_clanBaseData.description, MIN_DESC_LENGTH, MAX_DESC_LENGTH);

            if (isNameValid && isDescValid) {
                // The panel closes before the clan request is sent.
                VUI.Instance.CloseTopPanel();
                NordeRen.Instance.Clan.CreateClan(_clanBaseData);
            } else {
                if (!isNameValid) {
                    clanNameInputField.placeholder.GetComponent<Text>().color = notValidStrColor;
                    GameLogger.Log("Not valid clan name", GameLogger.LogLevel.VERBOSE);
                }
                if (!isDescValid) {
                    descriptionInputField.placeholder.GetComponent<Text>().color = notValidStrColor;
                    GameLogger.Log("Not valid clan description", GameLogger.LogLevel.VERBOSE);
                }
            }
        }

        /// <summary>
        /// Null or empty text always fails, whatever minLength is.
        /// </summary>
        private bool IsStringValid(string clanName, int minLength, int maxLength) {
            return !string.IsNullOrEmpty(clanName) && clanName.Length >= minLength && clanName.Length <= maxLength;
        }
        
        public static GameObject GetPrefab() {
            return VAssets.Instance.GetMainScenePrefab("CreateClanPanel");
        }
    }
}
