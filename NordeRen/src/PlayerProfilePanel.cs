/*
 * Shows another player's profile inside a modal panel. It covers rating and league, win stats,
 * owned moves, clan badge and character list, with achievements on a second tab and clan role
 * buttons when the viewer may manage that player. Init must run first: it subscribes to the
 * panel's show-complete event, selects the characters tab and requests the user info. The content
 * stays hidden behind a loader until both the info response and the show animation have finished,
 * in either order. Achievements are fetched on the first visit to their tab, and role changes may
 * pass through a confirmation dialog before being sent, after which the panel closes.
 */
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using TypeDefs.Clans.ClanData;
using Facebook.Unity;

namespace NordeRen
{
    public class PlayerProfilePanel : MonoBehaviour
    {
        public GameObject loaderContainer;
        public Loader loader;
        public CanvasGroup innerPartCanvasGroup;

        [Space(10)]
        public Image ratingIconImage;
        public ResourceContainer leagueRatingIcon;
        public ResourceContainer leagueRating;
        public Text leagueLabel;
        public Text winsLabel;
        public Text winrateLabel;
        public Text movesfoundLabel;
        public Button clanInfoBtn;
        public ClanIcon clanIcon;
        public Text clanNameLabel;

        [Space(10)]
        public GameObject memberMangementGO;
        public Button promoteBtn;
        public Button demoteBtn;
        public Button kickBtn;

        [Space(10)]
        public GameObject part3;
        public Transform charactersContainer;
        public MigrationCharView characterPrefab;
        public ScrollRect charScrollView;

        [Space(10)]
        public TabView[] tabsList;
        public GameObject[] pagesArray;

        [Space(10)]
        public GameObject achievesLoader;
        public ScrollRect achievesScrollRect;
        public AchieveView achieveViewPrefab;
        public Transform achievesContainer;
        public GameObject noAchievesContainer;

        private const int CHARS_TAB = 0;
        private const int ACHIEVES_TAB = 1;

        private ModalPanel _panel;
        /// <summary>
        /// Role of the profiled player as passed to Init; the promote, demote and kick options are
        /// chosen from it.
        /// </summary>
        private ClanMember.Role _playerRole = ClanMember.Role.None;
        /// <summary>
        /// ID of the profiled user, used for the info, achievements and role change requests.
        /// </summary>
        private long _userID;
        /// <summary>
        /// Set by OnShowComplete; together with _isResponseReceived it decides when the loader is
        /// removed, since either event may come first.
        /// </summary>
        private bool _isShowFinish = false;
        private bool _isResponseReceived = false;
        /// <summary>
        /// Clan UID from the info response; only a value above 0 makes the panel listen for clan
        /// edits.
        /// </summary>
        private long _clanUID = 0;

        /// <summary>
        /// _achieveReq is set when the achievements request is sent, and _achievesInited is set
        /// once a parsed response arrives, so the request is made at most once.
        /// </summary>
        private bool _achievesInited = false;
        private bool _achieveReq = false;
        private int _activeTabIndex;
        /// <summary>
        /// Display name in the form name #ID, used as the panel title and in the kick and leader
        /// confirmation dialogs.
        /// </summary>
        private string _fullName;
        #region init

        public void Init(long userID, ModalPanel panel, ClanMember.Role playerRole)
        {
            _userID = userID;
            _panel = panel;
            _playerRole = playerRole;
            _panel.showCompleteEvent += OnShowComplete;

            for (int i = 0; i < tabsList.Length; i++)
            {
                // Copied per iteration so each tab's callback gets its own index rather than the
                // shared loop variable.
                int tempIndex = i;
                tabsList[i].Init(tempIndex, OnTabButtonClick);
            }
            // Only the tab is switched here; the page objects keep their prefab state until a tab
            // is clicked.
            tabsList[CHARS_TAB].Switch(true);
            SetShowLoader(true);
            NordeRen.Instance.GetUserInfo(userID, OnGetUserInfoResponse);
        }
        #endregion

        private void OnDestroy()
        {
            // Guarded because the singleton or its clan may already be gone when the panel is
            // destroyed.
            if(NordeRen.Exist && NordeRen.Instance.Clan != null)
                NordeRen.Instance.Clan.onEditClanEvent -= OnEditClan;
        }

