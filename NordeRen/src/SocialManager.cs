/*
 * Keeps one social-network component and a set of server friend, challenge and chat operations
 * behind a singleton, so callers go through guarded wrappers. Init picks the component from the
 * platform and network type: it is a MobileFBManager for FB on iOS, Android or an editor, and null
 * otherwise. Each wrapper checks for a component or a login before forwarding. Login, logout and
 * startup raise socNetworkChangedEvent, and ChangeSocNetwork does so through StartUp. Server
 * replies are decoded from fixed parameter keys and passed on through events or bool callbacks.
 * Friend invites pushed by the server show a panel at once in the Main scene and are otherwise
 * queued until Main loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using TypeDefs.Codes;
using TypeDefs.General;
using TypeDefs.Resources;
using TypeDefs.Social;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace NordeRen
{
    public class SocialManager : AMonoSingleton<SocialManager>
    {
        /// <summary>
        /// Network type requested when Init creates the first component.
        /// </summary>
        public static readonly SocNetworkType STARTING_SOC_NETWORK = SocNetworkType.FB;

        /// <summary>
        /// Null when the platform or type has no component; the guards below rely on that.
        /// </summary>
        private ISocialNetwork _socialNetwork;
        /// <summary>
        /// Saved by StartUp so ChangeSocNetwork can restart the new network with the same version
        /// value.
        /// </summary>
        private string _gameVersion;

        public event UnityAction<SocNetworkType, bool> socNetworkChangedEvent;
        public event UnityAction<string> shareEvent;
        public event UnityAction<UserInfo> friendAddedEvent;
        public event UnityAction<UserInfoCollection> getFriendListServEvent;
        public event UnityAction<PersonalMessageCollection> onGetPersonalMessagesEvent;

        public SocUserInfo UserInfo
        {
            get
            {
                if (IsSocialNetworkNotNull())
                    return _socialNetwork.UserInfo;
                return null;
            }
        }

        public bool IsInitialised
        {
            get
            {
                if (IsSocialNetworkNotNull())
                    return _socialNetwork.IsInitialised;
                return false;
            }
        }

        public bool IsLoggedIn
        {
            get
            {
                if (IsSocialNetworkNotNull())
                    return _socialNetwork.IsLoggedIn;
                return false;
            }
        }

        public string CurrentAccessToken
        {
            get
            {
                if (IsSocialNetworkNotNull())
                    return _socialNetwork.CurrentAccessToken;
                return null;
            }
        }

        public SocNetworkType CurrentSocNetworkType
        {
            get
            {
                // Reports NONE while logged out even if a component exists, so listeners see NONE
                // after a logout.
                SocNetworkType type = GetSocNetworkComponentType();
                if (type != SocNetworkType.NONE && IsLoggedIn)
                    return type;
                return SocNetworkType.NONE;
            }
        }

        /// <summary>
        /// Holds invites received outside the Main scene. Only this class reads the list, while
        /// other code may replace or clear it.
        /// </summary>
        public List<UserInfo> NewFriendshipInvites { private get; set; }

        private void Start()
        {
            // Removed again in OnDestroy so the callback does not outlive this object.
            AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.AddFriend, OnGameEvent);
        }

        private void OnDestroy()
        {
            // Undoes the subscription made in Init.
            SceneManager.sceneLoaded -= SceneLoaded;
            // Checks Exist so teardown skips the removal when no server instance is present.
            if (AMonoSingleton<VServer>.Exist)
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.AddFriend, OnGameEvent);
        }

        private void SceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Pending invites are shown 0.3 s after Main loads. The list stays set until a panel
            // answer clears it.
            if (scene.name.Equals("Main") && NewFriendshipInvites != null && NewFriendshipInvites.Count > 0)
                StartCoroutine(ShowFriendshipRequestPanels(0.3f, NewFriendshipInvites));
        }

        protected override void Init()
        {
            base.Init();
            DDOnLoad.Add(gameObject);
            // May set _socialNetwork to null on other platforms, which turns most wrappers below
            // into no-ops.
            _socialNetwork = AddSocialNetworkComponent(Application.platform, STARTING_SOC_NETWORK);
            SceneManager.sceneLoaded += SceneLoaded;
        }

        public void StartUp(UnityAction<SocUserInfo> callback, string gameVersionParam = null, Canvas canvas = null)
        {
            _gameVersion = gameVersionParam;
            // Without an initialised component the callback still runs, with null, so callers get
            // an answer in that case too.
            if (IsSocialNetworkNotNull() && IsInitialised)
            {
                _socialNetwork.StartUp(socUserInfo =>
                {
                    if (callback != null)
                        callback.Invoke(socUserInfo);
                    // Raised after the caller's callback, reporting the type and login state as
                    // they stand after startup.
                    if (socNetworkChangedEvent != null)
                        socNetworkChangedEvent.Invoke(CurrentSocNetworkType, IsLoggedIn);
                }, canvas, gameVersionParam);
            }
            else if (callback != null)
            {
                callback.Invoke(null);
            }
        }

        public bool InitSocNetwork(UnityAction<bool> callback)
        {
            if (IsSocialNetworkNotNull())
            {
                // Initialisation runs only on mobile or in the editor. When false is returned, the
                // callback is not called here.
                if (Application.isMobilePlatform || Application.isEditor)
                {
                    _socialNetwork.Init(callback);
                    return true;
                }
            }
            return false;
        }

        public void Login(UnityAction<bool> callback)
        {
            // When no initialised component exists nothing happens, and the callback is not
            // invoked.
            if (IsSocialNetworkNotNull() && IsInitialised)
            {
                _socialNetwork.Login(success =>
                {
                    if (callback != null)
                        callback.Invoke(success);
                    if (socNetworkChangedEvent != null)
                        socNetworkChangedEvent.Invoke(CurrentSocNetworkType, IsLoggedIn);
                    if (AMonoSingleton<VAnalytics>.Exist)
                        AMonoSingleton<VAnalytics>.Instance.FBAction(true);
                });
            }
        }

        public void Logout()
        {
            if (IsSocialNetworkNotNull() && IsLoggedIn)
            {
                _socialNetwork.Logout();
                // Passes false directly. The type is read after Logout, so it comes out as NONE
                // once the component reports logged out.
                if (socNetworkChangedEvent != null)
                    socNetworkChangedEvent.Invoke(CurrentSocNetworkType, false);
                if (AMonoSingleton<VAnalytics>.Exist)
                    AMonoSingleton<VAnalytics>.Instance.FBAction(false);
            }
        }

        public void GetCurrentUser(UnityAction<SocUserInfo> callback)
        {
            // IsLoggedIn is false when no component exists, so this check also guards the null
            // field. A logged-out call never invokes the callback.
            if (IsLoggedIn)
                _socialNetwork.GetCurrentUser(callback);
        }

        public void OpenInviteDialog(UnityAction<string> inviteCallback)
        {
            if (IsSocialNetworkNotNull() && IsLoggedIn)
                _socialNetwork.OpenInviteDialog(inviteCallback);
        }

        public void ChangeSocNetwork(SocNetworkType newSocNetworkType, UnityAction<SocUserInfo> callback)
        {
            // Switching is limited to mobile and the editor, matching InitSocNetwork.
            if (!Application.isMobilePlatform && !Application.isEditor)
                return;

            // If the same network is already initialised, it is only restarted when logged out,
            // and the method returns without recreating anything.
            if (IsSocialNetworkNotNull() && GetSocNetworkComponentType() == newSocNetworkType && _socialNetwork.IsInitialised)
            {
                if (!_socialNetwork.IsLoggedIn)
                {
                    StartUp(playerInfo =>
                    {
                        if (callback != null)
                            callback.Invoke(playerInfo);
                    }, _gameVersion, null);
                }
                return;
            }

            // The old component is logged out and destroyed before the replacement is added to the
            // same GameObject.
            if (_socialNetwork != null)
            {
                if (_socialNetwork.IsLoggedIn)
                    _socialNetwork.Logout();
                Destroy(_socialNetwork as MonoBehaviour);
                _socialNetwork = null;
            }

            // Returns null for any type but FB on a supported platform. InitSocNetwork then
            // returns false and the callback never runs.
            _socialNetwork = AddSocialNetworkComponent(Application.platform, newSocNetworkType);
            // StartUp is chained from the init callback because it does nothing but report null
            // until IsInitialised is true.
            InitSocNetwork(success =>
            {
                if (!success)
                    return;
                StartUp(playerInfo =>
                {
                    if (callback != null)
                        callback.Invoke(playerInfo);
                }, _gameVersion, null);
            });
        }

        public void GetUsersInfo(string[] uids, string[] fields, bool isEmptyPictures, UnityAction<List<SocUserInfo>> callback)
        {
            if (IsLoggedIn)
                _socialNetwork.GetUsersInfo(uids, fields, isEmptyPictures, callback);
        }

        public void GetAllFriends(UnityAction<string> callback)
        {
            if (IsLoggedIn)
                _socialNetwork.GetAllFriends(callback);
        }

        public void GetAppUsers(UnityAction<string[]> callback)
        {
            if (IsLoggedIn)
                _socialNetwork.GetAppUsers(callback);
        }

        public void GetAppUsersFriends(UnityAction<List<SocUserInfo>> callback)
        {
            if (IsLoggedIn)
                _socialNetwork.GetAppUsersFriends(callback);
        }

        public void OpenGiftDialog(UnityAction<string, bool, string[]> callback, string message, bool isSendToMax = false, List<string> selectedPeople = null)
        {
            if (IsLoggedIn)
                _socialNetwork.SendGift(callback, message, isSendToMax, selectedPeople);
        }

        public void OpenPublishDialog(string descriptionText, string imageURL, string textOverImageInOK, string markImageInOK, string captionText, string markCaptionInOK, string linkURLInFB = null, string titleInFB = null, string mediaSourceURLInFB = null)
        {
            if (!IsLoggedIn)
                return;

            // The network type picks which arguments are forwarded: OK gets the image text and
            // mark fields, and FB gets link, title, description and image. Any other type does
            // nothing.
            if (CurrentSocNetworkType == SocNetworkType.OK)
                _socialNetwork.OpenPublishDialog(OnShare, descriptionText, imageURL, textOverImageInOK, markImageInOK, captionText, markCaptionInOK);
            else if (CurrentSocNetworkType == SocNetworkType.FB)
                _socialNetwork.OpenPublishDialog(OnShare, linkURLInFB, titleInFB, descriptionText, imageURL);
        }

        public void OpenGroupPage()
        {
            if (IsLoggedIn)
                _socialNetwork.OpenGroupPage();
        }

        public void MakePayment(string name, string description, string code, int price)
        {
            if (IsLoggedIn)
                _socialNetwork.MakePayment(name, description, code, price);
        }

        public void ReportInAppPurchase(UnityAction<string, string> callback, string transactionID, float amount, string currency)
        {
            if (IsLoggedIn)
                _socialNetwork.ReportInAppPurchase(callback, transactionID, amount, currency);
        }

        public void GetOkStartupMethod(UnityAction<string, string> callback)
        {
            // Needs only a component, not a login.
            if (IsSocialNetworkNotNull())
                _socialNetwork.GetStartupMethod(callback);
        }

        public void GetFriendListServ()
        {
            // The result arrives through getFriendListServEvent rather than through a callback.
            AMonoSingleton<VServer>.Instance.OPS.GetFriendList(OnFriendListResponse);
        }

        public void AddFriendServ(long friendID, UnityAction<bool> callback)
        {
            // Server replies are reduced to a bool by OnBoolResultResponse.
            AMonoSingleton<VServer>.Instance.OPS.AddFriend(friendID, (response, error) => OnBoolResultResponse(response, error, callback));
        }

        public void RemoveFriendServ(long friendID, UnityAction<bool> callback)
        {
            AMonoSingleton<VServer>.Instance.OPS.RemoveFriend(friendID, (response, error) => OnBoolResultResponse(response, error, callback));
        }

        public void ConfirmFriendInviteServ(long friendID, PhotonOperations.OnOpResponse callback)
        {
            // Unlike the other friend operations, this one hands the caller the raw server
            // response.
            AMonoSingleton<VServer>.Instance.OPS.ConfirmFriendInvite(friendID, callback);
        }

        public void RejectFriendInviteServ(long friendID, UnityAction<bool> callback)
        {
            AMonoSingleton<VServer>.Instance.OPS.RejectFriendInvite(friendID, (response, error) => OnBoolResultResponse(response, error, callback));
        }

        public void SendChallengeInvitation(long friendID, UnityAction<bool> callback)
        {
            AMonoSingleton<VServer>.Instance.OPS.SendChallengeInvite(friendID, (response, error) => OnBoolResultResponse(response, error, callback));
        }

        public void CancelChallengeInvitation(UnityAction<bool> callback)
        {
            AMonoSingleton<VServer>.Instance.OPS.RejectFriendChallenge((response, error) => OnBoolResultResponse(response, error, callback));
        }

        private void OnFriendListResponse(OperationResponse response, bool error)
        {
            // On error no event is raised, so listeners hear nothing for a failed request.
            if (error)
                return;

            UserInfoCollection friends = null;
            byte friendsKey = 23;
            // A reply without key 23 still raises the event, with null.
            if (response.Parameters.ContainsKey(friendsKey))
                friends = Serializable<UserInfoCollection>.FromByteArray((byte[])response.Parameters[friendsKey]);

            if (getFriendListServEvent != null)
                getFriendListServEvent.Invoke(friends);
        }

        private void OnBoolResultResponse(OperationResponse response, bool error, UnityAction<bool> callback)
        {
            // On error the callback is not invoked, and a reply without key 11 yields false.
            if (error)
                return;

            bool result = false;
            byte resultKey = 11;
            if (response.Parameters.ContainsKey(resultKey))
                result = (bool)response.Parameters[resultKey];

            if (callback != null)
                callback.Invoke(result);
        }

        /// <summary>
        /// Merges resAdd into the first entry of the same type by adding counts, or else appends a
        /// new Resource with the same type, count and maxCount. Example: a list holding type A with
        /// count 3 becomes count 5 after adding A with 2.
        /// </summary>
        private void AddResToList(Resource resAdd, List<Resource> toResList)
        {
            foreach (Resource res in toResList)
            {
                if (res.type == resAdd.type)
                {
                    res.count += resAdd.count;
                    return;
                }
            }
            toResList.Add(new Resource(resAdd.type, resAdd.count, resAdd.maxCount));
        }

        private void OnShare(string postId)
        {
            if (shareEvent != null)
                shareEvent.Invoke(postId);
        }

        private IEnumerator ShowFriendshipRequestPanels(float timeBeforeSec, List<UserInfo> friendInfoList)
        {
            // A zero or negative delay shows the panels without waiting.
            if (timeBeforeSec > 0f)
                yield return new WaitForSeconds(timeBeforeSec);

            foreach (UserInfo friendInfo in friendInfoList)
            {
                // All panels are requested in one pass, and each answer goes to
                // OnFriendshipRequestPanelClick.
                AMonoSingleton<VUI>.Instance.ShowAcceptRequestPanel(friendInfo.UserID, friendInfo.Name, AMonoSingleton<VLocale>.Instance.Text("SID_FRREQ_TEXT"), OnFriendshipRequestPanelClick, false, false);
            }
        }

        private ISocialNetwork AddSocialNetworkComponent(RuntimePlatform currentRuntimePlatform, SocNetworkType socNetworkType)
        {
            // Only FB on iOS, Android or an editor gets a component; every other combination
            // returns null.
            if (currentRuntimePlatform == RuntimePlatform.IPhonePlayer
                || currentRuntimePlatform == RuntimePlatform.Android
                || currentRuntimePlatform == RuntimePlatform.WindowsEditor
                || currentRuntimePlatform == RuntimePlatform.OSXEditor
                || currentRuntimePlatform == RuntimePlatform.LinuxEditor)
            {
                if (socNetworkType == SocNetworkType.FB)
                    return gameObject.AddComponent<MobileFBManager>();
            }
            return null;
        }

        private bool IsSocialNetworkNotNull()
        {
            return _socialNetwork != null;
        }

        private SocNetworkType GetSocNetworkComponentType()
        {
            if (IsSocialNetworkNotNull())
            {
                // MobileFBManager is the only mapped type, so any other component reports NONE.
                if (_socialNetwork is MobileFBManager)
                    return SocNetworkType.FB;
                return SocNetworkType.NONE;
            }
            return SocNetworkType.NONE;
        }

        public static void OpenUrlPage(string url)
        {
            // WebGL builds open links through the page's OKAPIWrapper.openUrl JavaScript function,
            // and other platforms use Application.OpenURL.
            if (Application.platform == RuntimePlatform.WebGLPlayer)
                Application.ExternalCall("OKAPIWrapper.openUrl", url);
            else
                Application.OpenURL(url);
        }

        private void OnGameEvent(EventCode eCode, Dictionary<byte, object> parameters)
        {
            switch (eCode)
            {
                case EventCode.AddFriend:
                    ProcessAddFriendEvent(parameters);
                    break;
            }
        }

        private void ProcessAddFriendEvent(Dictionary<byte, object> parameters)
        {
            byte userIdKey = 43;
            byte userNameKey = 38;
            // The event is dropped unless both the user ID key and the name key are present.
            if (parameters.ContainsKey(userIdKey) && parameters.ContainsKey(userNameKey))
            {
                // The cast requires the ID value to be a boxed long.
                long userID = (long)parameters[userIdKey];
                string userName = string.Empty;
                if (parameters[userNameKey] != null)
                    userName = parameters[userNameKey].ToString();
                else
                    GameLogger.Log("User " + userID + " dont have name", GameLogger.LogLevel.VERBOSE);

                // In Main the panel opens now; elsewhere the invite is queued for SceneLoaded.
                if (SceneManager.GetActiveScene().name.Equals("Main"))
                {
                    AMonoSingleton<VUI>.Instance.ShowAcceptRequestPanel(userID, userName, AMonoSingleton<VLocale>.Instance.Text("SID_FRREQ_TEXT"), OnFriendshipRequestPanelClick, false, false);
                }
                else
                {
                    if (NewFriendshipInvites == null)
                        NewFriendshipInvites = new List<UserInfo>();
                    // Only the ID and name come from the event. The rest of UserInfo is filled
                    // with fixed defaults and the current time.
                    NewFriendshipInvites.Add(new UserInfo(userID, userName, null, 0, 0, false, DateTime.Now, false));
                }
            }
        }

        private void OnFriendshipRequestPanelClick(long userID, bool isAccepted)
        {
            if (isAccepted)
                ConfirmFriendInviteServ(userID, OnFriendAddedResponse);
            else
                RejectFriendInviteServ(userID, null);

            // Clears the whole queue after any single answer, so queued invites are not shown
            // again on the next Main load.
            NewFriendshipInvites = null;
        }

        private void OnFriendAddedResponse(OperationResponse response, bool error)
        {
            if (error)
                return;

            byte friendKey = 48;
            // Deserialization is skipped when nobody listens to friendAddedEvent.
            if (response.Parameters.ContainsKey(friendKey) && friendAddedEvent != null)
            {
                UserInfo friend = Serializable<UserInfo>.FromByteArray((byte[])response.Parameters[friendKey]);
                if (friend != null)
                    friendAddedEvent.Invoke(friend);
            }
        }

        public void ConnectToChatRoom(int leagueUID)
        {
            // Chat and message calls are forwarded without a reply handler, except
            // GetPersonalMessages.
            AMonoSingleton<VServer>.Instance.OPS.ConnectToChatRoom(leagueUID);
        }

        public void DisconnectFromChatRoom()
        {
            AMonoSingleton<VServer>.Instance.OPS.DisconnectFromChatRoom();
        }

        public void SendMessageToChatRoom(string message)
        {
            AMonoSingleton<VServer>.Instance.OPS.SendMessageToChatRoom(message);
        }

        public void SendPersonalMessage(long receiverUserID, string message)
        {
            AMonoSingleton<VServer>.Instance.OPS.SendPersonalMessage(receiverUserID, message);
        }

        public void DeletePersonalMessage(long msgID)
        {
            AMonoSingleton<VServer>.Instance.OPS.DeletePersonalMessage(msgID);
        }

        public void GetPersonalMessages()
        {
            AMonoSingleton<VServer>.Instance.OPS.GetPersonalMessages(OnGetPersonalMessagesResponse);
        }

        private void OnGetPersonalMessagesResponse(OperationResponse response, bool error)
        {
            if (error)
                return;

            PersonalMessageCollection messages = null;
            byte messagesKey = 50;
            // A missing key 50 raises the event with null, as in the friend list reply.
            if (response.Parameters.ContainsKey(messagesKey))
                messages = Serializable<PersonalMessageCollection>.FromByteArray((byte[])response.Parameters[messagesKey]);

            if (onGetPersonalMessagesEvent != null)
                onGetPersonalMessagesEvent.Invoke(messages);
        }
    }
}
