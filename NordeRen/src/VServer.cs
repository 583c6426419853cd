/*
 * Runs one Photon TCP peer through a two-step login: connect to a master server, check the game
 * version, ask for a game server address, then drop the master connection and connect to that game
 * server. Update pumps the peer every frame, and Photon reports back through the
 * IPhotonPeerListener methods. The State value decides what a Connect or Disconnect status means,
 * so state changes and peer calls must stay in step. Operation responses go to at most one
 * registered callback per operation code, which is removed after its first response. Events go to
 * every handler registered for their code, and a timer shows a Wi-Fi warning when a response is
 * slow.
 */
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using TypeDefs.Codes;

namespace NordeRen {

    /// <summary>
    /// GetComponent in InitPhotonOperations relies on this attribute to find the PhotonOperations
    /// component.
    /// </summary>
    [RequireComponent(typeof(PhotonOperations))]
    public class VServer : AMonoSingleton<VServer>, IPhotonPeerListener {

        #region CONSTANTS

        /// <summary>
        /// Seconds to wait for the master address file before falling back to MasterServerIP,
        /// counted by summing frame times.
        /// </summary>
        private const float CDN_FILE_TIME = 5.0f;

        #endregion

        #region VARS

        /// <summary>
        /// Connect and disconnect statuses are read against these values, so the order of
        /// assignments in the connection handlers matters.
        /// </summary>
        public enum ConnectionState
        {
            NONE                            = 0,
            CONNECTING_TO_MASTER            = 1,
            CONNECTED_TO_MASTER             = 2,
            DISCONNECTED_FROM_MASTER        = 3,
            CONNECTING_TO_GAME_SERVER       = 4,
            CONNECTED_TO_GAME_SERVER        = 5,
            DISCONNECTED_FROM_GAME_SERVER   = 6
        }

        public delegate void OnConnectionStateChanged(ConnectionState newState);

        /// <summary>
        /// Receives the event code and the raw parameter table as Photon delivered them.
        /// </summary>
        public delegate void OnGameEvent(EventCode eCode, Dictionary<byte, object> parameters);

        /*
         * Events
         */
        public event OnConnectionStateChanged onConnectionStateChanged;

        private PhotonOperations _ops;

        private PhotonPeer _photonPeer;

        public PhotonOperations OPS { get { return _ops; } }

        private string _masterServer;
        /// <summary>
        /// Holds "host:port" for the game server. It is empty until OnGetGameServerInfo or
        /// SetNewGameServer fills it, and ConnectToGameServer refuses to connect while it is empty.
        /// </summary>
        private string _gameServerIpPort = string.Empty;

        /// <summary>
        /// Keyed by operation code byte, so only one callback per operation can be pending at a
        /// time.
        /// </summary>
        private Dictionary<byte, PhotonOperations.OnOpResponse> _opCallbacks;
        private Dictionary<byte, List<OnGameEvent>> _eventCallbacks;

        /// <summary>
        /// Set while TimerCoroutine is counting and cleared by StopTimerCoroutine. TimerCoroutine's
        /// loop reads it to stop counting early.
        /// </summary>
        private bool _timerIsRunning = false;
        private float _timerTimeout = 1.5f;
        /// <summary>
        /// Name of the most recently registered operation, logged if the timer runs out.
        /// </summary>
        private string _opCallb;

        private Coroutine _timerCoroutine;
        #endregion

        #region PROPERTIES

        private ConnectionState _state = ConnectionState.NONE;
        /// <summary>
        /// The setter raises onConnectionStateChanged on every assignment, even when the value does
        /// not change.
        /// </summary>
        public ConnectionState State {
            get { return _state; }
            private set {
                _state = value;
                if (onConnectionStateChanged != null) onConnectionStateChanged(_state);
            }
        }

        /// <summary>
        /// Picks the fallback master host from the configured server type. A type not listed keeps
        /// the first value, the same host as LOCAL.
        /// </summary>
        private string MasterServerIP {
            get {
               string serverIp = "192.168.20.29";
               switch (NordeRen.Instance.server) {
                   case Constants.Photon.ServerType.LOCAL:
                       serverIp = "192.168.20.29";
                       break;
                   case Constants.Photon.ServerType.TEST:
                       serverIp = "master.example";
                       break;
                   case Constants.Photon.ServerType.PRODUCTION:
                       serverIp = "prod.example";
                       break;
               }
               return serverIp;
            }
        }