        #region user info
        private void OnGetUserInfoResponse(TypeDefs.General.MigrateUserInfo migrateUserInfo)
        {
            // Unity's overloaded null check is true once the panel is destroyed, so a response
            // arriving after the panel closed is ignored.
            if (this == null || !base.gameObject)
                return;

            // On null data the loader stays up, since _isResponseReceived is never set.
            if (migrateUserInfo == null)
            {
                GameLogger.Log("migrateUserInfo is null in PlayerProfilePanel", GameLogger.LogLevel.ERROR);
                return;
            }

            int league = migrateUserInfo.league;
            _fullName = migrateUserInfo.name + " #" + migrateUserInfo.ID;
            _panel.SetTitle(_fullName);
            Sprite bgSprite = VAssets.Instance.GetBaseSprite(league);
            if (bgSprite != null)
                ratingIconImage.sprite = bgSprite;
            
            TypeDefs.Resources.Resource rating = new TypeDefs.Resources.Resource(TypeDefs.Resources.ResType.RATING, migrateUserInfo.rating);
            leagueRatingIcon.Init(rating, false, false, migrateUserInfo.hasSubscription);
            leagueRating.Init(rating, false, false, migrateUserInfo.hasSubscription);

            // The localization key is built from the league number, e.g. league 3 reads
            // SID_LEAGUE_3_NAME.
            leagueLabel.text = VLocale.Instance.Text("SID_LEAGUE_" + league + "_NAME");

            int wins = migrateUserInfo.stats.wins;
            int total = wins + migrateUserInfo.stats.defeats + migrateUserInfo.stats.draws;
            // A player with no games would divide by zero below; forcing total to 1 yields 0%.
            if (total == 0)
                total = 1;
            winsLabel.text = wins.ToString();

            // Integer math truncates: 7 wins, 2 defeats and 1 draw give 700 / 10 = 70%, while 2
            // wins out of 3 games give 66%.
            winrateLabel.text = (wins * 100 / total) + "%";

            movesfoundLabel.text = migrateUserInfo.cardsOwned + "/" + VConfigs.Instance.GetAllMoves().collection.Count;

            _clanUID = migrateUserInfo.clanUID;

            InitCharsList(migrateUserInfo.characters);

            // Management is offered only when the viewer is in a clan and is looking at someone
            // else, clan data exists, no tournament event is running, IsLeader(true) passes and
            // both players share the clan.
            if (NordeRen.Instance.Clan != null && NordeRen.Instance.User.Profile.clanUID > 0 &&
                _userID != NordeRen.Instance.User.Profile.ID)
            {
                ClanData clanData = NordeRen.Instance.Clan.ClanData;
                if(clanData != null
                    && clanData.currentEvent.type != ClanEventData.EventType.TOURNAMENT 
                    && NordeRen.Instance.Clan.IsLeader(true) 
                    && NordeRen.Instance.User.Profile.clanUID == migrateUserInfo.clanUID)
                {
                    InitClanMemberManagementPanel();
                }
            }

            // Without a badge the clan button and name are hidden and no click listener is added.
            if(migrateUserInfo.clanIcon != null)
            {
                clanInfoBtn.onClick.AddListener(OnClanInfoBtnClick);
                clanIcon.SetBack(VAssets.Instance.GetClanBadgeIcon(migrateUserInfo.clanIcon.first, true));
                clanIcon.SetFront(VAssets.Instance.GetClanBadgeIcon(migrateUserInfo.clanIcon.second, false));
                clanNameLabel.text = migrateUserInfo.clanName;
            }
            else
            {
                clanInfoBtn.gameObject.SetActive(false);
                clanNameLabel.gameObject.SetActive(false);
            }

            _isResponseReceived = true;
            // Hides the loader only if the show animation already finished; otherwise
            // OnShowComplete does it.
            if (_isResponseReceived && _isShowFinish)
            {
                SetShowLoader(false);
            }

            // Keeps the badge and name in step with edits reported by the local clan object; the
            // handler is removed in OnDestroy.
            if (_clanUID > 0 && NordeRen.Instance.Clan != null)
                NordeRen.Instance.Clan.onEditClanEvent += OnEditClan;
        }

        private void OnTabButtonClick(int tabIndex)
        {
            // The first visit to the achievements tab starts the request; _achieveReq blocks a
            // second request while the first is pending or if its response never parsed.
            if (tabIndex == ACHIEVES_TAB && !_achievesInited && !_achieveReq)
                InitAchievesList();

            _activeTabIndex = tabIndex;
            for (int i = 0; i < tabsList.Length; i++)
            {
                bool isActive = (i == _activeTabIndex);
                tabsList[i].Switch(isActive);
                // pagesArray is indexed in parallel with tabsList and needs at least as many
                // entries.
                pagesArray[i].SetActive(isActive);
            }
        }

