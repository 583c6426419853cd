/*
 * Composes a personal message to one user. Init labels the recipient with name and id, then hooks
 * the send button and the field's end-of-edit event. Text is checked against a 1 to 255 character
 * range both when editing ends and again on send. Valid text is sent through the social manager
 * and the panel closes; invalid text is cleared and the placeholder switches to the invalid
 * colour.
 */
using UnityEngine;
using UnityEngine.UI;
using TypeDefs.General;

namespace NordeRen
{
    public class PersonalMessagePanel : MonoBehaviour
    {
        public Text playerLabel;
        public InputField replyInputField;
        public Button replyButton;
        public Text replyPlaceholderLabel;

        public Color validStrColor;
        public Color notValidStrColor;

        private const int MIN_REPLY_LENGTH = 1;
        private const int MAX_REPLY_LENGTH = 255;

        private UserInfo _userInfo;

        private int _panelID;

        public void Init(UserInfo userInfo, int panelID)
        {
            _userInfo = userInfo;
            _panelID = panelID;

            playerLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_TO") + ": " + userInfo.Name + " #" + userInfo.UserID;

            replyButton.onClick.AddListener(OnReplyButtonClick);
            replyInputField.onEndEdit.AddListener(OnReplyEndEdit);
        }

        void OnReplyButtonClick()
        {
            //check again 
            if (IsStringValid(replyInputField.text, MIN_REPLY_LENGTH, MAX_REPLY_LENGTH))
            {
                AMonoSingleton<SocialManager>.Instance.SendPersonalMessage(_userInfo.UserID, replyInputField.text);
                AMonoSingleton<VUI>.Instance.ClosePanel(_panelID);
                return;
            }

            replyPlaceholderLabel.color = notValidStrColor;
            replyInputField.text = null;
        }

        /// <summary>
        /// Rejects null or empty text and any length outside minLength..maxLength inclusive; for
        /// example, 256 characters fails against the maximum of 255.
        /// </summary>
        bool IsStringValid(string clanName, int minLength, int maxLength)
        {
            if (string.IsNullOrEmpty(clanName))
                return false;

            if (clanName.Length < minLength)
                return false;

            if (clanName.Length > maxLength)
                return false;


            return true;
        }

        void OnReplyEndEdit(string finalText)
        {
            // Invalid input is wiped from the field so the send check finds nothing to send, while
            // valid text is written back unchanged.
            if (!IsStringValid(finalText, MIN_REPLY_LENGTH, MAX_REPLY_LENGTH))
            {
                finalText = null;
                replyPlaceholderLabel.color = notValidStrColor;
                GameLogger.Log("Not valid clan name", GameLogger.LogLevel.VERBOSE);
            }
            else
                replyPlaceholderLabel.color = validStrColor;

            replyInputField.text = finalText;
        }

        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("PersonalMessagePanel");
        }
    }
}
