/*
 * Loads the player's personal messages and lists them as MailMessageView entries. Init shows the
 * loader, subscribes to the social manager's message event and requests the messages; the handler
 * unsubscribes, builds one view per message and hides the loader. Only one entry is kept open at a
 * time, and the empty-mailbox label follows removals. When the page is destroyed, the remaining
 * entry count is passed to the chats notification.
 */
using TypeDefs.Codes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TypeDefs.Social;

namespace NordeRen
{
    public class MailPage : BasePage
    {
        #region Public fields
        public GameObject innerPart;
        public GameObject loaderPart;
        public Loader loader;

        public GameObject noMailsLabel;

        public Transform messagesContainer;

        public MailMessageView mailMessageViewPrefab;

        public Button backButton;
        #endregion

        #region private fields
        /// <summary>
        /// Entry most recently opened; it is closed when another one opens.
        /// </summary>
        private MailMessageView _currentMailMessageView;
        #endregion

        #region Methods

        #region Monobehaviour metods
        private void Awake()
        {
            backButton.onClick.AddListener(OnBackButtonClick);
        }
        private void OnDestroy()
        {
            if (AMonoSingleton<SocialManager>.Exist)
            {
                AMonoSingleton<SocialManager>.Instance.onGetPersonalMessagesEvent -= OnGetPersonalMessages;
            }
            if (AMonoSingleton<VUI>.Exist)
            {
                // The number of children left in the container at teardown is reported as the
                // notification count.
                AMonoSingleton<VUI>.Instance.UpdateChatsNotification(messagesContainer.childCount);
            }
        }
        #endregion

        public override void Init()
        {
            SetEnableLoader(true);

            AMonoSingleton<SocialManager>.Instance.onGetPersonalMessagesEvent += OnGetPersonalMessages;
            AMonoSingleton<SocialManager>.Instance.GetPersonalMessages();
        }

        #region Handlers
        private void OnOpenMailMessageView(MailMessageView mailMessageView)
        {
            // Unity's null check also fails for a destroyed view, so an entry deleted while open
            // is not closed again.
            if (_currentMailMessageView != null)
            {
                _currentMailMessageView.Close();
            }
            _currentMailMessageView = mailMessageView;
        }

        private void OnMessageRemoved()
        {
            // The removed view is destroyed only at frame end and still counts as a child here, so
            // a count of 1 means the last message was just removed.
            if (messagesContainer.childCount <= 1)
            {
                noMailsLabel.SetActive(true);
            }
        }
        #endregion

        #region Private methods
        private void SetEnableLoader(bool isEnable)
        {
            innerPart.SetActive(!isEnable);
            loaderPart.SetActive(isEnable);
            loader.gameObject.SetActive(isEnable);

            if (isEnable)
            {
                loader.EnableLoader();
            }
        }

        #region CallBacks
        private void OnGetPersonalMessages(PersonalMessageCollection personalMessageCollection)
        {
            // Unsubscribing first makes the handler one-shot, so a later event does not add the
            // messages a second time.
            AMonoSingleton<SocialManager>.Instance.onGetPersonalMessagesEvent -= OnGetPersonalMessages;
            foreach (var msg in personalMessageCollection.collection)
            {
                InitMessageView(msg);
            }
            noMailsLabel.SetActive(personalMessageCollection.collection.Count == 0);
            SetEnableLoader(false);
            _isInit = true;
        }        

        #region Instantiate methods
        private void InitMessageView(PersonalMessage personalMessage)
        {
            var messageView = Instantiate(mailMessageViewPrefab, messagesContainer, false);
            messageView.Init(personalMessage, OnOpenMailMessageView, OnMessageRemoved);
        }
        #endregion

        private void OnBackButtonClick()
        {
            AMonoSingleton<VUI>.Instance.CloseTopPanel();
        }
        #endregion

        #endregion

        #endregion
    }
}