        private void OnEditClan(ClanData clanData)
        {
            clanIcon.SetBack(VAssets.Instance.GetClanBadgeIcon(clanData.baseData.icon.first, true));
            clanIcon.SetFront(VAssets.Instance.GetClanBadgeIcon(clanData.baseData.icon.second, false));
            clanNameLabel.text = clanData.baseData.name;
        }

        /// <summary>
        /// Chooses buttons from the viewer's role and the target's role. A leader can promote any
        /// non-leader, demote an officer to member or kick a member. An officer can only promote or
        /// kick a member.
        /// </summary>
        private void InitClanMemberManagementPanel()
        {
            ClanMember.Role viewingClanMemberRole = NordeRen.Instance.Clan.GetUserRole(NordeRen.Instance.User.Profile.ID);

            if(viewingClanMemberRole == ClanMember.Role.Leader)
            {
                if(_playerRole != ClanMember.Role.Leader)
                {
                    promoteBtn.gameObject.SetActive(true);
                    promoteBtn.onClick.AddListener(OnPromoteBtnClick);
                }

                if(_playerRole == ClanMember.Role.Officer)
                {
                    demoteBtn.gameObject.SetActive(true);
                    demoteBtn.onClick.AddListener(() => OnChangeRoleBtnClick(ClanMember.Role.Member));
                }
                else if(_playerRole == ClanMember.Role.Member)
                {
                    kickBtn.gameObject.SetActive(true);
                    kickBtn.onClick.AddListener(() => OnChangeRoleBtnClick(ClanMember.Role.None));
                }
            }
            else if (viewingClanMemberRole == ClanMember.Role.Officer && _playerRole == ClanMember.Role.Member)
            {
                promoteBtn.gameObject.SetActive(true);
                promoteBtn.onClick.AddListener(OnPromoteBtnClick);

                kickBtn.gameObject.SetActive(true);
                kickBtn.onClick.AddListener(() => OnChangeRoleBtnClick(ClanMember.Role.None));
            }

            // The management row is shown only if at least one of the three buttons ended up
            // active.
            memberMangementGO.gameObject.SetActive(demoteBtn.gameObject.activeSelf || kickBtn.gameObject.activeSelf || promoteBtn.gameObject.activeSelf);
        }

        /// <summary>
        /// While loading, the inner part is invisible and ignores clicks; hiding only deactivates
        /// the loader's container.
        /// </summary>
        private void SetShowLoader(bool isShow)
        {
            innerPartCanvasGroup.blocksRaycasts = !isShow;
            innerPartCanvasGroup.alpha = isShow ? 0 : 1;
            loaderContainer.SetActive(isShow);
            if(isShow)
                loader.EnableLoader();
        }

        private void InitCharsList(List<TypeDefs.General.MigrateCharacterInfo> charList)
        {
            // With no characters the whole character section is hidden.
            if (charList == null || charList.Count == 0)
            {
                part3.SetActive(false);
                return;
            }

            int charCount = charList.Count;
            // Scroll height grows in steps: 1 to 3 characters give 128, 4 to 6 give 276, and 7 or
            // more give 360.
            if (charCount < 4)
                charScrollView.GetComponent<LayoutElement>().minHeight = 128;
            else if (charCount < 7)
                charScrollView.GetComponent<LayoutElement>().minHeight = 276;
            else
                charScrollView.GetComponent<LayoutElement>().minHeight = 360;

            foreach (var charData in charList)
            {
                MigrationCharView view = Instantiate(characterPrefab, charactersContainer, false);
                view.Init(charData.UID, charData.skin, VLocale.Instance.Text("SID_LEVEL") + " " + charData.level);
                view.gameObject.SetActive(false);
                view.gameObject.SetActive(true);
            }
        }

        private void InitAchievesList()
        {
            achievesLoader.SetActive(true);
            _achieveReq = true;
            // The result arrives in OnGetUserAchievesResponse.
            VServer.Instance.OPS.GetUserAchievements(_userID, OnGetUserAchievesResponse);
        }

