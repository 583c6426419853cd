// Stands in for the Facebook SDK (Facebook.Unity): a sign-in service with no network. It initialises at
// once and is not logged in; a login attempt is reported cancelled unless the run names an account in the
// environment variable NORDEREN_FB_ACCOUNT, which then becomes the logged-in user id. Dialogs report
// cancelled, app events are dropped.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST }

    public enum OGActionType { }

    public interface IResult
    {
        bool Cancelled { get; }
        string Error { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IAppRequestResult : IResult
    {
        IEnumerable<string> To { get; }
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    internal sealed class Result : IAppRequestResult, IShareResult
    {
        public bool Cancelled { get; set; }
        public string Error { get; set; }
        public string RawResult { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public IEnumerable<string> To { get; set; }
        public string PostId { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; internal set; }

        public IEnumerable<string> Permissions { get; internal set; }

        internal string UserId;
    }

    public static class FB
    {
        private const string AccountVariable = "NORDEREN_FB_ACCOUNT";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { }

        /// <summary>Logs in as the account named by NORDEREN_FB_ACCOUNT; without one the attempt is cancelled.</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<IResult> callback)
        {
            string account = Environment.GetEnvironmentVariable(AccountVariable);
            Result result = new Result();
            if (string.IsNullOrEmpty(account))
            {
                result.Cancelled = true;
            }
            else
            {
                AccessToken.CurrentAccessToken = new AccessToken
                {
                    UserId = account,
                    TokenString = "token-" + account,
                    Permissions = new List<string>(permissions),
                };
            }
            callback?.Invoke(result);
        }

        public static void LogOut() => AccessToken.CurrentAccessToken = null;

        /// <summary>
        /// Answers from the sign-in alone: "/me" gives the logged-in id, a friends query an empty "data"
        /// list, anything else nothing; not logged in, it also carries an error.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IResult> callback)
        {
            Result result = new Result();
            if (query.Contains("friends"))
            {
                result.ResultDictionary["data"] = new List<object>();
            }
            else if (query.StartsWith("/me") && IsLoggedIn)
            {
                result.ResultDictionary["id"] = AccessToken.CurrentAccessToken.UserId;
            }
            if (!IsLoggedIn) result.Error = "Not logged in";
            callback?.Invoke(result);
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to,
            string data, string title, FacebookDelegate<IAppRequestResult> callback)
            => callback?.Invoke(new Result { Cancelled = true });

        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds,
            int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
            => callback?.Invoke(new Result { Cancelled = true });

        public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback)
            => callback?.Invoke(new Result { Cancelled = true });

        public static void LogAppEvent(string logEvent, float? valueToSum = null) { }

        public static void LogPurchase(float logPurchase, string currency) { }
    }
}