        #endregion

        #region MonoSingleton<VServer>

        protected override bool DontDOnLoad {
            get {
                return true;
            }
        }

        #endregion

        #region UNITY_METHODS

        /// <summary>
        /// The peer must exist before InitPhotonOperations, because PhotonOperations is given this
        /// peer. The callback tables are created first, so listener methods never see them null.
        /// </summary>
        protected override void Init () {
            base.Init ();

            InitCallbacks ();
            _photonPeer = new PhotonPeer (this, ConnectionProtocol.Tcp);
            InitPhotonOperations ();

            // Keeps Update, and so peer servicing, running while the app is not focused.
            Application.runInBackground = true;
        }

        /// <summary>
        /// Service sends queued operations and dispatches incoming data. Every listener callback in
        /// this class therefore runs inside this call, on the main thread.
        /// </summary>
        private void Update() {
            if(_photonPeer != null) _photonPeer.Service();
        }

        #endregion

        #region PUBLIC_METHODS

        /// <summary>
        /// Needs Init to have run, because the coroutine uses _photonPeer.
        /// </summary>
        public void EstablishConnection() {
            StartCoroutine(EstablishConnectionCoroutine());
        }

        private IEnumerator EstablishConnectionCoroutine() {
            // Defers the work by one frame.
            yield return null;

            _masterServer = null;
            // Only PRODUCTION reads the master address from a remote file. Other types go straight
            // to the length check below and use MasterServerIP.
            if(NordeRen.Instance.server == Constants.Photon.ServerType.PRODUCTION) {
               string cdnFileURL = "https://cdn.example/config/version1221.txt";
               WWW www = new WWW(cdnFileURL);

               float timer = 0;
               bool isFailed = false;

               // For example, at 60 fps the loop gives up after about 300 frames, once the summed
               // time passes 5 seconds.
               while(!www.isDone) {
                   if(timer > CDN_FILE_TIME) {
                      isFailed = true;
                      break;
                   }

                  timer += Time.deltaTime;
                  yield return null;
               }

               if(isFailed) {
                  www.Dispose();
                  www = null;
               } else {
                  _masterServer = www.text;
               }  

               // Falls back when the download timed out, reported an error, or returned empty
               // text.
               if(www == null || !string.IsNullOrEmpty(www.error) || string.IsNullOrEmpty(_masterServer)) {
                  GameLogger.Log("Unable to retrieve master ip from CDN file: " + _masterServer, GameLogger.LogLevel.ERROR);
                  _masterServer = MasterServerIP;
               }
            }

            // Any address shorter than five characters, from any source, is replaced by the
            // fallback host.
            if(string.IsNullOrEmpty(_masterServer) || _masterServer.Length < 5) {
               _masterServer = MasterServerIP;
            } 

            // The master is always reached on port 4530, so the resulting address is
            // "<host>:4530".
            string ipPort = _masterServer + ":4530";
            _photonPeer.Connect(ipPort, "VersusServer");

            State = ConnectionState.CONNECTING_TO_MASTER;
        }

        /// <summary>
        /// Drops every pending operation callback, then reconnects with the last stored game server
        /// address. Returns false when that address is empty or Connect fails.
        /// </summary>
        public bool ReestablishConnectionWithGameServer() {
            _opCallbacks.Clear();
            if (ConnectToGameServer()) return true;
            return false;
        }

        /// <summary>
        /// Disconnecting triggers OnDisconnectedFromServer. If the state is CONNECTED_TO_MASTER,
        /// that handler connects to the new address. Otherwise the state becomes
        /// DISCONNECTED_FROM_GAME_SERVER and ReestablishConnectionWithGameServer must be called.
        /// </summary>
        public void SetNewGameServer(string hostName, string portName) {
            _gameServerIpPort = hostName + ":" + portName;
            DisconnectConnection();
        }

