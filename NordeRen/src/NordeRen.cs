/*
 * Runs the game's startup, server connection and scene flow from one long-lived component. Startup
 * goes in this order: an optional Android storage permission prompt, game-center init, first-wave
 * manager startup with server callback registration, an optional social-network login, the server
 * connection, login, a config checksum check and download, second-wave asset and locale loading,
 * and finally the tutorial, combat or main scene. Server connection changes and game events come
 * back through callbacks added in FirstWaveInit and removed in OnDestroy. The GameState setter
 * keeps PrevState, which pause handling, reconnect decisions and battle loading all read. Restart
 * tears down registered managers and loads the reloading scene, whose load starts the preload
 * chain again.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using TypeDefs.Codes;
using TypeDefs.Utils.Config;
using TypeDefs.Utils;
using TypeDefs.General;
using ExitGames.Client.Photon;
using TypeDefs.Resources;
using TypeDefs.Utils.Battle;
using UnityEngine.Purchasing;
using Plugins.Android.PermissionPlease;
using TypeDefs.News;
using System;

namespace NordeRen
{
    /// <summary>
    /// Derives from AMonoSingleton, so other code reaches it as NordeRen.Instance, which the
    /// migration and social-network handlers below use themselves.
    /// </summary>
    public class NordeRen : AMonoSingleton<NordeRen>
    {
        /// <summary>
        /// Coarse game phase: NONE after Init, LOADING when the loading coroutines finish, IN_GAME
        /// in menus or tutorial, IN_GAME_COMBAT set just before the combat scene loads, PAUSE while
        /// the app is paused, and SHUTTING_DOWN during Restart.
        /// </summary>
        public enum State
        {
            NONE,
            INIT,
            LOADING,
            IN_GAME,
            IN_GAME_COMBAT,
            PAUSE,
            SHUTTING_DOWN
        }

        public Constants.Photon.ServerType server = Constants.Photon.ServerType.PRODUCTION;
        /// <summary>
        /// Found in the scene when loading starts and again after each reload; every progress
        /// update null-checks it, so loading still runs without a slider.
        /// </summary>
        private LoadingSlider _loadingSlider;
        private GPGS_GameCenter _appStoreGC;

        /// <summary>
        /// Public field not set in this class; OnConfigMD5Response queues every config whose local
        /// checksum does not match the server's, then loads them through it.
        /// </summary>
        public ConfigLoader configLoader;
        public VAds VAds;

        /// <summary>
        /// Created only in OnLoginResponse from the server profile and null until then;
        /// OnApplicationPause uses that null to ignore pauses before login.
        /// </summary>
        private User _user;
        public User User { get { return _user; } }

        /// <summary>
        /// A new instance is made on each successful login and dropped by DestroyManagers, so
        /// SceneLoaded checks MM for null.
        /// </summary>
        private Matchmaking _matchmaking;
        public Matchmaking MM { get { return _matchmaking; } }

        private ClanController _clan;
        public ClanController Clan { get { return _clan; } }

        /// <summary>
        /// Holds server events that arrive while the combat scene is active; it is created on first
        /// use and passed to User.ProcessCombatEvents when the main scene loads, then reset to
        /// null.
        /// </summary>
        private List<CombatEvent> _battleUprocessedEvents;

        #region RECONNECTION
        /// <summary>
        /// Raised only at the end of a successful reconnect response, after pending purchases and
        /// ads have been handled.
        /// </summary>
        public event UnityAction reestablishConnectionEvent;

        #endregion

        #region NOTIFICATIONS
        private LocalNotificationController _notifications;
        public LocalNotificationController Notifications
        {
            // Created on first access, so both pause handling and SecondWaveInit can call it
            // without caring which runs first.
            get
            {
                if (_notifications == null)
                {
                    _notifications = new LocalNotificationController();
                }

                return _notifications;
            }
        }
        #endregion

        #region DDOLS
        /// <summary>
        /// Managers parented under this object by RegisterManager; DestroyManagers destroys all of
        /// them except the one named VAssets.
        /// </summary>
        [SerializeField]
        private List<GameObject> dontDestroyable;

        #endregion

        #region  UPDATE_DATA
        private State _gameState;
        public State GameState
        {
            get
            {
                return _gameState;
            }

            // Each assignment first copies the current state into PrevState, so PrevState is
            // always the state just before the latest change; SetPauseState writes PrevState
            // directly instead.
            private set
            {
                PrevState = _gameState;
                _gameState = value;
            }
        }

        public State PrevState { get; private set; }

        #endregion

		/// <summary>
		/// Subscribes SceneLoaded for the whole life of this object (it is removed in OnDestroy)
		/// and starts in NONE.
		/// </summary>
		protected override void Init()
        {
            base.Init();

            Input.multiTouchEnabled = false;

            SceneManager.sceneLoaded += SceneLoaded;

            GameState = State.NONE;
		}

        /// <summary>
        /// Prelaod procedure
        /// </summary>
        /// <returns></returns>
        public IEnumerator StartGameLoading()
        {
            // Waits for game-center init only when that component is in the scene, then reports 5%
            // and starts preloading; PreLoadingRoutines is not a coroutine, so this coroutine ends
            // as soon as the connection attempt begins.
            _appStoreGC = FindObjectOfType<GPGS_GameCenter>();
            if (_appStoreGC != null)
            {
                yield return StartCoroutine(_appStoreGC.InitGameCenter());
            }

            _loadingSlider = FindObjectOfType<LoadingSlider>();
            if (_loadingSlider != null)
            {
                _loadingSlider.ChangeLoaderValue(0.05f);
            }

            PreLoadingRoutines();
        }

        private IEnumerator Start()
        {
            // On Android, loading waits for the storage permission answer, and
            // OnGrantPermissionCallback either starts loading or quits. The prompt texts come from
            // OfflineLocale because VLocale data is only initialised later, in SecondWaveInit.
            if (Application.platform == RuntimePlatform.Android)
            {
                PermissionPlease.GrantPermission(PermissionPlease.AndroidPermission.WRITE_EXTERNAL_STORAGE,
                    OfflineLocale.GetText(5),
                    OfflineLocale.GetText(6),
                    OfflineLocale.GetText(7),
                    OfflineLocale.GetText(8),
                    OfflineLocale.GetText(6) + " " + OfflineLocale.GetText(9),
                    OfflineLocale.GetText(10),
                    OfflineLocale.GetText(11),
                    OfflineLocale.GetText(12),
                    OnGrantPermissionCallback);
            }
            else
            {
                yield return StartCoroutine(StartGameLoading());
            }
        }

        /// <summary>
        /// Nothing happens before login. Pausing sets PAUSE, so after resume the setter leaves
        /// PrevState at PAUSE, which makes OnConnectionStateChanged try to reconnect instead of
        /// failing at once. Resume always sets IN_GAME.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (User == null)
            {
                return;
            }

            GameState = pauseStatus ? State.PAUSE : State.IN_GAME;

            if (pauseStatus)
            {
                // Local notifications are scheduled on pause and set up again on resume.
                Notifications.SetAllNotifications();
            }
            else
            {
                Notifications.Init();
            }

            if (SceneManager.GetActiveScene().name.Equals(Constants.Scenes.COMBAT))
            {
                // In combat, the battle end reason is marked while the app is paused and cleared
                // again on resume.
                VConfigs.Instance.BattleEndReason = pauseStatus ? "closed_game" : string.Empty;
            }
        }

        private void EditorApplication_PlaymodeStateChanged()
        {
        }

        private void OnDestroy()
        {
            // Removes everything FirstWaveInit added; the VServer.Exist check skips the server
            // removals when there is no server instance.
            SceneManager.sceneLoaded -= SceneLoaded;

            if (VServer.Exist)
            {
                VServer.Instance.onConnectionStateChanged -= OnConnectionStateChanged;

                VServer.Instance.RemoveEventCallback(EventCode.OnLeagueUpdate, OnGameEvent);
                VServer.Instance.RemoveEventCallback(EventCode.CharacterLevelUp, OnGameEvent);
                VServer.Instance.RemoveEventCallback(EventCode.NotEnoughRess, OnGameEvent);
                VServer.Instance.RemoveEventCallback(EventCode.BoostTimerElapsed, OnGameEvent);
                VServer.Instance.RemoveEventCallback(EventCode.MissionProgressUpdate, OnGameEvent);
                VServer.Instance.RemoveEventCallback(EventCode.GearBreak, OnGameEvent);
            }
        }

        #region PRELOAD
        /// <summary>
        /// On mobile or in the editor, the social network step goes first: if not initialised,
        /// initialise it and decide in the callback; if initialised and logged in, start it up and
        /// then connect; otherwise connect straight away. Other platforms connect directly. Every
        /// path ends in ConnectToPhoton, and the connection state change then drives login.
        /// </summary>
        private void PreLoadingRoutines()
        {
            FirstWaveInit();

            if (Application.isMobilePlatform || Application.isEditor)
            {
                if (!SocialManager.Instance.IsInitialised)
                {
                    SocialManager.Instance.InitSocNetwork(OnSocNetworkInitialised);
                }
                else if (SocialManager.Instance.IsLoggedIn)
                {
                    SocialManager.Instance.StartUp(OnStartUpSocNetwork);
                }
                else
                {
                    ConnectToPhoton();
                }
            }
            else
            {
                ConnectToPhoton();
            }
        }

        /// <summary>
        /// Runs on first start and again each time the reloading scene loads. The six event codes
        /// all go to OnGameEvent, which branches on the code.
        /// </summary>
        private void FirstWaveInit()
        {
            VUI.Instance.StartUp();
            VConfigs.Instance.StartUp();
            VAnalytics.Instance.StartUp();

            VServer.Instance.StartUp();
            VServer.Instance.onConnectionStateChanged += OnConnectionStateChanged;

            VServer.Instance.AddEventCallback(EventCode.OnLeagueUpdate, OnGameEvent);
            VServer.Instance.AddEventCallback(EventCode.CharacterLevelUp, OnGameEvent);
            VServer.Instance.AddEventCallback(EventCode.NotEnoughRess, OnGameEvent);
            VServer.Instance.AddEventCallback(EventCode.BoostTimerElapsed, OnGameEvent);
            VServer.Instance.AddEventCallback(EventCode.MissionProgressUpdate, OnGameEvent);
            VServer.Instance.AddEventCallback(EventCode.GearBreak, OnGameEvent);
        }

        private void ConnectToPhoton()
        {
            VServer.Instance.EstablishConnection();
        }

        public void DisconnectFromPhoton()
        {
            VServer.Instance.DisconnectConnection();
        }
        #endregion

        /// <summary>
        /// Started from OnCofigFilesLoaded once all configs match the server. Progress goes 0.3,
        /// 0.4 and 0.8 as config use, general bundles and then bank, locale and notifications are
        /// set up; each wait has to finish before the next step starts.
        /// </summary>
        private IEnumerator SecondWaveInit()
        {
            if (_loadingSlider != null)
            {
                _loadingSlider.ChangeLoaderValue(0.3f);
            }

            Coroutine configRoutine = StartCoroutine(VConfigs.Instance.InitUsignConfig());
            yield return configRoutine;

            if (_loadingSlider != null)
            {
                _loadingSlider.ChangeLoaderValue(0.4f);
            }

            VAssets.Instance.StartUp();
            // The slider is passed in so the bundle loader can report its own progress between the
            // 0.4 and 0.8 marks.
            Coroutine bundlesRoutine = StartCoroutine(VAssets.Instance.LoadGeneralBundlesAsync(_loadingSlider));
            yield return bundlesRoutine;

            if (_loadingSlider != null)
            {
                _loadingSlider.ChangeLoaderValue(0.8f);
            }
            VBankClerk.Instance.StartUp();
			VLocale.Instance.InitLocaleData();

            Notifications.Init();
           
			yield return StartCoroutine(LoadingCoroutines());
        }

        /// <summary>
        /// Waits one frame, then finishes the slider and picks the first scene. It reads _user,
        /// which OnLoginResponse set before this chain began.
        /// </summary>
        private IEnumerator LoadingCoroutines()
        {
            yield return null;

            if (_loadingSlider != null)
            {
                _loadingSlider.ChangeLoaderValue(0.9f);
            }

            VSound.Instance.StartUp();

            if (_loadingSlider != null)
            {
                _loadingSlider.Finish();
            }
            GameState = State.LOADING;

			GameLogger.Log("User ID = " + _user.Profile.ID, GameLogger.LogLevel.VERBOSE);

			// An unfinished tutorial takes priority over an unfinished match.
			if (!_user.Profile.TutorialIsDone)
			{
				GameState = State.IN_GAME;
				yield return StartCoroutine(VAssets.Instance.LoadTutorialBundles());

				TutorialManager.Instance.StartTutorial();
			}
			else
			{
				VAnalytics.Instance.CheckBattleEnd(MM.HasUnfinishedMatch);

				if (MM.HasUnfinishedMatch)
				{
					// IN_GAME has to be set before LoadBattleScene, because LoadBattleSceneInner
					// gives up unless the state is still IN_GAME after its delays. Passing (0, 0)
					// skips both waits.
					GameState = State.IN_GAME;
					LoadBattleScene(0f, 0f);
				}
				else
				{
					LoadMainScene(0f);
				}
			}

			yield break;
        }

        /// <summary>
        /// Step after login. The server sends a checksum for each config name, and each one that
        /// fails IsConfigValid is queued. On error it returns without continuing, so loading stops
        /// here.
        /// </summary>
        private void OnConfigMD5Response(OperationResponse response, bool error)
        {
            if (error)
            {
                return;
            }

            if (_loadingSlider != null)
            {
                _loadingSlider.ChangeLoaderValue(0.2f);
            }

            byte paramCode = (byte)ParameterCode.CONFIG_MD5;
            if (response.Parameters.ContainsKey(paramCode))
            {
                ConfigMD5List configMD5List = Serializable<ConfigMD5List>.FromByteArray((byte[])response.Parameters[paramCode]);
                foreach (string name in configMD5List.configMD5.Keys)
                {
                    if (!configLoader.IsConfigValid(name, configMD5List.GetMD5(name)))
                    {
                        configLoader.AddToLoad(name);
                    }
                }
            }

            if (!configLoader.Empty)
            {
                // The handler is removed before it is added so it is attached only once, even if
                // this response runs again.
                configLoader.onConfigFilesLoaded -= OnCofigFilesLoaded;
                configLoader.onConfigFilesLoaded += OnCofigFilesLoaded;
                configLoader.LoadFiles();
            }
            else
            {
                // With nothing queued, the second wave starts at once instead of waiting for a
                // load event.
                OnCofigFilesLoaded();
            }
        }

        private void OnCofigFilesLoaded()
        {
            // Detaches itself so a later LoadFiles call does not start the second wave again.
            configLoader.onConfigFilesLoaded -= OnCofigFilesLoaded;
            StartCoroutine(SecondWaveInit());
        }

        #region VSERVER_INTERACTIONS
        /// <summary>
        /// Handles both connect and disconnect. PrevState == PAUSE marks a return from background
        /// (or a SetPauseState call): in that case the code tries to resume the old session instead
        /// of logging in again or failing.
        /// </summary>
        private void OnConnectionStateChanged(VServer.ConnectionState newState)
        {
            switch (newState)
            {
                case VServer.ConnectionState.CONNECTED_TO_GAME_SERVER:
                    {
                        if (PrevState == State.PAUSE)
                        {
                            // A battle cannot be resumed after a pause, so the player gets the
                            // disconnect panel with Restart, and the managers are torn down.
                            if (SceneManager.GetActiveScene().name.Equals(Constants.Scenes.COMBAT))
                            {
                                VUI.Instance.ShowErrorPanel(VLocale.Instance.Text(LocaleConst.SID_DISCONNECTED_ERROR), VLocale.Instance.Text(LocaleConst.SID_RECONNECT), Restart);
                                VConfigs.Instance.BattleEndReason = "disconnected";
                                DestroyManagers();
                            }
                            else
                            {
                                VServer.Instance.OPS.ReestablishConnection(OnReestablishConnectionResponse);
                            }
                        }
                        else
                        {
                            GameLogger.Log("CONNECTED FROM GAME SERVER!", GameLogger.LogLevel.VERBOSE);
						    // A fresh login sends the stored user ID, plus the social ID and
						    // access token when logged in; both stay null otherwise.
						    long userID = VConfigs.Instance.UserID;
                            string userFacebookID = null;
                            string userAccessToken = null;
						    if(SocialManager.Instance.IsLoggedIn)
						    {
							    userFacebookID = SocialManager.Instance.UserInfo.uid;
							    userAccessToken = SocialManager.Instance.CurrentAccessToken;
						    }

						    VServer.Instance.OPS.Login(userID, userFacebookID, userAccessToken, OnLoginResponse);
                        }
                        break;
                    }

                case VServer.ConnectionState.DISCONNECTED_FROM_GAME_SERVER:
                    {
                        GameLogger.Log("DISCONNECTED FROM GAME SERVER!", GameLogger.LogLevel.VERBOSE);
                        // Stops every coroutine on this object, which cancels any loading chain or
                        // scene load still running.
                        StopAllCoroutines();

                        if (SceneManager.GetActiveScene().name.Equals(Constants.Scenes.COMBAT))
                        { 
                            VConfigs.Instance.BattleEndReason = "disconnected";
                        }

                        if (PrevState == State.PAUSE)
                        {
                            GameLogger.Log("Trying to reestablish connectino with game server...", GameLogger.LogLevel.VERBOSE);
                            // When the reconnect attempt does not even start, the player gets the
                            // same disconnect panel as a normal drop.
                            if (!VServer.Instance.ReestablishConnectionWithGameServer())
                            {
                                VUI.Instance.ShowErrorPanel(VLocale.Instance.Text(LocaleConst.SID_DISCONNECTED_ERROR), VLocale.Instance.Text(LocaleConst.SID_RECONNECT), Restart);
                                DestroyManagers();
                            }
                        }
                        else
                        {
                            VUI.Instance.ShowErrorPanel(VLocale.Instance.Text(LocaleConst.SID_DISCONNECTED_ERROR), VLocale.Instance.Text(LocaleConst.SID_RECONNECT), Restart);
                            DestroyManagers();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// A RESULT parameter that is absent counts as false and leads to the disconnect panel. On
        /// success, purchases still pending are sent again, the challenge invite is cleared,
        /// unclaimed ads are checked and listeners are notified.
        /// </summary>
        private void OnReestablishConnectionResponse(OperationResponse response, bool error)
        {
            GameLogger.Log("OnReestablish connectino response!!" + response.Parameters, GameLogger.LogLevel.WARNING);
            if (error)
            {
                return;
            }

            byte paramCode = (byte)ParameterCode.RESULT;
            object objResult;
            bool result = false;
            if(response.Parameters.TryGetValue(paramCode, out objResult))
            {
                result = (bool)objResult;
            }

            GameLogger.Log("Reestablish connection result! " + result, GameLogger.LogLevel.VERBOSE);
            if (!result)
            {
                VUI.Instance.ShowErrorPanel(VLocale.Instance.Text(LocaleConst.SID_DISCONNECTED_ERROR), VLocale.Instance.Text(LocaleConst.SID_RECONNECT), Restart);
                DestroyManagers();
                return;
            }

            if (VBankClerk.Exist)
            {
                VBankClerk.Instance.SendPendingPurchasesToServer();
            }

            this.User.InvitedToChallengeID = 0;
            this.VAds.CheckUnclaimedAd(false);

            if (reestablishConnectionEvent != null)
            {
                reestablishConnectionEvent();
            }
        }

        /// <summary>
        /// Null parameters are logged and dropped.
        /// </summary>
        private void OnGameEvent(EventCode eCode, Dictionary<byte, object> parameters)
        {
            if(parameters == null)
            {
                GameLogger.Log("Parameters are null for " + eCode, GameLogger.LogLevel.ERROR);
                return;
            }

            switch(eCode)
            {
                case EventCode.GearBreak:
                case EventCode.OnLeagueUpdate:
                case EventCode.CharacterLevelUp:
                case EventCode.MissionProgressUpdate:
                    {
                        // These four events are only buffered while the combat scene is active, to
                        // be handled when the main scene loads; outside combat this handler drops
                        // them.
                        if(SceneManager.GetActiveScene().name.Equals(Constants.Scenes.COMBAT))
                        {
                            if(_battleUprocessedEvents == null)
                            {
                                _battleUprocessedEvents = new List<CombatEvent>();
                            }
                            _battleUprocessedEvents.Add(new CombatEvent(eCode, parameters));
                        }
                        break;
                    }
                // Resource and boost events go to User at once, whatever scene is active.
                case EventCode.NotEnoughRess:
                    {
                        User.OnNotEnoughRess(parameters);
                        break;
                    }
                case EventCode.BoostTimerElapsed:
                    {
                        User.OnBoostTimerElapsed(parameters);
                        break;
                    }
            }
        }

        #endregion

        #region MIGRATION
        /// <summary>
        /// Callback from the migration panel; the first argument is the profile the player chose to
        /// keep. The request also carries the device ID and the social credentials.
        /// </summary>
        private void OnClickMigrationProfile(MigrateUserInfo choosedProfile, MigrateUserInfo notChoosedProfile)
        {
            VServer.Instance.OPS.MigrateProfile(choosedProfile.ID, notChoosedProfile.ID, SystemInfo.deviceUniqueIdentifier, SocialManager.Instance.UserInfo.uid, SocialManager.Instance.CurrentAccessToken, OnMigrationProfileResponse);
        }

        /// <summary>
        /// Decides only by SocialManager.IsLoggedIn: if logged in, start up the social network and
        /// connect in its callback; otherwise connect now.
        /// </summary>
        private void OnSocNetworkInitialised(bool isSocNetworkInit)
        {
			if(SocialManager.Instance.IsLoggedIn)
            {
                SocialManager.Instance.StartUp(OnStartUpSocNetwork);
            }
            else
            {
                ConnectToPhoton();
            }
        }

	    //STARTUP FACEBOOK
	    private void OnStartUpSocNetwork(SocUserInfo socUserInfo)
	    {
            ConnectToPhoton();
	    }

	    /// <summary>
	    /// When the server returns a profile ID different from the current one, it is saved as the
	    /// stored user ID and the game disconnects and restarts, so the next login loads the chosen
	    /// profile. The same ID changes nothing.
	    /// </summary>
	    private void OnMigrationProfileResponse(OperationResponse response, bool error)
	    {
		    if(error){
			    return;
		    }

		    byte paramCode = (byte)ParameterCode.USER_ID;
		    if(response.Parameters.ContainsKey(paramCode))
		    {
			    long profileID = (long)response.Parameters[paramCode];
				if(NordeRen.Instance.User.Profile.ID != profileID)
                {
                    VConfigs.Instance.UserID = (int)profileID;

                    DisconnectFromPhoton();
			        Restart();
		        }
	        }
        }

        /// <summary>
        /// Login step. It makes new matchmaking and clan controllers, records any unfinished
        /// battle, builds User from the serialized profile, and then asks for config checksums. A
        /// null profile or a failed collection init logs and stops loading here.
        /// </summary>
        private void OnLoginResponse(OperationResponse response, bool error)
        {
            if (error)
            {
                return;
            }

            _matchmaking = new Matchmaking();
            _clan = new ClanController();

            byte paramCode = (byte)ParameterCode.AVAILABLE_MATCH_TYPES;
            if (response.Parameters.ContainsKey(paramCode))
            {
                MM.SetUnfinishedBattle(response.Parameters);
            }

            paramCode = (byte)ParameterCode.USER_PROFILE;
            if (response.Parameters.ContainsKey(paramCode))
            {
                UserProfile profile = Serializable<UserProfile>.FromByteArray((byte[])response.Parameters[paramCode]);
                if(profile == null)
                {
                    GameLogger.Log("Unable to fetch user profile!", GameLogger.LogLevel.ERROR);
					return;
                }
                _user = new User(profile);
				if (!_user.InitCollection(response, error))
				{
					GameLogger.Log("Unable to init character collection!", GameLogger.LogLevel.ERROR);
					return;
				}
            }

            // Keeps the server's profile ID so later logins and migration checks use it.
            VConfigs.Instance.UserID = (int)_user.Profile.ID;

            //init AppMetrica
            VAnalytics.Instance.InitAppMetrica();
            if (!_user.Profile.TutorialIsDone)
            {
                TutorialManager.Instance.GetStep(0);
                TutorialManager.Instance.SendAnalytics();
            }

            paramCode = (byte)ParameterCode.USER_INFO;
            if (response.Parameters.ContainsKey(paramCode))
            {
                UserInfoCollection infoCollection = Serializable<UserInfoCollection>.FromByteArray((byte[])response.Parameters[paramCode]);
                SocialManager.Instance.NewFriendshipInvites = infoCollection.collection;
            }

            if (_loadingSlider != null)
            {
                _loadingSlider.ChangeLoaderValue(0.1f);
            }

            // Progress has gone 0.05 at start, 0.1 here, then 0.2 when checksums arrive.
            VServer.Instance.OPS.GetConfigMD5Info(OnConfigMD5Response);
        }
        #endregion

        #region SYSTEM
        private void OnGrantPermissionCallback(bool granted)
        {
            // The game needs this permission to go on: a denial quits instead of loading.
            if (granted)
            {
                GameLogger.Log("WRITE_EXTERNAL_STORAGE permision is granted", GameLogger.LogLevel.DEBUG);
                StartCoroutine(StartGameLoading());
            }
            else
            {
                GameLogger.Log("WRITE_EXTERNAL_STORAGE permision is denied", GameLogger.LogLevel.ERROR);
                CloseGame();
            }
        }

        /// <summary>
        /// Also called from SceneLoaded when the logged-in social ID differs from the one on the
        /// profile; OnSetFacebookIDResponse handles the answer.
        /// </summary>
        public void SetFacebookID(string facebookID, string fbAccessToken)
        {
            VServer.Instance.OPS.SetFacebookID(facebookID, fbAccessToken, OnSetFacebookIDResponse);
        }

        public void CloseGame()
        {
            Application.Quit();
        }

        public void GoToStore()
        {
            Application.OpenURL("market://details?id=com.example.game");
        }

        /// <summary>
        /// Changes only PrevState, not GameState, so the next connection change is handled as a
        /// return from pause.
        /// </summary>
        public void SetPauseState()
        {
            PrevState = State.PAUSE;
        }
        #endregion

        #region NEWS
        public void GetAllNews(UnityAction<NewsCollection> callback)
        {
            // The lambda captures the caller's callback so the shared response handler can pass
            // the deserialised result on.
            VServer.Instance.OPS.GetAllNews((response, error) => { OnGetAllNewsResponse(response, error, callback); });
        }

        public void ReadNews(long newsID)
        {
            VServer.Instance.OPS.ReadNews(newsID, OnReadNewsResponse);
        }

        /// <summary>
        /// The callback gets null when the response has no news collection.
        /// </summary>
        private void OnGetAllNewsResponse(OperationResponse response, bool error, UnityAction<NewsCollection> callback)
        {
            byte paramCode = (byte)ParameterCode.NEWS_COLLECTION;
            NewsCollection news = null;
            if (response.Parameters.ContainsKey(paramCode))
            {
                news = Serializable<NewsCollection>.FromByteArray((byte[])response.Parameters[paramCode]);
            }

            if (callback != null)
            {
                callback(news);
            }
        }

        private void OnReadNewsResponse(OperationResponse response, bool error)
        {

        }
        #endregion

        #region USER_GIFT
        public void GetAllUserGifts(UnityAction<UserGiftCollection> callback)
        {
            VServer.Instance.OPS.GetAllUserGifts((response, error) => { OnGetAllUserGiftsResponse(response, error, callback); });
        }

        private void OnGetAllUserGiftsResponse(OperationResponse response, bool error, UnityAction<UserGiftCollection> callback)
        {
            // On error the callback is never called; when the collection is absent it is called
            // with null.
            if (error)
            {
                return;
            }

            byte paramCode = (byte)ParameterCode.USER_GIFT_COLLECTION;
            UserGiftCollection collection = null;
            if(response.Parameters.ContainsKey(paramCode))
            {
                collection = Serializable<UserGiftCollection>.FromByteArray((byte[])response.Parameters[paramCode]);
            }

            if(callback != null)
            {
                callback(collection);
            }
        }
        #endregion

        #region MIGRATION
        public void GetUserInfo(long userID, UnityAction<MigrateUserInfo> callback)
        {
            VServer.Instance.OPS.GetUserInfo(userID, (response, error) => { OnGetUserInfoResponse(response, error, callback); });
        }

        /// <summary>
        /// Like the gift handler: no callback on error, null when the migration info is absent.
        /// </summary>
        private void OnGetUserInfoResponse(OperationResponse response, bool error, UnityAction<MigrateUserInfo> callback)
        {
            if (error)
            {
                return;
            }

            byte paramCode = (byte)ParameterCode.MIGRATION_INFO;
            MigrateUserInfo migrateInfo = null;
            if (response.Parameters.ContainsKey(paramCode))
            {
                migrateInfo = Serializable<MigrateUserInfo>.FromByteArray((byte[])response.Parameters[paramCode]);
            }

            if (callback != null)
            {
                callback(migrateInfo);
            }
        }
        #endregion
        /// <summary>
        /// Two outcomes. With migration info, the server offers two profiles; with RESULT true plus
        /// MESSAGE, the link succeeded and MESSAGE holds a serialized resource reward.
        /// </summary>
        private void OnSetFacebookIDResponse(OperationResponse response, bool error)
        {
            if (error)
            {
                return;
            }

            byte paramCode = (byte)ParameterCode.RESULT;
            byte paramCode2 = (byte)ParameterCode.MESSAGE;
            byte paramCode3 = (byte)ParameterCode.MIGRATION_INFO;
            if(response.Parameters.ContainsKey(paramCode3))
            {
                MigrateInfo migrateInfo = Serializable<MigrateInfo>.FromByteArray((byte[])response.Parameters[paramCode3]);
                if(migrateInfo == null)
                {
                    GameLogger.Log("Unable to fetch migrate info!", GameLogger.LogLevel.ERROR);
					return;
                }

                List<MigrateUserInfo> profiles = migrateInfo.profiles;

                // Only exactly two profiles show the panel. Index i is set to the profile matching
                // the stored user ID and j to the other one; for example, IDs [42, 7] with a
                // stored ID of 7 give i=1 and j=0, so the current profile is always passed first.
                if (profiles.Count == 2)
                {
                    int i = 0;
                    int j = 1;
                    if(profiles[i].ID != VConfigs.Instance.UserID)
                    {
                        i = 1;
                        j = 0;
                    }

                    VUI.Instance.ShowMigrationPanel(profiles[i], profiles[j], OnClickMigrationProfile);
                }
            }
            else if (response.Parameters.ContainsKey(paramCode))
            {
                bool result = (bool)response.Parameters[paramCode];
                if(result && response.Parameters.ContainsKey(paramCode2))
                {
                    // Stores the linked ID on the profile so SceneLoaded stops asking for a
                    // relink, then adds the reward and shows it.
                    NordeRen.Instance.User.Profile.FacebookID = SocialManager.Instance.UserInfo.uid;

                    Resource res = Serializable<Resource>.FromByteArray((byte[])response.Parameters[paramCode2]);
                    NordeRen.Instance.User.AddRes(res, false);
                    Reward reward = new Reward();
                    reward.ress = new List<Resource>() { res };
                    VUI.Instance.ShowNewResPanel(reward);
                }
            }
        }

        #region DDOLS
        /// <summary>
        /// Only objects with a DDOnLoad component are kept and parented under this object's
        /// transform, so they follow its lifetime. Other objects are only logged.
        /// </summary>
        public void RegisterManager(GameObject go)
        {
            DDOnLoad component = go.GetComponent<DDOnLoad>();
            if (component != null)
            {
                if (dontDestroyable == null)
                {
                    dontDestroyable = new List<GameObject>();
                }
                dontDestroyable.Add(go);
                go.transform.SetParent(transform);
            }
            else
            {
                GameLogger.Log("ERROR! Singletond destroyble object detected! " + go.name, GameLogger.LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Drops the clan and matchmaking controllers, then destroys every registered object except
        /// the one named VAssets (ordinal compare). The list is then reset to hold only the VAssets
        /// object, so loaded bundles survive the reload.
        /// </summary>
        private void DestroyManagers()
        {
            _clan = null;
            _matchmaking = null;

            if (dontDestroyable != null && dontDestroyable.Count > 0)
            {
                foreach (var go in dontDestroyable)
                {
                    if (go != null)
                    {
                        if(go.name.Equals("VAssets", StringComparison.Ordinal))
                        {
                            continue;
                        }
                        Destroy(go);
                    }
                }

                dontDestroyable.Clear();
                dontDestroyable.Add(VAssets.Instance.gameObject);
            }
        }
        #endregion
        #region SCENE_MANAGEMENT
        public void LoadMainScene(float delay = 1)
        {
            StartCoroutine(LoadMainSceneInner(delay));
        }

        public void LoadBattleScene(float delay_1 = 0f,  float delay_2 = 1f)
        {
            StartCoroutine(LoadBattleSceneInner(delay_1, delay_2));
        }

        /// <summary>
        /// SHUTTING_DOWN is set before teardown. Loading the reloading scene triggers SceneLoaded,
        /// which runs PreLoadingRoutines again from the start.
        /// </summary>
        public void Restart()
        {
            GameState = State.SHUTTING_DOWN;

            DestroyManagers();

            SceneManager.LoadScene(Constants.Scenes.RELOADING);
        }

        public void Exit()
        {
            Application.Quit();
        }

        /// <summary>
        /// On the reloading scene, it finds the slider again and restarts preloading. On the main
        /// scene, it handles buffered combat events and refreshes inventory, clears the delayed
        /// reward and the buffer, checks ads, and relinks the social ID when the profile's is empty
        /// or differs. Matchmaking is told about every scene once it exists.
        /// </summary>
        private void SceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
        {
            if (scene.name.Equals(Constants.Scenes.RELOADING, StringComparison.Ordinal))
            {
                GameLogger.Log("GAME LADING SCENE LOADED.", GameLogger.LogLevel.WARNING);
                _loadingSlider = FindObjectOfType<LoadingSlider>();
                PreLoadingRoutines();
            }
            else if (scene.name.Equals(Constants.Scenes.MAIN, StringComparison.Ordinal))
            {
                if (VConfigs.Instance.IsClansAvailablePanelShown == 1)
                {
                    VUI.Instance.ShowClansAvailablePanel();
                }

                User.ProcessCombatEvents(_battleUprocessedEvents);
                User.UpdateInventory(true);
                User.DelayedReward = null;
                _battleUprocessedEvents = null;

                VAds.CheckUnclaimedAd(true);

                if(SocialManager.Instance.IsLoggedIn && SocialManager.Instance.UserInfo != null)
                { 
                    if(string.IsNullOrEmpty(User.Profile.FacebookID) || User.Profile.FacebookID != SocialManager.Instance.UserInfo.uid)
                    {
                        SetFacebookID(SocialManager.Instance.UserInfo.uid, SocialManager.Instance.CurrentAccessToken);
                    }
                }
            }

            if (MM != null)
            {
                MM.SceneLoaded(scene, mode);
            }
        }

        /// <summary>
        /// delay_1 runs before the loader appears and delay_2 after it; with the defaults (0, 1)
        /// the loader shows at once and the scene starts about one second later. A state change
        /// away from IN_GAME during the waits, such as a pause or restart, cancels the load.
        /// </summary>
        private IEnumerator LoadBattleSceneInner(float delay_1, float delay_2)
        {
            if (delay_1 > 0)
            {
                yield return new WaitForSeconds(delay_1);
            }

            VUI.Instance.Loader(true);

            yield return new WaitForSeconds(delay_2);

            if (GameState != State.IN_GAME)
            {
                yield return null;
                yield break;
            }

            yield return StartCoroutine(VAssets.Instance.PrepareSceneBundles(Constants.Scenes.COMBAT));

            // Set before LoadScene, so SceneLoaded and matchmaking already see the combat state.
            GameState = State.IN_GAME_COMBAT;
            GameLogger.Log("Loaded Combat", GameLogger.LogLevel.VERBOSE);

            SceneManager.LoadScene(Constants.Scenes.COMBAT);
        }

        /// <summary>
        /// Unlike battle loading there is no state check: the loader shows, the delay runs, bundles
        /// are prepared and the state is set to IN_GAME before the scene loads.
        /// </summary>
        private IEnumerator LoadMainSceneInner(float delay = 2)
        {
            VUI.Instance.Loader(true);
            yield return new WaitForSeconds(delay);
            yield return StartCoroutine(VAssets.Instance.PrepareSceneBundles(Constants.Scenes.MAIN));

            GameState = State.IN_GAME;
            SceneManager.LoadScene(Constants.Scenes.MAIN);
        }
        #endregion
    }
}
