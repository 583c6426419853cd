/*
 * Shows a ranked list of the player's friends fetched from the game server, with the player's own
 * row placed in a separate area. Init hides the content, shows a loader and sends one request. The
 * response handler deserializes the list, builds one row view per entry and reveals the content.
 * On mobile or in the editor, when the social login is active, it then asks the social manager for
 * the name and picture of every row that has a Facebook id and feeds each answer back to the
 * matching row. _viewsList keeps the built rows so that later enables can refresh their avatars.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using TypeDefs.General;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace NordeRen
{
    public class LeagueFriendsPage : BasePage
    {
        public Loader loader;
        public GameObject innerPart;

        public RatingEntryView ratingEntryViewPrefab;
        public Transform ratingListSpacerPrefab;
        public Transform myRatingPart;
        public Transform ratingsContainer;
        public Color oddColor;

        /// <summary>
        /// True only while a GetFriendsTop request is outstanding; together with _isInit it stops
        /// Init from sending a second request.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Rows in build order: the player's own row first, then one row per friend. Stays null
        /// until a response carries a list.
        /// </summary>
        private List<RatingEntryView> _viewsList;

        public override void Init()
        {
            // Returns early both after a load has completed and while a request is pending, so
            // repeated opens send at most one request at a time. After an error response _isInit
            // is still false, so the next Init retries.
            if (_isInit || _isLoading)
            {
                return;
            }

            innerPart.SetActive(false);

            loader.EnableLoader();
            _isLoading = true;
            AMonoSingleton<VServer>.Instance.OPS.GetFriendsTop(OnGetFriendsTopResponse);
        }

        private void OnEnable()
        {
            if (_viewsList == null)
            {
                return;
            }

            // fb avatars may be changed in options panel -> so need check updates
            // for not pure owned views
            foreach (RatingEntryView ratingView in _viewsList)
            {
                if (ratingView.IsNeedLoadFBImage)
                {
                    ratingView.LoadAvatar(null, true);
                }
            }
        }

        private void OnDestroy()
        {
            // The server singleton is checked with Exist before its Instance is used to remove
            // this page's handler.
            if (AMonoSingleton<VServer>.Exist)
            {
                AMonoSingleton<VServer>.Instance.RemoveOpCallback(TypeDefs.Codes.OperationCode.GetFriendsTop, OnGetFriendsTopResponse);
            }
        }

        private void OnGetFriendsTopResponse(OperationResponse response, bool error)
        {
            // On error only the loading flag is cleared: the loader stays visible, the content
            // stays hidden and _isInit stays false, so the next Init repeats the request.
            if (error)
            {
                _isLoading = false;
                return;
            }

            byte parameterCode = (byte)TypeDefs.Codes.ResponseParameterCode.FriendsTop;

            UserInfoCollection userInfoCollection = null;
            // The list arrives as a serialized byte array under the FriendsTop parameter; if that
            // parameter is absent the collection stays null.
            if (response.Parameters.ContainsKey(parameterCode))
            {
                userInfoCollection = Serializable<UserInfoCollection>.FromByteArray((byte[])response.Parameters[parameterCode]);
            }

            // The page counts as initialised even when no list came back, so a missing list is
            // logged but not requested again by Init.
            _isInit = true;
            _isLoading = false;

            if (userInfoCollection != null)
            {
                _viewsList = InitInner(userInfoCollection.collection);
            }
            else
            {
                GameLogger.Log("UserInfoCollection in OnGetFriendsTopResponse is NULL!", GameLogger.LogLevel.ERROR);
            }

            loader.gameObject.SetActive(false);
            innerPart.SetActive(true);

            // Social details are requested only on mobile platforms or in the editor, and only for
            // a logged-in social user.
            if (Application.isMobilePlatform || Application.isEditor)
            {
                if (AMonoSingleton<SocialManager>.Instance.IsLoggedIn)
                {
                    List<string> fbidsList = new List<string>();
                    if (_viewsList != null)
                    {
                        foreach (RatingEntryView view in _viewsList)
                        {
                            // Rows without a Facebook id get no loader and are left out of the
                            // request.
                            if (string.IsNullOrEmpty(view.FacebookID))
                            {
                                continue;
                            }

                            view.EnableLoader();
                            fbidsList.Add(view.FacebookID);
                        }
                    }

                    // The social request is skipped when no row has a Facebook id, so no row is
                    // left waiting on a callback that never comes.
                    if (fbidsList != null && fbidsList.Count > 0)
                    {
                        AMonoSingleton<SocialManager>.Instance.GetUsersInfo(fbidsList.ToArray(),
                                                                            new string[] { "id", "picture", "name" },
                                                                            false,
                                                                            OnGetUsersInfoResponse);
                    }
                }
            }
        }

        // UI fetch panels for not my users with such method
        // other in CB - GetOpponentInfo
        private void OnGetUsersInfoResponse(List<SocUserInfo> socUserInfoList)
        {
            // Each row with a Facebook id is given the entry whose uid equals that id, or null
            // when the response had no entry for it.
            foreach (RatingEntryView view in _viewsList)
            {
                if (view != null)
                {
                    if (!string.IsNullOrEmpty(view.FacebookID))
                    {
                        view.SetFBInfo(GetSocUserWithFBid(view.FacebookID, socUserInfoList), null);
                    }
                }
            }
        }

        private List<RatingEntryView> InitInner(List<UserInfo> friendsTopList)
        {
            List<RatingEntryView> allViewsList = new List<RatingEntryView>();
            // my profile
            UserInfo userInfoForRating = FindPlayer(AMonoSingleton<NordeRen>.Instance.User.Profile.ID, friendsTopList);
            // The player's own row goes under myRatingPart with index 0. FindPlayer returns null
            // when the player's profile ID is not in the list, and that null is passed on to the
            // row.
            RatingEntryView myRatingView = CreateRatingEntryView(0, userInfoForRating, myRatingPart);
            allViewsList.Add(myRatingView);

            // friends top
            int k = 1;
            // Friend rows keep server order and get index k + 1 with k starting at 1, so the first
            // friend gets index 2, the second 3, and so on.
            foreach (UserInfo userInfo in friendsTopList)
            {
                RatingEntryView ratingView = CreateRatingEntryView(k + 1, userInfo, ratingsContainer);
                allViewsList.Add(ratingView);
                k++;
            }

            return allViewsList;
        }

        private RatingEntryView CreateRatingEntryView(int index, UserInfo ratingUser, Transform parent)
        {
            // Instantiated with instantiateInWorldSpace false, so the copy keeps its prefab local
            // transform relative to the new parent.
            RatingEntryView newRatingEntryView = Instantiate(ratingEntryViewPrefab, parent, false);
            newRatingEntryView.Init(index, ratingUser, false);

            return newRatingEntryView;
        }

        private UserInfo FindPlayer(long userID, List<UserInfo> ratingList)
        {
            // Linear search by user ID: the first match wins, and a null list or no match gives
            // null.
            if (ratingList == null)
            {
                return null;
            }

            foreach (UserInfo userInfo in ratingList)
            {
                if (userInfo.UserID == userID)
                {
                    return userInfo;
                }
            }

            return null;
        }

        private SocUserInfo GetSocUserWithFBid(string fbid, List<SocUserInfo> socUserList)
        {
            // Returns the first SocUserInfo whose uid equals the id, or null when none matches.
            foreach (SocUserInfo su in socUserList)
            {
                if (fbid == su.uid)
                {
                    return su;
                }
            }

            return null;
        }

        private string[] GetFBUids(RatingEntryView[] viewsArray)
        {
            // Collects the non-empty Facebook ids of the given rows in order. A null array gives
            // null; an array with no ids gives an empty array.
            if (viewsArray == null)
            {
                return null;
            }

            List<string> outListFBUids = new List<string>();
            foreach (RatingEntryView v in viewsArray)
            {
                if (!string.IsNullOrEmpty(v.FacebookID))
                {
                    outListFBUids.Add(v.FacebookID);
                }
            }

            return outListFBUids.ToArray();
        }

        private RatingEntryView FindRatingEntryViewWithFBid(string fbId)
        {
            // Returns the first row whose FacebookID equals fbId, or null when there are no rows
            // or no match.
            if (_viewsList == null || _viewsList.Count == 0)
            {
                return null;
            }

            foreach (RatingEntryView rev in _viewsList)
            {
                if (rev.FacebookID == fbId)
                {
                    return rev;
                }
            }

            return null;
        }
    }
}