        public void DisconnectConnection() {
            if(_photonPeer != null) {
                _photonPeer.Disconnect();
            }
        }

        /// <summary>
        /// True only for PRODUCTION when the resolved master host is non-empty and differs from the
        /// TEST and LOCAL hosts of MasterServerIP. The PRODUCTION fallback host still counts as
        /// production.
        /// </summary>
        public bool IsProductionServer()
        {
            bool result = (NordeRen.Instance.server == Constants.Photon.ServerType.PRODUCTION &&
              !(string.IsNullOrEmpty(_masterServer) || _masterServer.Equals("master.example") || _masterServer.Equals("192.168.20.29")));
            return result;
        }

        private void OnApplicationQuit() {
            DisconnectConnection();
        }

        #region PHOTON_OPERATIONS

        private void InitPhotonOperations() {
            _ops = GetComponent<PhotonOperations> ();
            _ops.Init (_photonPeer);
        }

        #endregion
        #endregion

        #region PRIVATE_METHODS

        #region CONNECTION_HANDLING

        /// <summary>
        /// A Connect status in any other state is ignored.
        /// </summary>
        private void OnConnectedToServer() {
            switch (State)
            {
                case ConnectionState.CONNECTING_TO_MASTER:
                    OnConnectedToMaster();
                    break;
                case ConnectionState.CONNECTING_TO_GAME_SERVER:
                    OnConnectedToGameServer();
                    break;
            }
        }

        /// <summary>
        /// Leaving the master is the normal step toward the game server, so it chains straight into
        /// ConnectToGameServer. Any other disconnect is treated as losing the game server.
        /// </summary>
        private void OnDisconnectedFromServer() {
            switch (State)
            {
                case ConnectionState.CONNECTED_TO_MASTER:
                    State = ConnectionState.DISCONNECTED_FROM_MASTER;                   
                    if (!ConnectToGameServer())
                        GameLogger.Log("Unable to connect to Game Server!" + _gameServerIpPort, GameLogger.LogLevel.VERBOSE);
                    break;
                default:
                    State = ConnectionState.DISCONNECTED_FROM_GAME_SERVER;
                    break;
            }
        }

        /// <summary>
        /// With an empty address it disconnects instead and leaves State unchanged. It returns the
        /// peer's Connect result.
        /// </summary>
        private bool ConnectToGameServer() {
            GameLogger.Log("CONNECT TO GAME SERVER! " + _gameServerIpPort, GameLogger.LogLevel.VERBOSE);

            bool result = false;
            if (!string.IsNullOrEmpty(_gameServerIpPort))
            {
                result = _photonPeer.Connect(_gameServerIpPort, "VersusServer");
                // Set even when Connect returned false, so a later Connect status is read as a
                // game server connection.
                State = ConnectionState.CONNECTING_TO_GAME_SERVER;
            }
            else {
                GameLogger.Log("Unable to connect to game server! Address is empty!", GameLogger.LogLevel.VERBOSE);
                _photonPeer.Disconnect();
            }

            if (!result) {
                GameLogger.Log("Unable to connect to game server! " + _gameServerIpPort, GameLogger.LogLevel.VERBOSE);
            }

            return result;
        }

        #region ON_CONNECTED_TO_MASTER



        /// <summary>
        /// Asks for the game version first. The server address is requested only after the version
        /// matches.
        /// </summary>
        private void OnConnectedToMaster() {
            State = ConnectionState.CONNECTED_TO_MASTER;
            OPS.GetGameVersion(OnGameVersionRecieved);
        }

        /// <summary>
        /// An error response, or a response without a Version parameter, does nothing, so the peer
        /// stays on the master.
        /// </summary>
        private void OnGameVersionRecieved(OperationResponse response, bool error) {
            if (error) { 
                //Error in GameVersion response
                return;
            }

            if (response.Parameters.ContainsKey((byte)ParameterCode.Version)) { 
                //If OK, Proceed to connect to Game Server
                int version = (int)response.Parameters[(byte)ParameterCode.Version];

                // On a mismatch the user sees an outdated-version panel whose button goes to the
                // store, and a web page opens after 3 seconds.
                if (version == TypeDefs.Utils.Constants.VERSION_CODE)
                    OPS.GetGameServerInfo (OnGetGameServerInfo);
                else
                {
                  VUI.Instance.ShowErrorPanel(VLocale.Instance.Text("SID_OLD_VERSION"), VLocale.Instance.Text("SID_OK"), NordeRen.Instance.GoToStore);
                  StartCoroutine(OpenUrlPageWithDelay("http://site.example", 3f));
                }
            }
        }

