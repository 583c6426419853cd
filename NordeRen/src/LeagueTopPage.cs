/*
 * Builds a league leaderboard page. Init shows the player's current league in the header, hides
 * the content behind a loader and asks the server for the league top. OnGetLeagueTopResponse then
 * decodes the reply and fills the list. The player's own row goes into a separate part at index 0,
 * the top entries follow from index 1, and a spacer marks any gap before the second list. On
 * mobile or in the editor, when the social login is active, rows with a Facebook ID get their
 * avatars and names through one batched request. _viewsList holds the rows so later responses and
 * re-enabling can reach them.
 */
using ExitGames.Client.Photon;
using System.Collections.Generic;
using TypeDefs.General;
using TypeDefs.Social;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class LeagueTopPage : BasePage
    {
        public Loader loader;
        public GameObject innerPart;
        public RatingEntryView ratingEntryViewPrefab;
        public Transform ratingListSpacerPrefab;
        public Text currentLeagueNameLabel;
        public Image currentLeagueIconImage;
        public Transform myRatingPart;
        public Transform ratingsContainer;
        public Color oddColor;

        /// <summary>
        /// True from sending the request until its response arrives, so repeated Init calls in
        /// between send no duplicate request.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Rows created by the last successful response, with the player's own row first when
        /// present; null until the first response.
        /// </summary>
        private List<RatingEntryView> _viewsList;

        /// <summary>
        /// Each time the page becomes active, rows flagged as needing their Facebook picture load
        /// it again; before the first response there are no rows to visit.
        /// </summary>
        private void OnEnable() {
            if(_viewsList == null) {
                return;
            }

            foreach(var view in _viewsList) {
                if(view.IsNeedLoadFBImage) {
                    view.LoadAvatar();
                }
            }
        }

        private void OnDestroy() {
            // Exist is checked first so that destroying the page does not reach for a server
            // singleton that is no longer there.
            if(AMonoSingleton<VServer>.Exist) {
                AMonoSingleton<VServer>.Instance.RemoveOpCallback(
                    TypeDefs.Codes.OperationCode.GetLeagueTop, OnGetLeagueTopResponse);
            }
        }

        public override void Init()
        {
            if(_isLoading)
                return;

            // The header comes from the locally stored profile league, so it is shown before the
            // server replies.
            int leagueUID = NordeRen.Instance.User.Profile.LeagueUID;
            currentLeagueIconImage.sprite = VAssets.Instance.GetLeagueIconsSmall(leagueUID);
            currentLeagueNameLabel.text = VLocale.Instance.Text("SID_LEAGUE_" + leagueUID + "_NAME");

            innerPart.SetActive(false);
            loader.EnableLoader();
            _isLoading = true;
            AMonoSingleton<VServer>.Instance.OPS.GetLeagueTop(OnGetLeagueTopResponse);
        }

        private void OnGetLeagueTopResponse(OperationResponse response, bool error)
        {
            // On error _isLoading is cleared, so a later Init call sends the request again.
            if(error) {
                _isLoading = false;
                return;
            }

            // The league top arrives as a serialized byte array under this parameter key; if the
            // key is missing, leagueTop stays null.
            const byte LEAGUE_TOP_GR_KEY = (byte)TypeDefs.Codes.ResponseParameterCode.LeagueTop;

            LeagueTop leagueTop = null;
            if(response.Parameters.ContainsKey(LEAGUE_TOP_GR_KEY)) {
                leagueTop = TypeDefs.Utils.Serializable<LeagueTop>.FromByteArray(
                    (byte[])response.Parameters[LEAGUE_TOP_GR_KEY]);
            }

            // _isInit marks the page as filled, and clearing _isLoading lets a later Init request
            // fresh data.
            _isInit = true;
            _isLoading = false;

            _viewsList = InitInner(leagueTop);

            loader.gameObject.SetActive(false);
            innerPart.SetActive(true);

            if(Application.isMobilePlatform || Application.isEditor) {
                if(SocialManager.Instance.IsLoggedIn) {
                    var ratingEntryViewWithFBIDList = new List<string>();

                    // Each row with a Facebook ID shows its own loader until
                    // OnGetUsersInfoResponse hands it the matching user info.
                    foreach(var leagueRatingView in _viewsList) {
                        if(!string.IsNullOrEmpty(leagueRatingView.FacebookID)) {
                            leagueRatingView.EnableLoader();
                            ratingEntryViewWithFBIDList.Add(leagueRatingView.FacebookID);
                        }
                    }

                    if(ratingEntryViewWithFBIDList != null && ratingEntryViewWithFBIDList.Count > 0) {
                        // One request covers all collected IDs and asks only for id, picture and
                        // name.
                        SocialManager.Instance.GetUsersInfo(ratingEntryViewWithFBIDList.ToArray(),
                            new string[] { "id", "picture", "name" }, false, OnGetUsersInfoResponse);
                    }
                }
            }
        }

        private void OnGetUsersInfoResponse(List<SocUserInfo> socUserInfoList)
        {
            // Rows are matched to the returned users by Facebook ID through GetSocUserWithFBid; a
            // row with no match is passed null.
            foreach(var view in _viewsList) {
                if(view != null && !string.IsNullOrEmpty(view.FacebookID)) {
                    view.SetFBInfo(GetSocUserWithFBid(view.FacebookID, socUserInfoList));
                }
            }
        }

        private List<RatingEntryView> InitInner(LeagueTop leagueTop)
        {
            var topList = leagueTop.Top;
            var userTopList = leagueTop.UserTop;

            long userID = NordeRen.Instance.User.Profile.ID;

            // The player is looked up in Top first, then in UserTop; when found, that entry is
            // shown again in myRatingPart at index 0, otherwise that part is hidden.
            UserInfo userInfo = FindPlayer(userID, topList);
            if(userInfo == null)
                userInfo = FindPlayer(userID, userTopList);

            List<RatingEntryView> viewsList = new List<RatingEntryView>();

            if(userInfo != null) {
                var view = CreateRatingEntryView(0, userInfo, myRatingPart);
                viewsList.Add(view);
            } else {
                myRatingPart.gameObject.SetActive(false);
            }

            // Top rows take indexes 1, 2, 3 and so on, and index keeps counting across the spacer
            // and UserTop, so every row and spacer gets the next number.
            int index = 1;
            foreach(var topUser in topList) {
                RatingEntryView entryView = CreateRatingEntryView(index, topUser, ratingsContainer);
                viewsList.Add(entryView);

                index += 1;
            }

            if(userTopList == null || userTopList.Count == 0) {
                return viewsList;
            }

            // A spacer is added only when positions are not continuous: if Top ends at position 10
            // and UserTop starts at 15, then 15 > 11 adds one, while a start at 11 adds none. The
            // spacer uses up one index.
            if(userTopList[0].Position > topList[topList.Count - 1].Position + 1) {
                CreateSpacer(index);
                index += 1;
            }

            foreach(var userTopUser in userTopList) {
                RatingEntryView ratingEntryView = CreateRatingEntryView(index, userTopUser, ratingsContainer);
                viewsList.Add(ratingEntryView);

                index += 1;
            }

            return viewsList;
        }

        private SocUserInfo GetSocUserWithFBid(string fbid, List<SocUserInfo> socUserList)
        {
            foreach(var socUser in socUserList) {
                if(fbid == socUser.uid) {
                    return socUser;
                }
            }
            return null;
        }

        private void CreateSpacer(int index)
        {
            Transform t = Instantiate(ratingListSpacerPrefab, ratingsContainer, false);

            // Spacers on odd indexes take oddColor; with ten top rows at indexes 1 to 10, the
            // spacer gets index 11 and is coloured.
            if(index % 2 == 1) {
                t.GetComponent<Image>().color = oddColor;
            }
        }

        private RatingEntryView CreateRatingEntryView(int index, UserInfo ratingUser, Transform parent)
        {
            // Instantiating with worldPositionStays false keeps the prefab's local layout under
            // the new parent; the view then receives its index and the user entry.
            RatingEntryView view = Instantiate(ratingEntryViewPrefab, parent, false);
            view.Init(index, ratingUser);

            return view;
        }

        private UserInfo FindPlayer(long userID, List<UserInfo> ratingList)
        {
            // A null list is treated as having no match.
            if(ratingList == null) {
                return null;
            }

            foreach(var ratingUI in ratingList) {
                if(ratingUI.UserID == userID)
                    return ratingUI;
            }

            return null;
        }

        private RatingEntryView FindRatingEntryViewWithFBid(string fbId)
        {
            // Returns the first row whose Facebook ID equals fbId, or null when there are no rows
            // or none match.
            if(_viewsList == null || _viewsList.Count == 0) {
                return null;
            }

            foreach(var view in _viewsList) {
                if(view.FacebookID == fbId) {
                    return view;
                }
            }

            return null;
        }
    }
}
