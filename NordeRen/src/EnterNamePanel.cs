/*
 * Collects a new name for the user or for one character, shows the change price when it applies,
 * sends the rename request and closes the panel once the server reports success. One of
 * InitForUserName or InitForCharName must run first: it stores the panel ID, hooks the button,
 * sets the localized texts and places the cost view. OnButtonClick subscribes to the matching
 * response event and fires the request. The response handler re-enables the button and, on
 * success, unsubscribes and closes the panel by the stored ID.
 */
using DG.Tweening;
using TypeDefs.General;
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class EnterNamePanel : MonoBehaviour
    {
        public InputField inputField;
        public Button button;
        public Text warningText;
        public Text placeholderLabel;
        public Transform resContainer;
        public ResourceContainer resPrefab;
        
        /// <summary>
        /// Holds the last submitted text, which is read from the input field only after the empty
        /// check passes.
        /// </summary>
        private string _name;
        private bool _isFree;
        /// <summary>
        /// Decides which request and which response event OnButtonClick uses; it is set by the
        /// public init methods after Init runs.
        /// </summary>
        private bool _isForUserName;
        private string _charID;
        private int _panelID;

        /// <summary>
        /// Drops both response handlers so a disabled panel reacts to no late reply; the removal is
        /// skipped when NordeRen.Exist is false.
        /// </summary>
        private void OnDisable()
        {
            if (NordeRen.Exist)
            {
                NordeRen.Instance.User.onChangeUserNameEvent -= OnChangeUserNameResponse;
                NordeRen.Instance.User.onChangeCharacterNameEvent -= OnChangeCharacterNameResponse;
            }
        }

        /// <summary>
        /// With isShowPrice false no cost view is created and InitCost returns true, so no error is
        /// logged.
        /// </summary>
        public void InitForUserName(bool isShowPrice, int panelID)
        {
            Init(panelID);
            _isForUserName = true;

            warningText.text = VLocale.Instance.Text("SID_ENTER_VALID_NAME");
            placeholderLabel.text = VLocale.Instance.Text("SID_ENTER_VALID_NAME");

            if (!InitCost(isShowPrice, _isForUserName))
            {
                GameLogger.Log("userNameChangeCost in GeneralSettingsInfo is null", GameLogger.LogLevel.ERROR);
            }
        }
        
        /// <summary>
        /// The price is always shown for character renames because true is passed to InitCost.
        /// </summary>
        public void InitForCharName(string charID, int panelID)
        {
            Init(panelID);
            _charID = charID;
            _isForUserName = false;
            
            warningText.text = VLocale.Instance.Text("SID_ENTER_VALID_CHAR_NAME");
            placeholderLabel.text = VLocale.Instance.Text("SID_ENTER_VALID_CHAR_NAME");

            if (!InitCost(true, _isForUserName))
            {
                GameLogger.Log("charNameChangeCost in GeneralSettingsInfo is null", GameLogger.LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Each call adds OnButtonClick to the button's listeners; while a tutorial runs, the
        /// panel's raycast settings are changed through TutorialManager.
        /// </summary>
        private void Init(int panelID)
        {
            _panelID = panelID;
            
            button.onClick.AddListener(OnButtonClick);

            if (TutorialManager.Exist && TutorialManager.Instance.TutorialIsInProgress)
            {
                TutorialManager.Instance.ChangeRaycast(transform, false, true, false, false, false);
            }
        }

        /// <summary>
        /// Returns false only when a price should be shown but the settings hold no cost for that
        /// kind of rename; otherwise returns true, even when no view was created. Example:
        /// isShowPrice true, isForPlayerName false and charNameChangeCost null give false, and
        /// InitForCharName logs an error.
        /// </summary>
        private bool InitCost(bool isShowPrice, bool isForPlayerName)
        {
            if (isShowPrice)
            {
                Resource cost = isForPlayerName ? VConfigs.Instance.GetSettings().userNameChangeCost : VConfigs.Instance.GetSettings().charNameChangeCost;
                if (cost != null)
                {
                    ResourceContainer resContainerGo = Instantiate(resPrefab, resContainer, false);
                    resContainerGo.Init(cost, false, true, false);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Empty text only shows the warning and leaves the button usable; otherwise the button
        /// stays disabled until a response handler runs.
        /// </summary>
        public void OnButtonClick()
        {
            if (string.IsNullOrEmpty(inputField.text))
            {
                warningText.gameObject.SetActive(true);
                return;
            }

            _name = inputField.text;
            button.interactable = false;
            
            if (_isForUserName)
            {
                // Any earlier subscription is removed first, so after a failure and a retry the
                // handler is attached only once.
                NordeRen.Instance.User.onChangeUserNameEvent -= OnChangeUserNameResponse;
                NordeRen.Instance.User.onChangeUserNameEvent += OnChangeUserNameResponse;
                NordeRen.Instance.User.ChangeUserName(_name);
            }
            else
            {
                // Same remove-then-add pattern as the user-name branch, so the character handler
                // is attached once per retry.
                NordeRen.Instance.User.onChangeCharacterNameEvent -= OnChangeCharacterNameResponse;
                NordeRen.Instance.User.onChangeCharacterNameEvent += OnChangeCharacterNameResponse;
                NordeRen.Instance.User.ChangeCharacterName(_charID, _name);
            }
        }

        /// <summary>
        /// The button is re-enabled on both outcomes so a failed rename can be retried; on failure
        /// the handler stays subscribed, and on success it is removed before the panel with the ID
        /// from init is closed.
        /// </summary>
        private void OnChangeUserNameResponse(bool isSuccess)
        {
            button.interactable = true;
            
            if (!isSuccess)
            {
                return;
            }
            
            NordeRen.Instance.User.onChangeUserNameEvent -= OnChangeUserNameResponse;
            VUI.Instance.ClosePanel(_panelID);
        }
        
        /// <summary>
        /// Mirrors the user-name handler for character renames; the character ID used in the
        /// request came from InitForCharName.
        /// </summary>
        private void OnChangeCharacterNameResponse(bool isSuccess)
        {
            button.interactable = true;
            
            if (!isSuccess)
            {
                return;
            }
            
            NordeRen.Instance.User.onChangeCharacterNameEvent -= OnChangeCharacterNameResponse;
            VUI.Instance.ClosePanel(_panelID);
        }
    }
}
