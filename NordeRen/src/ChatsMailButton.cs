/*
 * Shows a blinking mail icon when personal messages exist and opens the chats and mail panel on
 * click. At start it subscribes to the social manager and requests messages. The first reply sets
 * the badge and ends the subscription, so after that only SetNotification changes it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class ChatsMailButton : MonoBehaviour
    {
        public Animator iconAnimator;
        public Image icon;
        public Button button;

        /// <summary>
        /// Tracks the last state passed to SetNotification, which the click handler reads.
        /// </summary>
        private bool _isHaveNotification;

        void Start()
        {
            button.onClick.AddListener(OnClick);
            AMonoSingleton<SocialManager>.Instance.onGetPersonalMessagesEvent += OnGetPersonalMessages;
            AMonoSingleton<SocialManager>.Instance.GetPersonalMessages();
        }

        void OnDestroy()
        {
            if (AMonoSingleton<SocialManager>.Exist)
            {
                // Removed only while the manager still exists.
                AMonoSingleton<SocialManager>.Instance.onGetPersonalMessagesEvent -= OnGetPersonalMessages;
            }
        }

        public void SetNotification(bool haveNew)
        {
            _isHaveNotification = haveNew;
            if (haveNew)
            {
                iconAnimator.enabled = true;
            }
            else
            {
                iconAnimator.enabled = false;
                // Disabling the animator leaves the icon at its last color, so the color is reset
                // to white.
                icon.color = Color.white;
            }
        }

        private void OnClick()
        {
            // Blocks repeat clicks for one second.
            button.interactable = false;
            Invoke("MakeClickable", 1);
            // Passes 1 when there are new messages, otherwise 0.
            AMonoSingleton<VUI>.Instance.ShowChatsMailPanel(_isHaveNotification ? 1 : 0);
        }

        private void MakeClickable()
        {
            button.interactable = true;
        }

        private void OnGetPersonalMessages(TypeDefs.Social.PersonalMessageCollection personalMessageCollection)
        {
            // Handles only the first reply to the startup request.
            AMonoSingleton<SocialManager>.Instance.onGetPersonalMessagesEvent -= OnGetPersonalMessages;
            // Any message counts, e.g. a count of 3 turns the badge on and 0 clears it.
            SetNotification(personalMessageCollection.collection.Count > 0);
        }
    }
}
