/*
 * Wraps the Facebook Unity SDK behind the ISocialNetwork interface. Init starts the SDK and logs
 * an app activation. StartUp logs the user in with public_profile and user_friends read
 * permissions when needed, then loads the current user through the Graph API. Query methods turn
 * Graph API result dictionaries into SocUserInfo lists or id arrays. The loaded user is cached in
 * userInfo, and the StartUp callback waits in onStartUpCallback until the login chain ends.
 * Interface members this SDK path does not support log a warning and, where they take a callback,
 * answer it with nulls straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Facebook.Unity;

namespace NordeRen
{
    /// <summary>
    /// The class manages facebook.
    /// </summary>
    public class MobileFBManager : MonoBehaviour, ISocialNetwork
    {
        private const string PUBLIC_PROFILE_PERMISSION = "public_profile";
        private const string USER_FRIENDS_PERMISSION = "user_friends";

        /// <summary>
        /// Replaced by GetCurrentUser each time the /me request returns; null until then.
        /// </summary>
        private SocUserInfo userInfo;

        /// <summary>
        /// Kept from StartUp until OnLoginResult uses it. A second StartUp before the first
        /// finishes replaces it, so both login results go to the latest callback.
        /// </summary>
        private UnityAction<SocUserInfo> onStartUpCallback;

        public event UnityAction<string> onPaymentMade;

        public bool IsInitialised { get { return FB.IsInitialized; } }
        public bool IsLoggedIn { get { return FB.IsLoggedIn; } }
        public SocUserInfo UserInfo { get { return userInfo; } }
        /// <summary>
        /// IsHavePermission treats CurrentAccessToken as possibly null and this property does not,
        /// so read it only after login.
        /// </summary>
        public string CurrentAccessToken { get { return AccessToken.CurrentAccessToken.TokenString; } }


        #region Start

        /// <summary>
        /// Unity calls this on pause and on resume. Each return to the foreground logs another app
        /// activation, but only once the SDK is initialised.
        /// </summary>
        private void OnApplicationPause(bool isPaused)
        {
            if (!isPaused)
            {
                ActivateApp();
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Logs the user in if needed and then loads the current user.
        /// </summary>
        public void StartUp(UnityAction<SocUserInfo> callback, Canvas canvas, string gameVersionParam)
        {
            onStartUpCallback = callback;

            // An existing session skips the login dialog and goes straight to loading the current
            // user.
            if (IsLoggedIn)
            {
                OnLoginResult(true);
            }
            else
            {
                Login(OnLoginResult);
            }
        }

        /// <summary>
        /// Initiates the mobile Facebook SDK. Subscribes to OnHideUnity event.
        /// </summary>
        public void Init(UnityAction<bool> callback)
        {
            // The first delegate runs when SDK initialisation completes. The callback receives
            // FB.IsInitialized, so a failed init reports false rather than skipping the callback.
            // OnHideUnity is handed to the SDK as its hide-Unity handler.
            FB.Init(() =>
            {
                ActivateApp();

                if (callback != null)
                {
                    callback.Invoke(IsInitialised);
                }
            }, OnHideUnity);
        }

        /// <summary>
        /// Login the user from the app. We request the user_friends permission
        /// </summary>
        public void Login(UnityAction<bool> callback)
        {
            // The callback gets the session state after the dialog, not the result object, so a
            // cancelled login and a failed login both arrive as false.
            FB.LogInWithReadPermissions(new List<string> { PUBLIC_PROFILE_PERMISSION, USER_FRIENDS_PERMISSION }, (result) =>
            {
                if (callback != null)
                {
                    callback.Invoke(IsLoggedIn);
                }
            });
        }

        public void GetCurrentUser(UnityAction<SocUserInfo> callback)
        {
            // The parsed user replaces userInfo without any check of result.Error; SocUserInfo is
            // built from whatever ResultDictionary holds.
            FB.API("/me?fields=id,name,picture", HttpMethod.POST, (result) =>
            {
                userInfo = new SocUserInfo(result.ResultDictionary);

                if (callback != null)
                {
                    callback.Invoke(userInfo);
                }
            });
        }

        /// <summary>
        /// Отлогиниться
        /// </summary>
        public void Logout()
        {
            FB.LogOut();
        }

        /// <summary>
        /// Gets the user info.
        /// </summary>
        /// <param name="uids">Facebook UID, not more then 50</param>
        public void GetUsersInfo(string[] uids, string[] fields, bool isEmptyPictures, UnityAction<List<SocUserInfo>> callback)
        {
            // With nowhere to report, no request is made.
            if (callback == null)
            {
                return;
            }

            // Empty input reports null, whereas a request whose response has no dictionary reports
            // an empty list.
            if (uids == null || uids.Length == 0)
            {
                callback.Invoke(null);

                return;
            }

            // Only the first 50 ids are sent. For example, 70 ids become ids 0 to 49, and the
            // other 20 get no result.
            if (uids.Length > 50)
            {
                uids = SubArray(uids, 0, 50);
            }

            string fieldsQuery = null;

            if (fields == null || fields.Length == 0)
            {
                fieldsQuery = "id,name,picture";
            }
            else
            {
                fieldsQuery = string.Join(",", fields);
            }

            // For example, uids {"1","2"} with no fields gives /?ids=1,2&fields=id,name,picture.
            // The response is keyed by id, so only its values are parsed.
            string query = "/?ids=" + string.Join(",", uids) + "&fields=" + fieldsQuery;

            FB.API(query, HttpMethod.GET, (result) =>
            {
                if (callback != null)
                {
                    List<SocUserInfo> list = ParseFBUserInfos(result.ResultDictionary != null ? result.ResultDictionary.Values : null);

                    callback.Invoke(list);
                }
            });
        }

        /// <summary>
        /// Unsupported here: logs a warning and answers the callback with null at once.
        /// </summary>
        public void CallApiMethod(string method, Dictionary<string, string> parameters, UnityAction<string> callback)
        {
            Debug.LogWarning("[MobileFBManager] CallApiMethod is not exists for Facebook");

            if (callback != null)
            {
                callback.Invoke(null);
            }
        }

        public void GetAllFriends(UnityAction<string> callback)
        {
            Debug.LogWarning("[MobileFBManager] GetAllFriends is not exists for Facebook");

            if (callback != null)
            {
                callback.Invoke(null);
            }
        }

        /// <summary>
        /// Gets the friends.
        /// </summary>
        public void GetAppUsers(UnityAction<string[]> callback)
        {
            if (callback == null)
            {
                return;
            }

            // The friend list comes under the response's data key, and only the uid of each parsed
            // entry is returned. A missing data key yields an empty array.
            FB.API("/me/friends", HttpMethod.GET, (result) =>
            {
                List<SocUserInfo> list = ParseFBUserInfos(GetDataCollection(result.ResultDictionary));
                string[] ids = GetIdsFromUserInfoList(list);

                callback.Invoke(ids);
            });
        }

        public void GetAppUsersFriends(UnityAction<List<SocUserInfo>> callback)
        {
            if (callback == null)
            {
                return;
            }

            string fields = "id,name,picture";
            // Same edge as GetAppUsers, but it asks for name and picture too and returns the full
            // SocUserInfo entries.
            string query = "/me/friends?fields=" + fields;

            FB.API(query, HttpMethod.GET, (result) =>
            {
                callback.Invoke(ParseFBUserInfos(GetDataCollection(result.ResultDictionary)));
            });
        }

        public void GetStartupMethod(UnityAction<string, string> callback)
        {
            Debug.LogWarning("[MobileFBManager] GetStartupMethod is not exists for Facebook");

            if (callback != null)
            {
                callback.Invoke(null, null);
            }
        }

        /// <summary>
        /// Only the warning is logged. No callback exists here, and onPaymentMade is not raised.
        /// </summary>
        public void MakePayment(string name, string description, string code, int price)
        {
            Debug.LogWarning("[MobileFBManager] MakePayment is not exists for Facebook");
        }

        public void OpenGroupPage()
        {
            Debug.LogWarning("[MobileFBManager] OpenGroupPage is not exists for Facebook");
        }

        /// <summary>
        /// Opens invite dialog to invite players to play
        /// </summary>
        public void OpenInviteDialog(UnityAction<string> inviteCallback)
        {
            // "user_to_user" - only those users that have the app installed as recipients.
            // "app_non_users" - only those users that don't have the app installed.
            // "app_users" - only those users that have the app installed.
            List<object> filtersListRestricted = new List<object> { "app_non_users" };

            // The app_non_users filter limits recipients to people without the app. The callback
            // gets the raw SDK response text only when the dialog was neither cancelled nor
            // errored; otherwise it gets null.
            FB.AppRequest(AMonoSingleton<VLocale>.Instance.Text("SID_INVITE_FB_MESSAGE"), null, filtersListRestricted, null, null, null, null, (result) =>
            {
                string resultString = null;
                if (!result.Cancelled && string.IsNullOrEmpty(result.Error))
                {
                    resultString = result.RawResult;
                }

                if (inviteCallback != null)
                {
                    inviteCallback.Invoke(resultString);
                }
            });
        }

        /// <summary>
        /// Opens the share dialog.
        /// </summary>
        /// <param name="callback">Callback function.</param>
        /// <param name="textAbovePicture">Text above the picture.</param>
        /// <param name="imageURL">Image to show in the feed. It shows to all users.</param>
        /// <param name="titleImage">Title for the image (bold text).</param>
        /// <param name="markImage">Image desctiption.</param>
        /// <param name="textLink">Text for the caption show along side the picture (right below the title).</param>
        /// <param name="markLink">Link description for the description.</param>
        public void OpenPublishDialog(UnityAction<string> callback, string textAbovePicture, string imageURL, string titleImage, string markImage, string textLink, string markLink)
        {
            Debug.LogWarning("[MobileFBManager] This OpenPublishDialog is not exists for Facebook");

            if (callback != null)
            {
                callback.Invoke(null);
            }
        }

        public void OpenPublishDialog(UnityAction<string> callback, string linkURL, string title, string description, string pictureURL)
        {
            Uri uri;
            // Only absolute http or https links are shared. Anything else is logged, and the
            // callback is never invoked.
            bool isValidURL = Uri.TryCreate(linkURL, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

            if (!isValidURL)
            {
                GameLogger.Log("linkURL for FB post is wrong.", GameLogger.LogLevel.ERROR);

                return;
            }

            Uri pictureUri;
            // The picture is optional. If pictureURL does not parse, pictureUri stays null and the
            // link is shared without it.
            Uri.TryCreate(pictureURL, UriKind.Absolute, out pictureUri);

            FB.ShareLink(new Uri(linkURL), title, description, pictureUri, (result) =>
            {
                if (callback != null)
                {
                    // An error and a cancel both report null; success reports the new post id.
                    if (!string.IsNullOrEmpty(result.Error) || result.Cancelled)
                    {
                        callback.Invoke(null);
                    }
                    else
                    {
                        callback.Invoke(result.PostId);
                    }
                }
            });
        }

        public void OpenSuggestDialog(UnityAction<string> callback, string message = null, params string[] selectedPeople)
        {
            Debug.LogWarning("[MobileFBManager] OpenSuggestDialog is not exists for Facebook");

            if (callback != null)
            {
                callback.Invoke(null);
            }
        }

        public void ReportInAppPurchase(UnityAction<string, string> callbackFunction, string transactionID, float amount, string currency)
        {
            Debug.LogWarning("[MobileFBManager] ReportInAppPurchase is not exists for Facebook");

            if (callbackFunction != null)
            {
                callbackFunction.Invoke(null, null);
            }
        }

        /// <summary>
        /// Отправить подарок
        /// </summary>
        /// <param name="callback">Сallback-function.</param>
        public void SendGift(UnityAction<string, bool, string[]> callback, string message = null, bool isSendToMax = false, List<string> selectedPeople = null)
        {
            // Three cases, in priority order. An explicit recipient list goes straight to the
            // request dialog. isSendToMax first fetches all friend ids through GetAppUsers.
            // Otherwise the dialog opens with no preset recipients.
            if (selectedPeople != null && selectedPeople.Count > 0)
            {
                OpenAppRequestDialog(callback, message, null, null, selectedPeople, string.Empty, AMonoSingleton<VLocale>.Instance.Text("SID_SOC_GIFTFBTITLE"));
            }
            else if (isSendToMax)
            {
                // The dialog opens only inside the friends callback. ids is empty if the friends
                // response had no data entry.
                GetAppUsers(new UnityAction<string[]>((string[] ids) =>
                {

                    OpenAppRequestDialog(callback, message,
                                          null,
                                          null,
                                          new List<string>(ids),
                                          string.Empty, AMonoSingleton<VLocale>.Instance.Text("SID_SOC_GIFTFBTITLE"));
                }));

            }
            else
            {
                OpenAppRequestDialog(callback, message,
                                     null,
                                     null,
                                     null,
                                     string.Empty, AMonoSingleton<VLocale>.Instance.Text("SID_SOC_GIFTFBTITLE"));
            }
        }
        #endregion
        #region - Сolback functions -

        /// <summary>
        /// Raises the hide unity event.
        /// </summary>
        /// <param name="isUnityShown">Если <c>true</c> unity shown.</param>
        private void OnHideUnity(bool isUnityShown)
        {
        }

        /// <summary>
        /// Вызывается при завершении процесса логина.
        /// </summary>
        /// <param name="success">Если <c>true</c> успешно.</param>
        private void OnLoginResult(bool success)
        {
            // Success loads the current user, and GetCurrentUser then hands it to
            // onStartUpCallback. Failure reports null directly.
            if (success)
            {
                GetCurrentUser(onStartUpCallback);
            }
            else
            {
                if (onStartUpCallback != null)
                {
                    onStartUpCallback.Invoke(null);
                }
            }
        }

        #endregion
        #region Private

        /// <summary>
        /// Открыть диалог запроса приложения.
        /// </summary>
        private void OpenAppRequestDialog(UnityAction<string, bool, string[]> callback, string message,
                                     OGActionType? actionType, string objectID,
                                     List<string> toPeople, string data = "", string title = "")
        {
            // Null or empty ids are removed from the caller's own list. Walking backwards keeps
            // RemoveAt from shifting entries not yet visited; for example, ["a","","b"] becomes
            // ["a","b"].
            if (toPeople != null)
            {
                for (int i = toPeople.Count - 1; i >= 0; i--)
                {
                    if (string.IsNullOrEmpty(toPeople[i]))
                    {
                        toPeople.RemoveAt(i);
                    }
                }
            }

            // With an action type, the overload taking an action and objectID is used. Without
            // one, the plain overload gets the same recipients, data and title.
            if (actionType != null)
            {
                FB.AppRequest(message, actionType.Value, objectID, toPeople, data, title, result =>
                {
                    if (callback != null)
                    {
                        string[] to = null;
                        // When result.To is null, the callback receives a null recipient array.
                        if (result.To != null)
                        {
                            to = result.To.ToArray();
                        }
                        callback.Invoke(result.Error, result.Cancelled, to);
                    }
                });

            }
            else
            {
                // Создадим диалог FB для отправки приглашения пользователю.
                FB.AppRequest(message, toPeople, null, null, null, data, title, result =>
                {
                    if (callback != null)
                    {
                        string[] to = null;
                        if (result.To != null)
                        {
                            to = result.To.ToArray();
                        }
                        callback.Invoke(result.Error, result.Cancelled, to);
                    }
                });
            }
        }

        /// <summary>
        /// The guard matters because OnApplicationPause can run before FB.Init completes.
        /// </summary>
        private void ActivateApp()
        {
            if (IsInitialised)
            {
                FB.ActivateApp();
            }
        }

        /// <summary>
        /// The caller must keep index + length within data, or Array.Copy throws.
        /// </summary>
        private T[] SubArray<T>(T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        private List<SocUserInfo> ParseFBUserInfos(ICollection<object> values)
        {
            List<SocUserInfo> result = new List<SocUserInfo>();

            if (values == null)
            {
                return result;
            }

            foreach (object obj in values)
            {
                // An entry that is not a dictionary reaches SocUserInfo as null through the as
                // cast.
                result.Add(new SocUserInfo(obj as IDictionary<string, object>));
            }

            return result;
        }

        /// <summary>
        /// Returns the response's data entry when it is a collection. A null dictionary, a missing
        /// key or a non-collection value all give null.
        /// </summary>
        private ICollection<object> GetDataCollection(IDictionary<string, object> dict)
        {
            object data = null;
            if (dict != null)
            {
                dict.TryGetValue("data", out data);
            }
            return data as ICollection<object>;
        }

        private string[] GetIdsFromUserInfoList(List<SocUserInfo> userInfoList)
        {
            string[] result = new string[userInfoList.Count];

            for (int i = 0; i < userInfoList.Count; i++)
            {
                result[i] = userInfoList[i].uid;
            }

            return result;
        }

        /// <summary>
        /// Linear search of the current token's granted permissions; returns false when there is no
        /// token.
        /// </summary>
        private bool IsHavePermission(string permissionToSearch)
        {
            AccessToken accessToken = AccessToken.CurrentAccessToken;
            if (accessToken == null)
            {
                return false;
            }

            IEnumerable<string> permissions = accessToken.Permissions;
            foreach (string perm in permissions)
            {
                if (perm == permissionToSearch)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion


    }
}