        /// <summary>
        /// Stops quietly if the URL does not parse. On mobile it uses an in-app browser with a
        /// localized title, and elsewhere the system browser.
        /// </summary>
        private IEnumerator OpenUrlPageWithDelay(string pageUrl, float delayBeforeSec)
        {
            Uri uriResult;
            var result = Uri.TryCreate(pageUrl, UriKind.RelativeOrAbsolute, out uriResult);
            if (!result)
                yield break;

            if (delayBeforeSec > 0)
                yield return new WaitForSeconds(delayBeforeSec);

            if (Application.isMobilePlatform)
            {
              InAppBrowser.DisplayOptions options = new InAppBrowser.DisplayOptions();
              options.displayURLAsPageTitle = false;
              options.pageTitle = VLocale.Instance.Text("SID_BROWSER_TITLE");
              InAppBrowser.OpenURL(pageUrl, options);
            }
            else
            {
                Application.OpenURL(pageUrl);
            }
        }

        /// <summary>
        /// On success it stores the game server address and disconnects from the master.
        /// OnDisconnectedFromServer then sees CONNECTED_TO_MASTER and connects to that address.
        /// </summary>
        private void OnGetGameServerInfo(OperationResponse response, bool error) {
            if (error) {
                //Error in getGameServerInfo response
                return;
            }

            byte isServerAvailableKey = (byte)ParameterCode.IsServerAvailable;
            byte unavailableReasonKey = (byte)ParameterCode.ServerUnavailableReason;
            // A response without the availability flag is ignored.
            if (response.Parameters.ContainsKey(isServerAvailableKey)) {
                bool serverIsAvailable = (bool)response.Parameters[isServerAvailableKey];
                if (serverIsAvailable)
                {
                    string hostName = string.Empty;
                    string portName = string.Empty;

                    byte serverAddressKey = (byte)ParameterCode.ServerAddress;
                    byte serverPortKey = (byte)ParameterCode.GameServerPort;

                    if (response.Parameters.ContainsKey(serverAddressKey)) {
                        hostName = response.Parameters[serverAddressKey].ToString();
                    }

                    if (response.Parameters.ContainsKey(serverPortKey)) {
                        portName = response.Parameters[serverPortKey].ToString();
                    }

                    // Both host and port must be present. Otherwise the peer disconnects and keeps
                    // any earlier _gameServerIpPort.
                    if (string.IsNullOrEmpty(hostName) || string.IsNullOrEmpty(portName)) {
                        GameLogger.Log("Unable to fetch game server address!", GameLogger.LogLevel.VERBOSE);
                        _photonPeer.Disconnect();
                    } else
                    {
                        if (hostName.Equals("127.0.0.1", StringComparison.Ordinal))
                        {
                            hostName = MasterServerIP;
                        }

                        _gameServerIpPort = hostName + ":" + portName;
                        _photonPeer.Disconnect();
                    }
                } else
                {
                    // The no-servers panel and the web page appear only if a LoadingSlider exists
                    // in the scene.
                    if (response.Parameters.ContainsKey(unavailableReasonKey))
                    {
                        LoadingSlider loadingSlider = FindObjectOfType<LoadingSlider>();
                        if (loadingSlider != null)
                        {
                            loadingSlider.SetNoServersPanelActive();
                            StartCoroutine(OpenUrlPageWithDelay("http://site.example", 3f));
                        }
                    } else
                    {
                        GameLogger.Log("No ServerUnavailableReason key in response!", GameLogger.LogLevel.ERROR);
                    }
                }

            }
        }

        #endregion

        private void OnConnectedToGameServer() {
            State = ConnectionState.CONNECTED_TO_GAME_SERVER;
        }

        #endregion

        #region CALLBACKS_AND_EVANTS

