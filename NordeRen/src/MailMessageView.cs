/*
 * Shows one personal mail message as a collapsible entry labelled with the sender's name and ID.
 * Tapping the collapsed entry opens its reply area and hands the view to the owner's callback,
 * which can close another open entry through Close. A reply of 1 to 255 characters is sent to the
 * sender and the message is then deleted; the delete button deletes it without replying. Either
 * way Remove asks the social manager to delete the message, destroys this object and then calls
 * the removed callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TypeDefs.Utils;
using UnityEngine.Events;
using TypeDefs.Social;

namespace NordeRen
{
    public class MailMessageView : MonoBehaviour
    {
        #region Public fields
        [Header("Components")]
        public Text playerLabel;
        public Text messageLabel;
        public Button deleteButton;
        public Button replyButton;
        public InputField replyInputField;
        public Text replyPlaceholderLabel;

        public GameObject mainPart;
        public GameObject part2;
        public Button mainButton;
        public GameObject tapToOpenLabel;
        public Image bcgrImage;

        [Header("Params")]
        public Color validStrColor;
        public Color notValidStrColor;
        #endregion

        #region Constants
        /// <summary>
        /// Inclusive bounds for reply length, checked by IsStringValid.
        /// </summary>
        private const int MIN_REPLY_LENGTH = 1;
        private const int MAX_REPLY_LENGTH = 255;
        #endregion

        #region Private fiels
        private UnityAction<MailMessageView> _mainClickCallback;
        private UnityAction _messageRemovedCallback;

        private bool _isOpen;
        private PersonalMessage _personalMessage;
        #endregion

        #region Methods

        #region Public method
        public void Init(PersonalMessage personalMessage, UnityAction<MailMessageView> mainClickCallback, UnityAction messageRemovedCallback)
        {
            _mainClickCallback = mainClickCallback;
            _messageRemovedCallback = messageRemovedCallback;

            _personalMessage = personalMessage;

            mainButton.onClick.AddListener(OnMainButtonClick);
            deleteButton.onClick.AddListener(OnDeleteButtonClick);
            replyButton.onClick.AddListener(OnReplyButtonClick);
            replyInputField.onEndEdit.AddListener(OnReplyEndEdit);

            // Builds text like "<from text>: name #id" from the sender fields.
            playerLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_FROM") + ": " + personalMessage.senderName + " #" + personalMessage.senderID;
            messageLabel.text = personalMessage.text;
        }

        public void Close()
        {
            SetOpen(false);
        }
        #endregion

        #region Private methods
        private void SetOpen(bool isOpen)
        {
            _isOpen = isOpen;
            part2.SetActive(isOpen);
            tapToOpenLabel.SetActive(!isOpen);
            // The background stops catching raycasts while the entry is open and catches them
            // again once it is closed.
            bcgrImage.raycastTarget = !isOpen;
        }

        #region Check Reply methods
        private bool IsStringValid(string clanName, int minLength, int maxLength)
        {
            // False for null or empty text or a length outside the bounds, e.g. 256 characters
            // with a maximum of 255; with a minimum of 1 the empty check already covers the lower
            // bound.
            return !(string.IsNullOrEmpty(clanName) || clanName.Length < minLength || clanName.Length > maxLength);
        }

        private void OnReplyEndEdit(string finalText)
        {
            if (!IsStringValid(finalText, MIN_REPLY_LENGTH, MAX_REPLY_LENGTH))
            {
                // Invalid text is cleared so the placeholder shows, tinted with the invalid color;
                // valid text is written back unchanged.
                finalText = null;
                replyPlaceholderLabel.color = notValidStrColor;
                GameLogger.Log("Not valid clan name", GameLogger.LogLevel.VERBOSE);
            }
            else
            {
                replyPlaceholderLabel.color = validStrColor;
            }

            replyInputField.text = finalText;
        }
        #endregion

        private void Remove()
        {
            AMonoSingleton<SocialManager>.Instance.DeletePersonalMessage(_personalMessage.ID);
            // Destroy is deferred to the end of the frame, so the object is still in its parent
            // when the callback below runs.
            Destroy(gameObject);

            if (_messageRemovedCallback != null)
            {
                _messageRemovedCallback();
            }
        }
        #endregion

        #region CallBacks
        private void OnMainButtonClick()
        {
            // Taps on an already open entry are ignored, so the owner is notified only on opening.
            if (_isOpen)
            {
                return;
            }
            SetOpen(true);
            if (_mainClickCallback != null)
            {
                _mainClickCallback(this);
            }
        }

        private void OnDeleteButtonClick()
        {
            Remove();
        }

        private void OnReplyButtonClick()
        {
            if (IsStringValid(replyInputField.text, MIN_REPLY_LENGTH, MAX_REPLY_LENGTH))
            {
                // A valid reply goes to the original sender, and the answered message is then
                // deleted.
                AMonoSingleton<SocialManager>.Instance.SendPersonalMessage(_personalMessage.senderID, replyInputField.text);
                Remove();
            }
            else
            {
                replyPlaceholderLabel.color = notValidStrColor;
                replyInputField.text = null;
            }
        }
        #endregion
        #endregion
    }
}
