/*
 * Drives the player's own-clan screen: a header with badge, name, level and points, one event area
 * (claimable reward, chest event or clan war), and a chat list built from clan messages. Init
 * shows the loader and asks the clan service for data; the one-shot OnGetClanData handler fills
 * the page, after which OnEnable only refreshes chat and the event area. Clan service events
 * received while enabled keep the page current. Message views are keyed by message Guid so each
 * message gets at most one view. Two coroutine handles make sure only one request-cards timer and
 * one event timer run at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TypeDefs.Character;
using TypeDefs.Clans;
using TypeDefs.Clans.Chat;
using TypeDefs.Clans.ClanData;
using TypeDefs.Consumables;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class MyClanPage : BasePage
    {
        #region UnityFields
        // Clan info
        public GameObject clanInfoPart;

        /// <summary>
        /// Holds the page content; SetLoading shows it in turn with loaderPart, never both.
        /// </summary>
        public GameObject innerPart;
        public GameObject loaderPart;
        public Loader loader;

        public Button clanInfoButton;

        public ClanIcon clanBadgeImage;

        public Text clanNameLabel;
        public Text clanLevelLabel;

        /// <summary>
        /// Shows clan XP followed by "/" and the XP needed for the next level, as set in
        /// InitWithData.
        /// </summary>
        public ResourceContainer pointsContainer;

        // Clan chest part.
        public Button clanChestButton;
        public Image chestImage;
        public Text chestLevelLabel;
        public Text chestNameLabel;
        public Text chestTimerLabel;
        public Image chestTimerIcon;
        /// <summary>
        /// Parent of the chest points slider and label; hidden before the chest event starts and
        /// shown while it runs.
        /// </summary>
        public GameObject chestPointsContainer;
        public Text chestPointsLabel;
        public Slider chestPointsSlider;

        // Clan war part.
        public Button clanWarButton;
        /// <summary>
        /// The in-progress and get-ready containers are alternatives: SetClanEventPart and
        /// UpdateWarPart show at most one of them.
        /// </summary>
        public GameObject warInProgressContainer;
        public GameObject warGetReadyContainer;
        public Text warNameLabel;
        public Text warGetReadyTimerLabel;
        public Text warTimerLabel;
        public Image warTimerIcon;
        /// <summary>
        /// Our share of the combined war points; UpdateWarPart centres it when the scores are
        /// equal.
        /// </summary>
        public Slider warPointsSlider;
        public Text warOurPoints;
        public Text warEnemyPoints;

        // Clan reward part.
        public Button chestRewardButton;
        public Text chestRewardNameLabel;
        public Image chestRewardImage;



        // Requests part.
        public Button joinRequestsButton;

        // Chat part.
        public ScrollRect scrollRect;
        /// <summary>
        /// Parent of every message view; InitMessagesViews and ResetView empty it by destroying its
        /// children.
        /// </summary>
        public Transform chatContainer;
        public InputField editorInputField;
        public Image requestCardsButtonBorder;
        public Text requestCardsButtonLabel;
        /// <summary>
        /// Its parent object is shown only while the player's own request-cards timer is running.
        /// </summary>
        public Text requestCardTimerLabel;
        public Button requestCardsButton;
        /// <summary>
        /// SetButtonEnable shows this whenever the request-cards button is enabled.
        /// </summary>
        public GameObject requestCardsButtonNotification;
        public Button chatButton;

        // Message prefab.
        public ClanMessage clanMessagePrefab;
        public ClanCardRequestMessage requestCardMessagePrefab;
        public ClanNotificationView clanNotificationViewPrefab;
        public ClanWarResultMessageView clanWarResultMessageViewPrefab;
        public ClanWarMessageView clanWarMessageViewPrefab;

        public SocialPanel socialPanel;
        #endregion

        #region PrivateMembers

        /// <summary>
        /// Last state applied by SetLoading, which lets it skip calls that repeat the current
        /// state.
        /// </summary>
        private bool _isLoading;

        /// <summary>
        /// Message Guid to its view. It is null until the first chat build and again after
        /// ResetView, and handlers treat null as meaning the chat is not built yet.
        /// </summary>
        private Dictionary<Guid, IClanMessage> _messageViewsList;

        /// <summary>
        /// Set only when the touch-screen keyboard is opened; Update polls it while _isKeyboardOpen
        /// is true.
        /// </summary>
        private TouchScreenKeyboard _keyboard;
        private string _keyboardString = string.Empty;

        /// <summary>
        /// True from opening the touch keyboard until Update sees it finish, cancel or lose focus;
        /// OnChatButtonClick refuses to open a second one meanwhile.
        /// </summary>
        private bool _isKeyboardOpen;
        /// <summary>
        /// Handle of the running request-cards countdown so SetupRequestCardsButton can stop it
        /// before starting another.
        /// </summary>
        private Coroutine _requestCardTimerCoroutine;
        /// <summary>
        /// Shared by the chest and war timers, since only one event is shown at a time; each
        /// starter stops the old one first.
        /// </summary>
        private Coroutine _eventTimerCoroutine;

        #endregion

        #region UnityCalls
        /// <summary>
        /// Hooks up every button and the input field once; the ShortClanInfo built here with -1 and
        /// null fields is not stored or passed on.
        /// </summary>
        private void Awake()
        {
            requestCardsButton.onClick.AddListener(OnRequestCardButtonClick);
            chatButton.onClick.AddListener(OnChatButtonClick);
            editorInputField.onEndEdit.AddListener(OnTextEntered);
            clanInfoButton.onClick.AddListener(OnClanInfoButtonClick);
            clanChestButton.onClick.AddListener(OnClanChestButtonClick);
            joinRequestsButton.onClick.AddListener(OnJoinRequestsButtonClick);
            clanWarButton.onClick.AddListener(OnClanWarButtonClick);
            chestRewardButton.onClick.AddListener(OnChestRewardButtonClick);

            ShortClanInfo info = new ShortClanInfo();
            info.uid = -1;
            info.icon = null;
            info.level = -1;
            info.name = null;
            info.progress = -1;
        }

        /// <summary>
        /// Handlers are added on every enable and removed in OnDisable, so the page reacts to clan
        /// events only while visible. Until data has loaded (_isInit false) it stops after
        /// subscribing, and the first fill comes from OnGetClanData instead.
        /// </summary>
        private void OnEnable()
        {         
            NordeRen.Instance.Clan.onNewClanMessageEvent += OnNewClanMessage;
            NordeRen.Instance.Clan.onClanEventUpdateEvent += OnClanEventUpdate;
            NordeRen.Instance.Clan.onWarDataUpdateEvent += UpdateWarPart;
            NordeRen.Instance.Clan.onClanMessageUpdateEvent += OnClanMessageUpdate;
            NordeRen.Instance.Clan.onDonateSmEvent += OnDonateSm;
            NordeRen.Instance.Clan.onEditClanEvent += OnEditClan;

            if (!_isInit)
            {
                return;
            }

            // The loader is shown only while chat and the event area are rebuilt, since both steps
            // run synchronously here.
            SetLoading(true);

            if (NordeRen.Instance.Clan.ClanChat != null)
            {
                var messages = NordeRen.Instance.Clan.ClanChat.GetMessages();

                if (messages != null)
                {
                    if (_messageViewsList == null)
                        _messageViewsList = new Dictionary<Guid, IClanMessage>();

                    // Merges the current messages into the views: a known Guid refreshes its view
                    // only for text and card-request messages, and an unknown one gets a new view.
                    foreach (var mess in messages)
                    {
                        if (_messageViewsList.ContainsKey(mess.Guid))
                        {
                            if (mess is ClanSmRequest ||mess is ClanTextMessage)
                            {
                                _messageViewsList[mess.Guid].UpdateView(mess);
                            }
                        }
                        else
                        {
                            CreateMessageView(mess);
                        }
                    }
                }

                // Runs even when GetMessages returned null; the request-cards state is worked out
                // from whatever the list holds.
                SetupRequestCardsButton(messages);
            }

            SetClanEventPart(NordeRen.Instance.Clan.ClanData);
            SetLoading(false);
        }

        /// <summary>
        /// Stopping all coroutines here ends both timers and any chat scroll, but the handles keep
        /// their old values; later StopCoroutine calls on them find nothing to stop.
        /// </summary>
        private void OnDisable()
        {
            StopAllCoroutines();
            // Guards against the clan service having already gone away during shutdown, which
            // would break the event removal.
            if (NordeRen.Exist && NordeRen.Instance.Clan != null)
            {
                NordeRen.Instance.Clan.onNewClanMessageEvent -= OnNewClanMessage;
                NordeRen.Instance.Clan.onClanEventUpdateEvent -= OnClanEventUpdate;
                NordeRen.Instance.Clan.onWarDataUpdateEvent -= UpdateWarPart;
                NordeRen.Instance.Clan.onClanMessageUpdateEvent -= OnClanMessageUpdate;
                NordeRen.Instance.Clan.onDonateSmEvent -= OnDonateSm;
                // Also drops the reward-claimed handler in case the page is hidden before the
                // claim response arrives.
                NordeRen.Instance.Clan.onClanRewardClaimedEvent -= OnClanRewardClaimedEvent;
                NordeRen.Instance.Clan.onEditClanEvent -= OnEditClan;
            }
        }

        /// <summary>
        /// Clears the data handler that Init adds, in case the page is destroyed before the
        /// response comes back.
        /// </summary>
        private void OnDestroy()
        {
            if (NordeRen.Exist && NordeRen.Instance.Clan != null)
            {
                NordeRen.Instance.Clan.onGetClanDataEvent -= OnGetClanData;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Starts the first load. The handler is added before the refresh request so a response
        /// raised during RefreshMyClanData is not missed, and OnGetClanData removes it after one
        /// call.
        /// </summary>
        public override void Init()
        {
            SetLoading(true);
            NordeRen.Instance.Clan.onGetClanDataEvent += OnGetClanData;
            NordeRen.Instance.Clan.RefreshMyClanData(false);
        }
        /// <summary>
        /// Returns the page to its unloaded state: clears _isInit so the next OnEnable stops after
        /// subscribing, hides the event widgets and drops every chat view. Setting
        /// _messageViewsList to null also makes new-message and update handlers ignore events until
        /// the chat is rebuilt.
        /// </summary>
        public void ResetView()
        {
            _isInit = false;
            clanChestButton.gameObject.SetActive(false);
            warInProgressContainer.SetActive(false);
            warGetReadyContainer.gameObject.SetActive(false);

            foreach (Transform c in chatContainer)
            {
                Destroy(c.gameObject);
            }
            _messageViewsList = null;
        }

        private void OnRequestCardButtonClick()
        {
            VUI.Instance.ShowChooseRequestCardPanel(OnRequestCardChoosed);
        }

        /// <summary>
        /// Opens at most one editor. On touch devices the system keyboard is opened and Update
        /// polls its status; elsewhere the inline input field is shown and its onEndEdit sends the
        /// text.
        /// </summary>
        private void OnChatButtonClick()
        {
            if (editorInputField.gameObject.activeSelf || _isKeyboardOpen)
                return;

            VAnalytics.Instance.ClanAction(VAnalytics.ClanActionType.CHAT);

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

        private void OnClanInfoButtonClick()
        {
            var clanData = NordeRen.Instance.Clan.ClanData;
            VUI.Instance.ShowClanInfoPanel(clanData.baseData.uid);
        }

        private void OnClanChestButtonClick()
        {
            VUI.Instance.ShowClanChestInfoPanel();
        }

        /// <summary>
        /// One-shot handler: it removes itself and rebuilds the event area, which after a claim
        /// shows the current event instead of the reward button.
        /// </summary>
        private void OnClanRewardClaimedEvent()
        {
            NordeRen.Instance.Clan.onClanRewardClaimedEvent -= OnClanRewardClaimedEvent;
            SetClanEventPart(NordeRen.Instance.Clan.ClanData);
        }

        /// <summary>
        /// The war button opens the matchmaking tower before the war starts and the in-progress
        /// panel during it; any other event type is logged as an error.
        /// </summary>
        private void OnClanWarButtonClick()
        {
            if (NordeRen.Instance.Clan.ClanData.currentEvent.type == ClanEventData.EventType.CLAN_WAR_AVAILABLE_MATCHMAKING)
                VUI.Instance.ShowWarTowerPanel();
            else if (NordeRen.Instance.Clan.ClanData.currentEvent.type == ClanEventData.EventType.CLAN_WAR_INPROGRESS)
                VUI.Instance.ShowWarInProgressPanel();
            else
            {
                GameLogger.Log("Wrong event!", GameLogger.LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Hides the button at once so it cannot be pressed twice. The one-shot handler is added
        /// before the claim request so a reply raised during that call is still handled.
        /// </summary>
        public void OnChestRewardButtonClick()
        {
            chestRewardButton.gameObject.SetActive(false);
            NordeRen.Instance.Clan.onClanRewardClaimedEvent += OnClanRewardClaimedEvent;
            NordeRen.Instance.Clan.ClaimClanReward();
        }

        private void OnJoinRequestsButtonClick()
        {
            VUI.Instance.ShowJoinRequestsPanel();
        }

        /// <summary>
        /// Turns the request-cards button on or off. It is off while the player's latest request
        /// (the one GetFarthestPlayerSmRequest returns) has an end time still ahead. In that case a
        /// countdown runs, and when it finishes it calls this method again to turn the button back
        /// on. Any earlier countdown is stopped first so only one updates the label.
        /// </summary>
        private void SetupRequestCardsButton(List<ClanMsgA> messagesList)
        {
            bool isEnable = true;
            if (_requestCardTimerCoroutine != null)
            {
                StopCoroutine(_requestCardTimerCoroutine);
                _requestCardTimerCoroutine = null;
            }

            ClanMsgA farthestSmRequest = NordeRen.Instance.Clan.GetFarthestPlayerSmRequest(messagesList);
            if (farthestSmRequest != null)
            {
                // end is converted to local time so it compares correctly with DateTime.Now.
                if (DateTime.Now < farthestSmRequest.end.ToLocalTime())
                {
                    isEnable = false;
                    _requestCardTimerCoroutine = StartCoroutine(RequestCardTimerCoroutine(farthestSmRequest));
                }
            }

            // Enabling is done through the button's CanvasGroup raycast blocking, not
            // Button.interactable; the colours below give the only visual cue.
            SetButtonEnable(requestCardsButton, isEnable);

            requestCardTimerLabel.transform.parent.gameObject.SetActive(!isEnable);

            if (isEnable)
            {
                requestCardsButtonBorder.color = new Color32(150, 199, 61, 255);
                requestCardsButtonLabel.color = Color.white;
            }
            else
            {
                requestCardsButtonBorder.color = Color.gray;
                requestCardsButtonLabel.color = Color.gray;
            }
        }

        /// <summary>
        /// Counts down to the request's end, updating the label about once a second. The seconds
        /// left are worked out once and then reduced by one each tick instead of being read again.
        /// Example: 90.4 s left shows 90.4, 89.4 … 0.4 and then stops at -0.6, 91 ticks in all. If
        /// the end has already passed, the loop is skipped and the button is reset at once.
        /// </summary>
        private IEnumerator RequestCardTimerCoroutine(ClanMsgA clanMessage)
        {
            float totalTimeSec = (float)(clanMessage.end - clanMessage.created).TotalSeconds;
            float timeLeftSec = (float)(clanMessage.end.ToLocalTime() - DateTime.Now).TotalSeconds;

            while (timeLeftSec >= 0)
            {
                TimeSpan sec = TimeSpan.FromSeconds(timeLeftSec);

                requestCardTimerLabel.text = CreateTimeDateString(sec);

                timeLeftSec--;

                yield return new WaitForSeconds(1);
            }

            // Re-reads the chat so the button state is rebuilt from current messages, which may
            // hold a newer request by then.
            SetupRequestCardsButton(NordeRen.Instance.Clan.ClanChat.GetMessages());
        }

        /// <summary>
        /// A null choice means the player closed the chooser without picking, so no request is sent
        /// and nothing is logged.
        /// </summary>
        private void OnRequestCardChoosed(SMBase smBase)
        {
            if (smBase != null)
            {
                NordeRen.Instance.Clan.RequestSm(smBase.uid);
                VAnalytics.Instance.ClanAction(VAnalytics.ClanActionType.ASK_FOR_CARD);
            }
        }

        /// <summary>
        /// Counts down to ClanData.currentEvent.end whatever label it writes to, so it serves both
        /// the chest and the war timers. When isEndsIn is false the text gets the localised "starts
        /// in" prefix. The optional callback runs once the count passes zero. The seconds are
        /// stepped down once per second just as in RequestCardTimerCoroutine.
        /// </summary>
        private IEnumerator ChestTimerCoroutine(Text label, bool isEndsIn, UnityEngine.Events.UnityAction callback = null)
        {
            float timeLeftSec = (float)(NordeRen.Instance.Clan.ClanData.currentEvent.end.ToLocalTime() - DateTime.Now).TotalSeconds;

            string timerText = isEndsIn ? string.Empty : VLocale.Instance.Text("SID_CLANP_TIMER_STARTIN") + " ";

            while (timeLeftSec >= 0)
            {
                TimeSpan sec = TimeSpan.FromSeconds(timeLeftSec);

                label.text = timerText + CreateTimeDateString(sec);

                timeLeftSec--;

                yield return new WaitForSeconds(1);
            }

            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Fills the whole page from a fresh clan data response. A null response leaves the page as
        /// it is and _isInit false. Otherwise it sets the header, builds the event area, rebuilds
        /// chat from the service's current messages, and then hides the loader.
        /// </summary>
        private void InitWithData(ClanData clanData)
        {
            if (clanData == null)
                return;

            // Set before the rest is built so later OnEnable calls do their refresh even if
            // something below fails.
            _isInit = true;

            clanBadgeImage.SetBack(VAssets.Instance.GetClanBadgeIcon(clanData.baseData.icon.first, true));
            clanBadgeImage.SetFront(VAssets.Instance.GetClanBadgeIcon(clanData.baseData.icon.second, false));
            clanNameLabel.text = clanData.baseData.name;
            clanLevelLabel.text = VLocale.Instance.Text("SID_CLANP_LVL") + " " + clanData.baseData.level.ToString();
            pointsContainer.Init(clanData.baseData.clanXP, false, true, false);
            // Appends "/" and the next-level XP to the label Init just wrote, giving text such as
            // "120/500" when the container shows 120.
            pointsContainer.countLabel.text += "/" + clanData.clanInfo.nextLvl;

            SetClanEventPart(clanData);

            if (NordeRen.Instance.Clan.ClanChat != null)
            {
                var messages = NordeRen.Instance.Clan.ClanChat.GetMessages();
                InitMessagesViews(messages);
                SetupRequestCardsButton(messages);
            }

            // The join-requests button shows only for the clan leader and only when at least one
            // request is waiting; a member missing from the roster counts as not leader.
            var member = NordeRen.Instance.Clan.GetMember(NordeRen.Instance.User.Profile.ID);
            var requestsList = clanData.requests;
            if (member != null && member.role == ClanMember.Role.LEADER && requestsList != null && requestsList.Count > 0)
            {
                joinRequestsButton.gameObject.SetActive(true);
            }
            else
            {
                joinRequestsButton.gameObject.SetActive(false);
            }

            // Publishes the current event type's enum name to the shared config.
            VConfigs.Instance.CurrentEvent = clanData.currentEvent.type.ToString();
            SetLoading(false);
        }

        #region EventsHandle

        /// <summary>
        /// Removes itself first so only the first clan data response fills the page, and later
        /// refreshes do not rebuild it.
        /// </summary>
        private void OnGetClanData(ClanDataResponse clanDataResponse)
        {
            NordeRen.Instance.Clan.onGetClanDataEvent -= OnGetClanData;
            InitWithData(clanDataResponse.clanData);
        }

        private void OnClanEventUpdate()
        {
            SetClanEventPart(NordeRen.Instance.Clan.ClanData);
        }

        /// <summary>
        /// Fills the war-in-progress widgets, but only when both the clan data and the war data say
        /// the war is in progress. It does nothing when either is missing or when a reward is
        /// claimable, so the reward button stays alone. It is called from SetClanEventPart and from
        /// the war data update event.
        /// </summary>
        private void UpdateWarPart()
        {
            var warData = NordeRen.Instance.Clan.WarData;
            var clanData = NordeRen.Instance.Clan.ClanData;
            if (warData == null || clanData == null)
                return;

            if (NordeRen.Instance.Clan.ClanData.currentEvent.type == ClanEventData.EventType.CLAN_WAR_INPROGRESS
                && warData.eventData.type == ClanEventData.EventType.CLAN_WAR_INPROGRESS)
            {
                if (IsCanClaimReward(clanData))
                    return;

                clanWarButton.gameObject.SetActive(true);
                warInProgressContainer.SetActive(true);
                warGetReadyContainer.SetActive(false);

                warNameLabel.text = VLocale.Instance.Text("SID_CLAN_WAR");

                warTimerIcon.enabled = true;

                if (_eventTimerCoroutine != null)
                    StopCoroutine(_eventTimerCoroutine);

                // Reuses the event countdown; it reads ClanData.currentEvent.end, which is the
                // war's end while the war runs.
                _eventTimerCoroutine = StartCoroutine(ChestTimerCoroutine(warTimerLabel, true));

                int ourPoints;
                int enemyPoints;
                // The war data lists two clans; the one whose uid matches the player's clan is
                // ours, so clans[1] is ours whenever clans[0] is not.
                if (warData.clans[0].clanBase.uid == NordeRen.Instance.User.Profile.clanUID)
                {
                    ourPoints = warData.clans[0].eventProgress.progress.count;
                    enemyPoints = warData.clans[1].eventProgress.progress.count;
                }
                else
                {
                    ourPoints = warData.clans[1].eventProgress.progress.count;
                    enemyPoints = warData.clans[0].eventProgress.progress.count;
                }

                warOurPoints.text = ourPoints.ToString();
                warEnemyPoints.text = enemyPoints.ToString();

                int totalPoints = ourPoints + enemyPoints;

                // Equal scores, including 0–0, put the slider in the middle: max 2, value 1.
                if (ourPoints == enemyPoints)
                {
                    warPointsSlider.maxValue = 2;
                    warPointsSlider.value = 1;
                }
                else
                {
                    // Otherwise the slider shows our share of the combined points. For 30 vs 10
                    // that is max 40, value 30, three quarters full. The max falls back to 1 when
                    // the total is not positive.
                    warPointsSlider.maxValue = totalPoints > 0 ? totalPoints : 1;

                    // With a negative score, shares make no sense, so the slider goes all the way
                    // to the leader. For -5 vs 3 the total is -2, so max is 1, our lead is -8, and
                    // the value is 0.
                    if (ourPoints < 0 || enemyPoints < 0)
                        warPointsSlider.value = ourPoints - enemyPoints > 0 ? warPointsSlider.maxValue : 0;
                    else
                        warPointsSlider.value = ourPoints;
                }

            }
        }

        /// <summary>
        /// Swaps the content and the loader and hides the chat buttons while loading. Repeated
        /// calls with the same state are ignored, so EnableLoader runs once per switch into
        /// loading; leaving loading only hides the loader object.
        /// </summary>
        private void SetLoading(bool isLoading)
        {
            if (isLoading == _isLoading)
                return;

            _isLoading = isLoading;

            innerPart.SetActive(!isLoading);
            loaderPart.SetActive(isLoading);

            if (isLoading)
                loader.EnableLoader();

            requestCardsButton.gameObject.SetActive(!isLoading);
            chatButton.gameObject.SetActive(!isLoading);
        }

        /// <summary>
        /// Rebuilds chat from scratch. Unity destroys the old children at the end of the frame, the
        /// new views are added to the dictionary, and the list is then snapped to the bottom.
        /// </summary>
        private void InitMessagesViews(List<ClanMsgA> messagesList)
        {
            foreach (Transform c in chatContainer)
            {
                Destroy(c.gameObject);
            }

            if (_messageViewsList == null)
                _messageViewsList = new Dictionary<Guid, IClanMessage>();

            foreach (var m in messagesList)
            {
                CreateMessageView(m);
            }

            // A duration of 0 jumps straight to the newest message once layout has updated.
            StartCoroutine(MoveChatCoroutine(0));
        }

        /// <summary>
        /// A missing CanvasGroup leaves input as it was; the notification object still follows
        /// isEnable.
        /// </summary>
        private void SetButtonEnable(Button button, bool isEnable)
        {
            if (button == null)
                return;

            var canvas = button.GetComponent<CanvasGroup>();
            if (canvas != null)
                canvas.blocksRaycasts = isEnable;

            requestCardsButtonNotification.SetActive(isEnable);

        }

        /// <summary>
        /// True only when reward data exists and says this player may claim, which is the case that
        /// beats every other event display.
        /// </summary>
        private bool IsCanClaimReward(ClanData clanData)
        {
            return clanData != null
                && clanData.rewardData != null 
                && clanData.rewardData.CanClaimReward(NordeRen.Instance.User.Profile.ID);
        }

        /// <summary>
        /// Rebuilds the event area. It first hides every event widget, then shows exactly one
        /// thing, with this priority: the claimable reward, otherwise a widget for the current
        /// event type. An expired chest event shows nothing, and a type not handled below also
        /// shows nothing apart from what UpdateWarPart adds.
        /// </summary>
        private void SetClanEventPart(ClanData clanData)
        {
            clanChestButton.gameObject.SetActive(false);
            warInProgressContainer.SetActive(false);
            warGetReadyContainer.gameObject.SetActive(false);

            clanWarButton.gameObject.SetActive(false);
            chestRewardButton.gameObject.SetActive(false);

            if (clanData == null)
                return;

            if (IsCanClaimReward(clanData))
            {
                ChestInfo.ChestType chestType = clanData.rewardData.chestReward;
                chestRewardButton.gameObject.SetActive(true);
                chestRewardImage.sprite = VAssets.Instance.GetIconForChest(chestType);
                // The chest type's enum name forms the localisation key, so each chest type needs
                // a matching "SID_CHEST_<type>_NAME" entry.
                chestRewardNameLabel.text = VLocale.Instance.Text("SID_CHEST_" + chestType + "_NAME");

                // Returns before UpdateWarPart, so war widgets stay hidden while a reward is
                // waiting.
                return;
            }

            if (clanData.currentEvent == null)
                return;

            switch (clanData.currentEvent.type)
            {
                case ClanEventData.EventType.CHEST_EVENT_NOT_STARTED:
                    if (clanData.currentEvent.end.ToLocalTime() > DateTime.Now)
                    {
                        clanChestButton.gameObject.SetActive(true);
                        // The button is visible before the event starts but does not take taps
                        // until it begins.
                        clanChestButton.GetComponent<CanvasGroup>().blocksRaycasts = false;

                        chestNameLabel.text = VLocale.Instance.Text("SID_CHEST_" + VConfigs.Instance.GetClansGeneralInfo().chestEventInfo.rewardInfo.chestType + "_NAME");
                        chestLevelLabel.gameObject.SetActive(false);
                        chestPointsContainer.SetActive(false);
                        chestTimerIcon.enabled = false;

                        if (_eventTimerCoroutine != null)
                            StopCoroutine(_eventTimerCoroutine);

                        // Counts down to the event's start time, shown with the "starts in"
                        // prefix.
                        _eventTimerCoroutine = StartCoroutine(ChestTimerCoroutine(chestTimerLabel, false));
                    }
                    break;

                case ClanEventData.EventType.CHEST_EVENT_IN_PROGRESS:
                    if (clanData.currentEvent.end.ToLocalTime() > DateTime.Now)
                    {
                        clanChestButton.gameObject.SetActive(true);
                        clanChestButton.GetComponent<CanvasGroup>().blocksRaycasts = true;

                        // The chest level comes from points collected so far, and the slider runs
                        // to that level's maximum. Example: if level 2 holds up to 300 points and
                        // 180 are collected, it shows 2 / level count and 180 / 300.
                        int collectedPoints = clanData.eventProgress.progress.count;
                        int chestLevel = VConfigs.Instance.GetClanChestLevel(collectedPoints);
                        TypeDefs.Resources.Resource levelInfo = VConfigs.Instance.GetClanChestLevelInfo(chestLevel);

                        // A null level info is replaced with the one at index count-1, the last
                        // listed level, so the slider always has a maximum.
                        if (levelInfo == null)
                            levelInfo = VConfigs.Instance.GetClanChestLevelInfo(VConfigs.Instance.GetClansGeneralInfo().chestEventInfo.rewardInfo.chestLVLs.Count - 1);

                        int maxPointsForLevel = levelInfo.maxCount;

                        chestNameLabel.text = VLocale.Instance.Text("SID_CHEST_" + VConfigs.Instance.GetClansGeneralInfo().chestEventInfo.rewardInfo.chestType + "_NAME");
                        chestLevelLabel.text = chestLevel + " / " + VConfigs.Instance.GetClansGeneralInfo().chestEventInfo.rewardInfo.chestLVLs.Count;
                        chestPointsContainer.SetActive(true);
                        chestPointsLabel.gameObject.SetActive(true);
                        chestPointsSlider.maxValue = maxPointsForLevel;
                        chestPointsSlider.value = collectedPoints;
                        chestPointsLabel.text = collectedPoints + " / " + maxPointsForLevel;
                        chestTimerIcon.enabled = true;

                        if (_eventTimerCoroutine != null)
                            StopCoroutine(_eventTimerCoroutine);

                        _eventTimerCoroutine = StartCoroutine(ChestTimerCoroutine(chestTimerLabel, true));
                    }
                    break;
                // Matchmaking has no end check: the get-ready container and its start countdown
                // show whatever the end time is.
                case ClanEventData.EventType.CLAN_WAR_AVAILABLE_MATCHMAKING:
                    clanWarButton.gameObject.SetActive(true);

                    warGetReadyContainer.SetActive(true);
                    warInProgressContainer.SetActive(false);
                    warNameLabel.text = VLocale.Instance.Text("SID_CLAN_WAR");
                    warTimerIcon.enabled = false;

                    if (_eventTimerCoroutine != null)
                        StopCoroutine(_eventTimerCoroutine);

                    _eventTimerCoroutine = StartCoroutine(ChestTimerCoroutine(warGetReadyTimerLabel, false));
                    break;
            }

            // Runs for every event type; it only acts while a war is in progress, and then shows
            // the in-progress widgets after the reset above.
            UpdateWarPart();
        }

        /// <summary>
        /// Formats a countdown with unit letters after each number, Russian letters when the system
        /// language is Russian. Days are left out when zero: 90 seconds gives "00h 01m 30s" and 1
        /// day 2 hours gives "01d 02h 00m 00s". Only whole units are shown.
        /// </summary>
        private string CreateTimeDateString(TimeSpan time)
        {
            string[] quantityNames = new[] { "d", "h", "m", "s" };

            if (Application.systemLanguage == SystemLanguage.Russian)
            {
                quantityNames = new[] { "д", "ч", "м", "с" };
            }

            string format = time.Days == 0 ? "{2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}" : "{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}";

            return string.Format(format, time.Days, quantityNames[0],
                                         time.Hours, quantityNames[1],
                                         time.Minutes, quantityNames[2],
                                         time.Seconds, quantityNames[3]);
        }

        /// <summary>
        /// Shared end point for the inline editor and the touch keyboard. It hides and clears the
        /// editor, and sends only text that is not empty.
        /// </summary>
        private void OnTextEntered(string text)
        {
            editorInputField.gameObject.SetActive(false);
            editorInputField.text = string.Empty;

            if (!string.IsNullOrEmpty(text))
                NordeRen.Instance.Clan.SendMessageToClan(text);
        }

        /// <summary>
        /// Ignored until the chat has been built. Otherwise a view is added, skipped as a duplicate
        /// or left out for messages with no view, and the list then scrolls down over half a
        /// second.
        /// </summary>
        private void OnNewClanMessage(ClanMsgA сlanMsgA)
        {
            if (_messageViewsList != null)
            {
                CreateMessageView(сlanMsgA);
                StartCoroutine(MoveChatCoroutine(0.5f));
            }
        }

        /// <summary>
        /// Updates a message's view in place. When a donation reward comes with the update for a
        /// card-request view, that reward is shown on its resource view and the resources-added
        /// effect plays at its give-card button.
        /// </summary>
        private void OnClanMessageUpdate(ClanMsgA clanMessage, TypeDefs.Resources.Resource rewardForDonate)
        {
            if (_messageViewsList == null)
                return;

            if (_messageViewsList.ContainsKey(clanMessage.Guid))
            {
                IClanMessage view = _messageViewsList[clanMessage.Guid];
                view.UpdateView(clanMessage);

                if (view != null && rewardForDonate != null && view is ClanCardRequestMessage)
                {
                    ClanCardRequestMessage cardRequestMessage = (view as ClanCardRequestMessage);

                    if (cardRequestMessage != null && cardRequestMessage.resView != null)
                    {
                        cardRequestMessage.resView.Res = rewardForDonate;
                        VUI.Instance.ShowResourcesAddedVFX(cardRequestMessage.giveCardButton.transform);
                    }
                }
            }
        }

        /// <summary>
        /// Waits one frame so the layout includes new views before scrolling. Clearing velocity
        /// stops leftover scroll inertia from fighting the tween to position 0, the bottom.
        /// </summary>
        private IEnumerator MoveChatCoroutine(float durationSec)
        {
            yield return null;

            scrollRect.velocity = Vector2.zero;
            scrollRect.DOVerticalNormalizedPos(0, durationSec);
        }

        /// <summary>
        /// Creates the view that matches the message's runtime type and records it by Guid. It
        /// needs _messageViewsList to be non-null, which every caller ensures. A Guid already
        /// recorded is skipped, so the same message is never shown twice.
        /// </summary>
        private void CreateMessageView(ClanMsgA clanMsgA)
        {
            if (_messageViewsList.ContainsKey(clanMsgA.Guid))
                return;

            IClanMessage messView = null;
            if (clanMsgA is ClanTextMessage)
            {
                var textMessage = Instantiate(clanMessagePrefab, chatContainer, false);

                textMessage.Init(clanMsgA as ClanTextMessage);
                messView = textMessage;
            }
            else if (clanMsgA is ClanSmRequest)
            {
                // Card requests with userID 0 get no view.
                if (clanMsgA.userID == 0)
                    return;

                var requestMessage = clanMsgA as ClanSmRequest;

                // Only requests still in REQUEST state get a view; others are not recorded, so a
                // later pass looks at them again.
                if (requestMessage.state == ClanSmRequest.State.REQUEST)
                {
                    var cardRequestMessage = Instantiate(requestCardMessagePrefab, chatContainer, false);
                    cardRequestMessage.Init(requestMessage);
                    messView = cardRequestMessage;

                    // When the new request is the player's own, the request-cards button is
                    // rebuilt so it turns off and starts its countdown.
                    if (clanMsgA.userID == NordeRen.Instance.User.Profile.ID)
                        SetupRequestCardsButton(NordeRen.Instance.Clan.ClanChat.GetMessages());
                }
            }
            else if (clanMsgA is ClanNotification)
            {
                var notificationView = Instantiate(clanNotificationViewPrefab, chatContainer, false);
                notificationView.Init(clanMsgA as ClanNotification);
                messView = notificationView;
            }
            else if (clanMsgA is ClanWarResultMsg)
            {
                var warResultMessage = Instantiate(clanWarResultMessageViewPrefab, chatContainer, false);
                warResultMessage.Init(clanMsgA as ClanWarResultMsg);
                messView = warResultMessage;
            }
            else if (clanMsgA is ClanWarMsg)
            {
                var warResultMessage = Instantiate(clanWarMessageViewPrefab, chatContainer, false);
                warResultMessage.Init(clanMsgA as ClanWarMsg);
                messView = warResultMessage;
            }

            if (messView != null)
                _messageViewsList.Add(clanMsgA.Guid, messView);
        }

        /// <summary>
        /// After a donation, the matching card-request view refreshes its card count; a request
        /// without a view is ignored.
        /// </summary>
        private void OnDonateSm(string smID)
        {
            var clanSm = FindClanSmRequest(smID);
            if (clanSm != null)
            {
                clanSm.UpdatePlayerCardsNumber();
            }
        }

        /// <summary>
        /// Linear search of the recorded views for the card-request view with this id; returns the
        /// first match, or null when none matches or chat is not built.
        /// </summary>
        private ClanCardRequestMessage FindClanSmRequest(string smID)
        {
            if (_messageViewsList == null)
                return null;

            foreach (var mView in _messageViewsList)
            {
                if (mView.Value is ClanCardRequestMessage)
                {
                    var cardMessage = (mView.Value as ClanCardRequestMessage);

                    if (cardMessage.SmID == smID)
                        return cardMessage;
                }
            }
            return null;
        }

        /// <summary>
        /// Refreshes only the badge after an edit; the name and other header fields keep the values
        /// set in InitWithData.
        /// </summary>
        private void OnEditClan(ClanData clanData)
        {
            clanBadgeImage.SetBack(VAssets.Instance.GetClanBadgeIcon(clanData.baseData.icon.first, true));
            clanBadgeImage.SetFront(VAssets.Instance.GetClanBadgeIcon(clanData.baseData.icon.second, false));
        }
        #endregion

        /// <summary>
        /// Polls the touch keyboard every frame while it is open. Done sends its text through
        /// OnTextEntered; cancel or lost focus just closes it without sending.
        /// </summary>
        private void Update()
        {
            if (_isKeyboardOpen)
            {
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
        }
        #endregion
    }
}
