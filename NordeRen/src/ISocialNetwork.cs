/*
 * Abstracts a social network behind callback-based methods: initialisation and login, user and
 * friend lookup, invite, publish and gift dialogs, raw API calls, payments and purchase reporting.
 * Results come back through UnityAction callbacks instead of return values, and completed payments
 * are announced through the onPaymentMade event.
 */
namespace NordeRen
{
  using System.Collections.Generic;
  using UnityEngine;
  using UnityEngine.Events;

  public interface ISocialNetwork
  {
    SocUserInfo UserInfo { get; }    // actual user info
    bool IsInitialised   { get; }    // initialized the plugin flag
    bool IsLoggedIn      { get; }    // logged in flag
    string CurrentAccessToken { get; }
    event UnityAction<string> onPaymentMade;

    // Callback - (is successful)
    void Init  (UnityAction<bool> callback);
    void Login (UnityAction<bool> callback);

    void StartUp(UnityAction<SocUserInfo> callback, Canvas canvas, string gameVersion);

    void Logout ();

    void GetCurrentUser(UnityAction<SocUserInfo> callback);
    /// <summary>
    /// The uids array picks which users to fetch and fields picks which profile fields; each
    /// implementer decides how to apply isEmptyPictures.
    /// </summary>
    void GetUsersInfo(string[] uids, string[] fields, bool isEmptyPictures, UnityAction<List<SocUserInfo>> callback);

    void GetAllFriends(UnityAction<string> callback);
    void GetAppUsers(UnityAction<string[]> callback);
    void GetAppUsersFriends(UnityAction<List<SocUserInfo>> callback);

    void OpenInviteDialog(UnityAction<string> inviteCallback);

    /// <summary>
    /// This overload takes caption, image and link text with marks, while the next one takes a link
    /// URL, title, description and picture URL.
    /// </summary>
    void OpenPublishDialog(UnityAction<string> callback, string textAbovePicture, string imageURL, string titleImage, string markImage, string textLink, string markLink);
    void OpenPublishDialog(UnityAction<string> callback, string linkURL, string title, string description, string pictureURL);
    void CallApiMethod(string method, Dictionary<string, string> parameters, UnityAction<string> callback);

    void OpenGroupPage();

    /// <summary>
    /// All optional parameters default to no message, no send-to-max and no preselected people.
    /// </summary>
    void SendGift(UnityAction<string, bool, string[]> callback, string message = null, bool isSendToMax = false, List<string> selectedPeople = null);

    void GetStartupMethod(UnityAction<string, string> callback);

    void MakePayment (string name, string description, string code, int price);

    void ReportInAppPurchase(UnityAction<string, string> callbackFunction, string transactionID, float amount, string currency);
  }
}