        private void InitCallbacks() {
            _opCallbacks = new Dictionary<byte, PhotonOperations.OnOpResponse> ();
            _eventCallbacks = new Dictionary<byte, List<OnGameEvent>>();
        }

        /// <summary>
        /// True while a callback for this operation is still waiting for its response.
        /// </summary>
        public bool OpDuplicates(OperationCode opCode)
        {
            return _opCallbacks.ContainsKey((byte)opCode);
        }

        /// <summary>
        /// A second registration for the same operation replaces the first callback and logs an
        /// error, so the earlier caller never gets its response.
        /// </summary>
        public void AddOpCallback(OperationCode operation, PhotonOperations.OnOpResponse callback) {
            // Only starts a countdown if none is running, so the timeout is measured from the
            // oldest unanswered operation.
            RestartTimer();
            _opCallb = operation.ToString();

            var key = (byte)operation;
            if (_opCallbacks.ContainsKey(key))
            {
                GameLogger.Log("ERROR! The same operation already in process...    " + operation.ToString(), GameLogger.LogLevel.ERROR);
                _opCallbacks[key] = callback;
            }
            else _opCallbacks.Add(key, callback);
        }

        /// <summary>
        /// Removes the entry only if it still holds this exact delegate, so a callback replaced by
        /// a later registration is left in place.
        /// </summary>
        public void RemoveOpCallback(OperationCode operation, PhotonOperations.OnOpResponse callback) {
            var key = (byte)operation;
            if (_opCallbacks.ContainsKey(key))
            {
                if ((_opCallbacks[key] == callback)) _opCallbacks.Remove(key);
                else GameLogger.Log("Error while trying to remove callback! " + _opCallbacks[key] + "  !=  " + callback, GameLogger.LogLevel.VERBOSE);
            }
        }

        /// <summary>
        /// Adding the same delegate twice for one event is refused and logged, so each handler runs
        /// once per event.
        /// </summary>
        public void AddEventCallback(EventCode eCode, OnGameEvent callback) {
            var key = (byte)eCode;
            if (_eventCallbacks.ContainsKey(key))
            {
                if (!_eventCallbacks[key].Contains(callback))
                    _eventCallbacks[key].Add(callback);
                else GameLogger.Log("Already registered the same callback! " + eCode, GameLogger.LogLevel.ERROR);
            }
            else
            {
                _eventCallbacks.Add(key, new List<OnGameEvent>() { callback });
            }

        }

        /// <summary>
        /// Logs, and changes nothing, when the event has no list or the delegate is not in it.
        /// </summary>
        public void RemoveEventCallback(EventCode eCode, OnGameEvent callback) {
            var key = (byte)eCode;
            if (_eventCallbacks.ContainsKey(key))
            {
                if (!_eventCallbacks[key].Remove(callback)) GameLogger.Log("Unable to remove callback from list!", GameLogger.LogLevel.VERBOSE);
            }
            else GameLogger.Log("Unable ro remove Event callback! Event: " + eCode, GameLogger.LogLevel.VERBOSE);
        }

        #endregion

        #endregion

        #region INTERFACE_IMPLEMENTATION

        public void DebugReturn(DebugLevel level, string message) {
            GameLogger.Log("Debug return " + message, GameLogger.LogLevel.WARNING);
        }

        /// <summary>
        /// Any response stops the timer, even if other operations are still pending. The callback
        /// runs before it is removed.
        /// </summary>
        public void OnOperationResponse(OperationResponse operationResponse) {
            StopTimerCoroutine();

            bool error = HandleResponseError(operationResponse);
            byte opCode = operationResponse.OperationCode;

            // A response with no registered callback is dropped.
            if (_opCallbacks.ContainsKey(opCode)) {
                _opCallbacks[opCode].Invoke(operationResponse, error);
                _opCallbacks.Remove(opCode);
            }

        }

