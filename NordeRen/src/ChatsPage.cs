/*
 * Runs the league chat page: Init creates one ChatLeagueView per configured league and asks the
 * social manager to join the player's league room, showing the loader until the server raises
 * ConnectedToChatRoom. That event rebuilds the message list from its payload, highlights the
 * joined league and sets the inherited _isInit flag; NewChatMessage events append a message and
 * scroll to the bottom. Text comes either from the native touch keyboard, polled in Update, or
 * from an InputField, and both paths end in OnTextEntered, which sends non-empty text to the room.
 * Clicking another league view reconnects through ConnectToChatLeague.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TypeDefs.Codes;
using UnityEngine;
using UnityEngine.UI;
using TypeDefs.League;
using TypeDefs.Utils;

namespace NordeRen
{
    public class ChatsPage : BasePage
    {
        #region Public fields
        public GameObject innerPart;
        public GameObject loaderPart;
        public Loader loader;

        public Transform contentContainer;
        public ScrollRect scrollRect;

        public ClanMessage messagePrefab;

        public Button backButton;
        public Button chatButton;

        public InputField editorInputField;

        public Transform leagueViewsContainer;
        public ChatLeagueView chatLeagueViewPrefab;
        #endregion

        #region Private fields
        /// <summary>
        /// Message views currently in contentContainer; created anew by InitMessagesViews.
        /// </summary>
        private List<ClanMessage> _messageViewsList;
        /// <summary>
        /// League views in configuration order; indexed by the league values held in
        /// _currentLeagueChat and _prevLeagueChat.
        /// </summary>
        private List<ChatLeagueView> _chatLeagueViewsList;

        private TouchScreenKeyboard _keyboard;
        private bool _isKeyboardOpen;
        /// <summary>
        /// -1 means no league has been joined yet; ConnectToChatLeague and OnConnectedToChatLeague
        /// check for it.
        /// </summary>
        private int _currentLeagueChat = -1;
        private int _prevLeagueChat = -1;

        private string _keyboardString = string.Empty;
        #endregion

        #region Methods

        #region Monobehaviour methods
        private void Awake()
        {
            editorInputField.onEndEdit.AddListener(OnTextEntered);
            chatButton.onClick.AddListener(OnChatButtonClick);
            backButton.onClick.AddListener(OnBackButtonClick);

            // Both events go to OnGameEvent, which switches on the code; OnDestroy removes them
            // again.
            AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.ConnectedToChatRoom, OnGameEvent);
            AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.NewChatMessage, OnGameEvent);
        }

        private void OnEnable()
        {
            // Before the first room connection completes there are no message views to refresh.
            if (!_isInit)
            {
                return;
            }
            SetEnableLoader(true);
            UpdateMessagesViews();
            SetEnableLoader(false);
        }

        private void OnDestroy()
        {
            // Leaves the chat room and removes the event callbacks, each only while its singleton
            // still exists.
            if (AMonoSingleton<SocialManager>.Exist)
            {
                AMonoSingleton<SocialManager>.Instance.DisconnectFromChatRoom();
            }
            if (AMonoSingleton<VServer>.Exist)
            {
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.ConnectedToChatRoom, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.NewChatMessage, OnGameEvent);
            }          
        }

        private void Update()
        {
            if (!_isKeyboardOpen)
            {
                return;
            }
            // The touch keyboard is polled each frame while open; Done submits its text, while
            // Canceled or LostFocus drop it without sending.
            if (_keyboard.status == TouchScreenKeyboard.Status.Done)
            {
                _keyboardString = _keyboard.text;
                _isKeyboardOpen = false;
                OnTextEntered(_keyboardString);
            }
            else if (_keyboard.status == TouchScreenKeyboard.Status.Canceled || _keyboard.status == TouchScreenKeyboard.Status.LostFocus)
            {
                _isKeyboardOpen = false;
            }
        }
        #endregion

        public override void Init()
        {
            var leagueDict = AMonoSingleton<VConfigs>.Instance.GetLeagueCollectionDict();
            _chatLeagueViewsList = new List<ChatLeagueView>();
            foreach (var pair in leagueDict)
            {
                var chatLeagueView = Instantiate(chatLeagueViewPrefab, leagueViewsContainer, false);
                chatLeagueView.Init(pair.Value.uid, false, OnConnectToLeagueClick);
                _chatLeagueViewsList.Add(chatLeagueView);
            }

            // The argument is ignored on this first call, since ConnectToChatLeague uses the
            // profile league while no chat has been joined.
            ConnectToChatLeague(AMonoSingleton<NordeRen>.Instance.User.Profile.LeagueUID);
        }

        #region Handlers
        private void OnGameEvent(EventCode eCode, Dictionary<byte, object> parameters)
        {
            switch (eCode)
            {
                case EventCode.ConnectedToChatRoom:
                    byte CLAN_MESSAGES_COLLECTION_KEY = 47;
                    // The payload under this key is a serialized message collection; when it is
                    // missing or does not deserialize, the old views are left as they are, but the
                    // connection is still completed below.
                    if (parameters.ContainsKey(CLAN_MESSAGES_COLLECTION_KEY))
                    {
                        var chatInfoCollection = Serializable<LeagueMessageCollection>.FromByteArray((byte[])parameters[CLAN_MESSAGES_COLLECTION_KEY]);

                        if (chatInfoCollection != null)
                        {
                            InitMessagesViews(chatInfoCollection.collection);
                        }
                    }
                    // Runs whether or not messages arrived, so the loader is hidden once the room
                    // is joined.
                    OnConnectedToChatLeague();
                    break;
                case EventCode.NewChatMessage:
                    byte MESSAGE_KEY = 47;
                    if (parameters.ContainsKey(MESSAGE_KEY))
                    {
                        var chatInfo = Serializable<LeagueMessage>.FromByteArray((byte[])parameters[MESSAGE_KEY]);
                        if (chatInfo != null)
                        {
                            // Appends to the list that InitMessagesViews created for the current
                            // room.
                            InitMessageView(chatInfo);

                            // Coroutines cannot be started on an inactive object, so the scroll is
                            // skipped while the page is hidden; OnEnable scrolls again once the
                            // page is shown after initialization.
                            if (gameObject.activeInHierarchy)
                            {
                                StartCoroutine(MoveChatCoroutine(0.5f));
                            }                            
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Private methods
        private void OnConnectedToChatLeague()
        {
            // Example: after joining league 2 and then clicking league 1, _prevLeagueChat is 2 and
            // _currentLeagueChat is 1, so view 2 loses its highlight and view 1 gains it.
            if (_prevLeagueChat > -1)
            {
                _chatLeagueViewsList[_prevLeagueChat].SetConnected(false);
            }
            if (_currentLeagueChat > -1)
            {
                _chatLeagueViewsList[_currentLeagueChat].SetConnected(true);
            }

            SetEnableLoader(false);
            // Once this is set, OnEnable refreshes message times whenever the page is shown again.
            _isInit = true;
        }

        private void SetEnableLoader(bool isEnable)
        {
            innerPart.SetActive(!isEnable);
            loaderPart.SetActive(isEnable);
            loader.gameObject.SetActive(isEnable);
            // The chat button is hidden while loading, so no message can be typed before a room is
            // joined.
            chatButton.gameObject.SetActive(!isEnable);

            if (isEnable)
            {
                loader.EnableLoader();
            }
        }

        #region UpdateMessage methods
        private void UpdateMessagesViews()
        {
            foreach (var message in _messageViewsList)
            {
                // Only the relative time labels change; no messages are fetched.
                message.UpdateTimeAgo();
            }
            StartCoroutine(MoveChatCoroutine(0.5f));
        }
        #endregion

        #region InitMessage methods
        private void InitMessagesViews(List<LeagueMessage> messagesList)
        {
            _messageViewsList = new List<ClanMessage>();
            // Old message objects are destroyed before the new room's messages are added.
            foreach (Transform child in contentContainer)
            {
                Destroy(child.gameObject);
            }

            if (messagesList != null)
            {
                foreach (var message in messagesList)
                {
                    InitMessageView(message);
                }
            }
            if (gameObject.activeInHierarchy)
            {
                // A duration of 0 jumps straight to the newest message, unlike the 0.5 second
                // scroll used for single new messages.
                StartCoroutine(MoveChatCoroutine(0f));
            }          
        }

        private void InitMessageView(LeagueMessage leagueMessage)
        {
            var messageView = Instantiate(messagePrefab, contentContainer, false);
            messageView.Init(leagueMessage);
            _messageViewsList.Add(messageView);
        }
        #endregion

        private IEnumerator MoveChatCoroutine(float durationSec)
        {
            // Waits one frame so the content is laid out after messages were added or removed
            // before the scroll starts.
            yield return null;
            scrollRect.velocity = Vector2.zero;
            // Stopping the current velocity and any running tween keeps an earlier scroll from
            // fighting the new one; a normalized position of 0 is the bottom.
            scrollRect.DOKill();
            scrollRect.DOVerticalNormalizedPos(0, durationSec);
        }

        private void OnTextEntered(string text)
        {
            // Hides and clears the editor field on every end of editing, including empty input,
            // which is not sent.
            editorInputField.gameObject.SetActive(false);
            editorInputField.text = string.Empty;

            if (!string.IsNullOrEmpty(text))
            {
                AMonoSingleton<SocialManager>.Instance.SendMessageToChatRoom(text);
            }
        }

        private void ConnectToChatLeague(int leagueUID)
        {
            // Example: on the first call _currentLeagueChat is -1, so the profile league, say 2,
            // is used whatever leagueUID is; a later call with 1 gives prev 2 and current 1.
            _prevLeagueChat = _currentLeagueChat;
            if (_currentLeagueChat == -1)
            {
                _currentLeagueChat = AMonoSingleton<NordeRen>.Instance.User.Profile.LeagueUID;
            }
            else
            {
                _currentLeagueChat = leagueUID;
            }

            // _isInit stays false and the loader stays on until the ConnectedToChatRoom event
            // reaches OnConnectedToChatLeague.
            _isInit = false;
            SetEnableLoader(true);
            AMonoSingleton<SocialManager>.Instance.ConnectToChatRoom(_currentLeagueChat);
        }
        #endregion

        #region CallBacks
        private void OnConnectToLeagueClick(int leagueUID)
        {
            ConnectToChatLeague(leagueUID);
        }

        private void OnChatButtonClick()
        {
            // A second tap is ignored while either input method is already active.
            if (editorInputField.gameObject.activeSelf || _isKeyboardOpen)
            {
                return;
            }
            // Platforms with a touch keyboard use it, and Update polls the result; other platforms
            // show the InputField, whose onEndEdit leads to OnTextEntered.
            if (TouchScreenKeyboard.isSupported)
            {
                _keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default);
                _isKeyboardOpen = true;
            }
            else
            {
                editorInputField.gameObject.SetActive(true);
                editorInputField.Select();
            }
        }

        private void OnBackButtonClick()
        {
            AMonoSingleton<VUI>.Instance.CloseTopPanel();
        }
        #endregion

        #endregion
    }
}