        private void OnShowComplete()
        {
            // The handler removes itself, so it runs only for the first completed show.
            _panel.showCompleteEvent -= OnShowComplete;
            charScrollView.enabled = true;
            _isShowFinish = true;
            if (_isResponseReceived && _isShowFinish)
            {
                SetShowLoader(false);
            }
            // Pins this panel's minimum height to the inner part's current height once the show
            // has completed.
            GetComponent<LayoutElement>().minHeight = innerPartCanvasGroup.GetComponent<RectTransform>().rect.height;
        }

        private void OnClanInfoBtnClick()
        {
            VUI.Instance.ShowClanInfoPanel(_clanUID, 0);
        }
        #endregion

        private void OnGetUserAchievesResponse(ExitGames.Client.Photon.OperationResponse response, bool error)
        {
            // On error the achievements loader stays visible and nothing is retried, since
            // _achieveReq is still set.
            if (error)
                return;

            // Achievements are read from response parameter 51 as a serialized string-int pair
            // collection; if the key is missing the loader stays up.
            byte key = 51;
            if (response.Parameters.ContainsKey(key))
            {
                achievesLoader.SetActive(false);
                TypeDefs.Utils.StringINTPair.StringINTPairCollection spc = TypeDefs.Utils.Serializable<TypeDefs.Utils.StringINTPair.StringINTPairCollection>.FromByteArray((byte[])response.Parameters[key]);
                if(spc == null || spc.collection == null || spc.collection.Count == 0)
                {
                    noAchievesContainer.SetActive(true);
                    return;
                }

                int count = 0;
                for (int i = 0; i < spc.collection.Count; i++)
                {
                    TypeDefs.Utils.StringINTPair pair = spc.collection[i];
                    // Pairs with a weight of 0 or below are skipped; the uid and weight set each
                    // view's level and sprite.
                    if (pair.weight <= 0)
                        continue;

                    count++;
                    AchieveView achieve = Instantiate(achieveViewPrefab, achievesContainer);
                    achieve.SetLevelAndSprite(pair.uid, pair.weight);
                }

                // Height uses the same steps as the character list but counts only shown entries;
                // with none, the empty-state object is shown and the height is left as is.
                if(count == 0)
                {
                    noAchievesContainer.SetActive(true);
                }
                else if (count < 4)
                    achievesScrollRect.GetComponent<LayoutElement>().minHeight = 128;
                else if (count < 7)
                    achievesScrollRect.GetComponent<LayoutElement>().minHeight = 276;
                else
                    achievesScrollRect.GetComponent<LayoutElement>().minHeight = 360;

                _achievesInited = true;
            }
        }

        private void OnChangeRoleBtnClick(ClanMember.Role newRole)
        {
            // Kicking asks for confirmation with the player's full name; demotion to member is
            // sent at once.
            if (newRole == ClanMember.Role.None)
            {
                VUI.Instance.ShowAreYouSurePanel(VLocale.Instance.Text("SID_SURE_KICK_T"),
                VLocale.Instance.Text("SID_SURE_KICK_D"), _fullName, () =>
                {
                    ChangeRole((int)newRole);
                });
            }
            else
            {
                ChangeRole((int)newRole);
            }
        }

        /// <summary>
        /// Sends the role change and logs it, with 0 counted as a kick and any other value as a
        /// promotion, then closes the profile.
        /// </summary>
        private void ChangeRole(int newRole)
        {
            NordeRen.Instance.Clan.ChangeMemberRole(_userID, newRole);
            VAnalytics.Instance.ClanAction(newRole == 0 ? VAnalytics.ClanActionType.KICK : VAnalytics.ClanActionType.PROMOTION);
            _panel.Close();
        }

        private void OnPromoteBtnClick()
        {
            // The default None role cannot be promoted; it is logged and ignored.
            if (_playerRole == ClanMember.Role.None)
            {
                GameLogger.Log("Role can't be NONE", GameLogger.LogLevel.ERROR);
                return;
            }
            // Promotion subtracts 1 from the role's enum value; if that lands on Leader, a
            // confirmation dialog is shown first.
            int newRole = (int)(_playerRole - 1);
            if(newRole == (int)ClanMember.Role.Leader)
            {
                VUI.Instance.ShowAreYouSurePanel(VLocale.Instance.Text("SID_SURE_MAKE_LEADER_T"),
                    VLocale.Instance.Text("SID_SURE_MAKE_LEADER_D"), _fullName, () =>
                    {
                        ChangeRole(newRole);
                    });
            }
            else
                ChangeRole(newRole);
        }

        /// <summary>
        /// Loads the panel prefab by name from the main-scene assets.
        /// </summary>
        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("PlayerProfilePanel");
        }
    }
}