        /// <summary>
        /// Only Connect and Disconnect move the connection state. Timeout and server-side
        /// disconnects are only logged here.
        /// </summary>
        public void OnStatusChanged(StatusCode statusCode) {
            switch (statusCode) {
                case StatusCode.Connect:
                    GameLogger.Log("Connected to server!", GameLogger.LogLevel.WARNING);
                    OnConnectedToServer ();
                    break;
                case StatusCode.Disconnect :
                    GameLogger.Log("Disconnected from server!", GameLogger.LogLevel.WARNING);
                    OnDisconnectedFromServer ();
                    break;
                case StatusCode.TimeoutDisconnect:
                    GameLogger.Log("TimeoutDisconnected from server!", GameLogger.LogLevel.WARNING);
                    break;
                case StatusCode.DisconnectByServer:
                    GameLogger.Log("DisconnectByServer from server!", GameLogger.LogLevel.WARNING);
                    break;
                case StatusCode.DisconnectByServerUserLimit:
                    GameLogger.Log("DisconnectByServerUserLimit from server!", GameLogger.LogLevel.WARNING);
                    break;
                case StatusCode.DisconnectByServerLogic:
                    GameLogger.Log("DisconnectByServerLogic from server!", GameLogger.LogLevel.WARNING);
                    break;
                case StatusCode.EncryptionEstablished:
                    
                    break;
                case StatusCode.EncryptionFailedToEstablish:
                    
                    break;
                default:
                    GameLogger.Log("Unknown status:" + statusCode.ToString(), GameLogger.LogLevel.WARNING);
                    break;
            }
        }

        /// <summary>
        /// Handlers run in registration order. Null entries are skipped.
        /// </summary>
        public void OnEvent(EventData eventData) {
            if(_eventCallbacks != null && eventData != null) {
                if(_eventCallbacks.ContainsKey(eventData.Code)) {
                    List<OnGameEvent> callbacksList = _eventCallbacks[eventData.Code];
                    if(callbacksList != null) {
                        for(int i = 0; i < callbacksList.Count; i++) {
                            if(callbacksList[i] != null) {
                                callbacksList[i].Invoke((EventCode)eventData.Code, eventData.Parameters);
                            }
                        }
                    }
                }
                // Logs the code of every non-null event, whether or not any handler is registered
                // for it.
                GameLogger.Log(((EventCode)eventData.Code).ToString(), GameLogger.LogLevel.WARNING);
            }
        }

        #endregion

        #region ERROR_HANDLING
        /// <summary>
        /// A response counts as an error only when it carries a DebugMessage parameter. Its return
        /// code is not checked.
        /// </summary>
        private bool HandleResponseError(OperationResponse response) 
        {
            byte messageKey = (byte)ParameterCode.DebugMessage;
            if (response.Parameters.ContainsKey(messageKey)) 
            {
                GameLogger.Log(response.Parameters[messageKey].ToString(), GameLogger.LogLevel.ERROR);
                return true;
            }
            return false;

        }

        /// <summary>
        /// The yield delays counting by one frame. The loop then waits in 0.1-second steps until
        /// the 1.5 seconds are used up, about fifteen steps, or until StopTimerCoroutine clears the
        /// flag.
        /// </summary>
        private IEnumerator TimerCoroutine() 
        {
            _timerIsRunning = true;

            yield return null;

            float time = _timerTimeout;
            while(time > 0 && _timerIsRunning) {
                time -= 0.1f;
                yield return new WaitForSeconds(0.1f); 
            }

            // If still running after the countdown, it logs the last registered operation and
            // shows the Wi-Fi icon. The flag stays set, so RestartTimer starts no new countdown
            // until a response arrives.
            if (_timerIsRunning) {
                GameLogger.Log(_opCallb, GameLogger.LogLevel.ERROR);
                VUI.Instance.ShowWiFiIcon(true);
            } 
        }

        private void RestartTimer() {
            if (_timerIsRunning) return;
            StopTimerCoroutine();
            _timerCoroutine = StartCoroutine(TimerCoroutine());
        }

        /// <summary>
        /// Also hides the Wi-Fi icon, so any response clears a timeout warning.
        /// </summary>
        private void StopTimerCoroutine() {
            if (_timerCoroutine != null) {
                StopCoroutine (_timerCoroutine);
                _timerCoroutine = null;
            }
            _timerIsRunning = false;
            VUI.Instance.ShowWiFiIcon(false);
        }

        #endregion

    }
}
