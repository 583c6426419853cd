/*
 * Drives the clans page. When the player's league is high enough, it lists clans and pins the
 * player's own clan; otherwise it shows rating progress toward the unlocking league. Init decides
 * which part is shown and starts LoadClansList, which asks the clan service for either the top
 * list or a clan list. The answer arrives through events subscribed in OnEnable and handled by the
 * OnDataLoaded overloads, which rebuild the list and turn the loader off. _isLoading and
 * _isInitWhenHaveClan let OnEnable reload when the page was hidden mid-request or clan membership
 * changed meanwhile.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace NordeRen
{
    /// <summary>
    /// Clans page. Shows list of clans and our clan list.
    /// </summary>
    public class ClansPage : BasePage
    {
        public GameObject availableClansContainer;
        public GameObject notAvailableClansContainer;

        public Button createClanButton;
        public InputField clanIdInputField;
        public Button moreInfoClanButton;

        public Transform clansContainer;

        public ClanView clanViewPrefab;

        public GameObject ratingListSpacerPrefab;

        public GameObject textsList;
        public GameObject elementsPart;

        public GameObject myClanPart;
        public ClanView myClanView;

        public Image listTitleContainer;
        public Text listTitleLabel;

        public Color recommendedColor;
        public Color topColor;
        public Color resultColor;

        public GameObject clansLoaderContainer;
        public Loader clansLoader;

        public Slider lockedRatingSlider;
        public Text lockedRatingLabel;
        public ResourceContainer resNeedLocked;

        /// <summary>
        /// True from the start of a request until its result is handled. OnEnable uses it to
        /// request again, since result events are not subscribed while the page is disabled.
        /// </summary>
        private bool _isLoading = false;

        // Our clan.
        private bool _isInitWhenHaveClan = false;

        /// <summary>
        /// Monobehavior.Awake()
        /// </summary>
        private void Awake()
        {
            createClanButton.onClick.AddListener(OnCreateClanClick);
            moreInfoClanButton.onClick.AddListener(OnMoreInfoClanClick);
            // The edit event is subscribed once here and removed only in OnDestroy, so edits made
            // while the page is hidden still update the views.
            AMonoSingleton<NordeRen>.Instance.Clan.onEditClanEvent += OnEditClan;
        }

        /// <summary>
        /// Monobehavior.OnEnable()
        /// </summary>
        private void OnEnable()
        {
            // List result events are subscribed only while the page is enabled and are removed in
            // OnDisable, so a result arriving while hidden is not handled here.
            AMonoSingleton<NordeRen>.Instance.Clan.onClansTopEvent += OnClansTop;
            AMonoSingleton<NordeRen>.Instance.Clan.onRecommendedClansEvent += OnRecommendedClans;
            AMonoSingleton<NordeRen>.Instance.Clan.onClanListByNameEvent += OnClanListByName;
            var isPlayerHaveClan = AMonoSingleton<NordeRen>.Instance.User.Profile.clanUID > 0;

            // Reloads only after a first Init, and only if a request was left pending or the
            // player joined or left a clan since the list was built.
            if (_isInit)
                if (_isLoading || isPlayerHaveClan != _isInitWhenHaveClan)
                    LoadClansList();
        }

        /// <summary>
        /// Monobehavior.OnDisable()
        /// </summary>
        private void OnDisable()
        {
            // Unsubscribes only when the singleton and its clan object still exist, since the page
            // may be disabled while they are being torn down.
            if (AMonoSingleton<NordeRen>.Exist && AMonoSingleton<NordeRen>.Instance.Clan !=null)
            {
                AMonoSingleton<NordeRen>.Instance.Clan.onClansTopEvent -= OnClansTop;
                AMonoSingleton<NordeRen>.Instance.Clan.onRecommendedClansEvent -= OnRecommendedClans;
                AMonoSingleton<NordeRen>.Instance.Clan.onClanListByNameEvent -= OnClanListByName;
            }
        }

        /// <summary>
        /// Monobehavior.OnDestroy()
        /// </summary>
        private void OnDestroy()
        {
            if(AMonoSingleton<NordeRen>.Exist && AMonoSingleton<NordeRen>.Instance.Clan != null)
                AMonoSingleton<NordeRen>.Instance.Clan.onEditClanEvent -= OnEditClan;
        }

        public override void Init()
        {
            var requireLeague = AMonoSingleton<VConfigs>.Instance.GetSettings().clansUnlockLeague;
            // League UIDs are compared as numbers, so any league at or above the configured one
            // unlocks clans.
            if(AMonoSingleton<NordeRen>.Instance.User.Profile.LeagueUID >= requireLeague)
            {
                availableClansContainer.SetActive(true);
                notAvailableClansContainer.SetActive(false);

                // The create button shows only for a player without a clan.
                SetCreateClanButton(AMonoSingleton<NordeRen>.Instance.User.Profile.clanUID == 0);
                LoadClansList();
            }
            else
            {
                availableClansContainer.SetActive(false);
                notAvailableClansContainer.SetActive(true);

                // The locked view shows the player's rating against the rating the unlocking
                // league requires; 800 of 1200 gives "800/1200" with the slider two thirds full.
                var currentRating = AMonoSingleton<NordeRen>.Instance.User.GetResCount(TypeDefs.Resources.ResType.RATING);
                var ratingReqForCurrentLeague = AMonoSingleton<VConfigs>.Instance.GetLeagueInfo(requireLeague).ratingReq;
                lockedRatingSlider.maxValue = ratingReqForCurrentLeague;
                lockedRatingSlider.value = currentRating;

                lockedRatingLabel.text = $"{currentRating}/{ratingReqForCurrentLeague}";
                resNeedLocked.Init(new TypeDefs.Resources.Resource(TypeDefs.Resources.ResType.RATING, 0), false, true, false);
            }

            // Set in both branches, so OnEnable and OnEditClan act even when clans are locked.
            _isInit = true;
        }

        public void ResetView(bool isResetNow)
        {
            // Either rebuilds at once, or clears _isInit, which stops OnEnable from reloading and
            // OnEditClan from updating until Init runs again.
            if (isResetNow)
                Init();
            else
                _isInit = false;
        }

        /// <summary>
        /// Reinitialize all clan's views.
        /// </summary>
        /// <param name="clanData"></param>
        private void ChangeViewsOfMyClan(TypeDefs.Clans.ClanData.ClanData clanData)
        {
            myClanView.UpdateView(clanData);

            // Besides the pinned row, only the first list row with the edited clan's UID is
            // updated.
            foreach (Transform t in clansContainer)
            {
                var clanView = t.GetComponent<ClanView>();
                if (clanView != null && clanView.ClanUID == clanData.baseData.uid)
                {
                    clanView.UpdateView(clanData);
                    break;
                }
            }
        }

        /// <summary>
        /// Catches information that user changed the clan data.
        /// </summary>
        /// <param name="clanData">Short clan data.</param>
        private void OnEditClan(TypeDefs.Clans.ClanData.ClanData clanData)
        {
            // Edits are ignored until the page has been initialized.
            if (_isInit)
                ChangeViewsOfMyClan(clanData);
        }

        private void SetCreateClanButton(bool isActive) => createClanButton.gameObject.SetActive(isActive);

        private void SetLoading(bool isLoading)
        {
            _isLoading = isLoading;
            elementsPart.SetActive(!isLoading);
            clansLoaderContainer.SetActive(isLoading);
            textsList.SetActive(!isLoading);
            listTitleContainer.gameObject.SetActive(!isLoading);
            // The loader is only enabled when loading starts; ending the load just hides its
            // container.
            if (isLoading)
                clansLoader.EnableLoader();
        }

        private void LoadClansList(bool isForceByName = false, string clanName = null)
        {
            // Not load clan list if page is inactive.
            if (!gameObject.activeInHierarchy)
                return;

            SetLoading(true);

            var isPlayerHaveClan = AMonoSingleton<NordeRen>.Instance.User.Profile.clanUID > 0;

            // Players without a clan, and any name search, ask for a clan list with the given
            // name, which is null when not searching. A player in a clan otherwise gets the top
            // list.
            if (!isPlayerHaveClan || isForceByName)
                AMonoSingleton<NordeRen>.Instance.Clan.GetClanList(clanName);
            else
                AMonoSingleton<NordeRen>.Instance.Clan.GetTopClans();
        }

        private void OnClansTop(TypeDefs.Clans.ClanData.ClanTopCollection сlanTopCollection) => OnDataLoaded(сlanTopCollection, ClansListType.TOP);

        private void OnRecommendedClans(TypeDefs.Clans.ClanData.ShortClanInfoCollection shortClanInfoCollection) => OnDataLoaded(shortClanInfoCollection, ClansListType.RECOM);

        private void OnClanListByName(TypeDefs.Clans.ClanData.ShortClanInfoCollection shortClanInfoCollection) => OnDataLoaded(shortClanInfoCollection, ClansListType.RESULT);

        private void OnDataLoaded(TypeDefs.Clans.ClanData.ShortClanInfoCollection shortClanInfoCollection, ClansListType clansListType)
        {
            var clanUID = AMonoSingleton<NordeRen>.Instance.User.Profile.clanUID;
            // Records membership at the time the list is built, for OnEnable's comparison.
            _isInitWhenHaveClan = clanUID > 0;

            SetListTitle(clansListType);

            InitClanViewList(shortClanInfoCollection.collection);

            // The pinned row shows only when the player has a clan and that clan appears in the
            // received collection.
            myClanPart.SetActive(_isInitWhenHaveClan);
            if (_isInitWhenHaveClan)
            {
                TypeDefs.Clans.ClanData.ShortClanInfo shortClanInfo = FindShortClanInfo(clanUID, shortClanInfoCollection);
                if (shortClanInfo != null)
                    myClanView.Init(shortClanInfo);
                else
                    myClanPart.SetActive(false);
            }

            // Loading ends only after the list and the pinned row are built.
            SetLoading(false);
        }

        /// <summary>
        /// Same flow as the other overload, but the rows carry ranks, so the pinned row also shows
        /// the clan's place.
        /// </summary>
        private void OnDataLoaded(TypeDefs.Clans.ClanData.ClanTopCollection сlanTopCollection, ClansListType clansListType)
        {
            var clanUID = AMonoSingleton<NordeRen>.Instance.User.Profile.clanUID;
            _isInitWhenHaveClan = clanUID > 0;

            SetListTitle(clansListType);

            InitClanViewList(сlanTopCollection.collection);

            myClanPart.SetActive(_isInitWhenHaveClan);
            if (_isInitWhenHaveClan)
            {
                TypeDefs.Clans.ClanData.ClanTop clanTop = FindClanData(clanUID, сlanTopCollection);
                if (clanTop != null)
                    myClanView.Init(clanTop);
                else
                    myClanPart.SetActive(false);
            }

            SetLoading(false);
        }

        private enum ClansListType
        {
            RECOM,
            TOP,
            RESULT
        }

        private void SetListTitle(ClansListType clansListType)
        {
            // The title key is SID_CLANS_ plus the list type name, e.g. SID_CLANS_TOP.
            listTitleLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_CLANS_" + clansListType);

            // The recommended color is the default; result and top lists override it.
            var color = recommendedColor;
            if (clansListType == ClansListType.RESULT)
                color = resultColor;
            else if (clansListType == ClansListType.TOP)
                color = topColor;

            listTitleContainer.color = color;
        }

        private void InitClanViewList(System.Collections.Generic.List<TypeDefs.Clans.ClanData.ShortClanInfo> clansList)
        {
            // Old rows are destroyed before new ones are added, so each result replaces the
            // previous list.
            foreach (Transform t in clansContainer)
                Destroy(t.gameObject);

            foreach (var shortClanInfo in clansList)
            {
                var clanView = Instantiate(clanViewPrefab, clansContainer, false);
                clanView.Init(shortClanInfo);
            }
        }

        private void InitClanViewList(System.Collections.Generic.List<TypeDefs.Clans.ClanData.ClanTop> clansList)
        {
            foreach (Transform t in clansContainer)
                Destroy(t.gameObject);

            int lastPosition = 0;
            foreach (var clanTop in clansList)
            {
                // A spacer marks a gap in ranks. Starting from 0, positions 1, 2 and 3 add none,
                // but a following 57 adds one before it; a first position above 1 also gets a
                // spacer before it.
                if(clanTop.position - lastPosition > 1)
                    Instantiate(ratingListSpacerPrefab, clansContainer, false);
                
                var clanView = Instantiate(clanViewPrefab, clansContainer, false);
                clanView.Init(clanTop);
                lastPosition = clanTop.position;
            }
        }

        /// <summary>
        /// Check if clan name entered right for get clan info.
        /// </summary>
        /// <param name="clanName">Clan name</param>
        /// <returns>True - if should find clan by name.</returns>
        private bool IsClanNameValid(string clanName)
        {
            // Names of 3 to 32 characters pass; null or empty fails.
            return !string.IsNullOrEmpty(clanName) &&
                        (clanName.Length >= 3) &&
                        clanName.Length <= 32;
        }
        
        /// <summary>
        /// Find specific clan info by its UID.
        /// </summary>
        /// <param name="clanUID">Clan UID</param>
        /// <param name="shortClanInfoCollection">Clan collection</param>
        /// <returns>Clan info.</returns>
        private TypeDefs.Clans.ClanData.ShortClanInfo FindShortClanInfo(long clanUID, TypeDefs.Clans.ClanData.ShortClanInfoCollection shortClanInfoCollection)
        {
            TypeDefs.Clans.ClanData.ShortClanInfo result = null;

            // Returns the first entry with a matching UID, or null when there is none.
            foreach(var shortClanInfo in shortClanInfoCollection.collection)
                if(shortClanInfo.uid == clanUID)
                {
                    result = shortClanInfo;
                    break;
                }

            return result;
        }

        private TypeDefs.Clans.ClanData.ClanTop FindClanData(long clanUID, TypeDefs.Clans.ClanData.ClanTopCollection сlanTopCollection)
        {
            TypeDefs.Clans.ClanData.ClanTop result = null;

            // Matches on the UID inside each ranked entry's data, giving null when no entry
            // matches.
            foreach (var clanTop in сlanTopCollection.collection)
                if (clanTop.data.uid == clanUID)
                {
                    result = clanTop;
                    break;
                }

            return result;
        }

        private void OnCreateClanClick() => AMonoSingleton<VUI>.Instance.ShowCreateClanPanel(false);

        private void OnMoreInfoClanClick()
        {
            var inputClanName = clanIdInputField.text;
            // The field is cleared before validation, so an invalid entry is discarded too.
            clanIdInputField.text = string.Empty;

            if (IsClanNameValid(inputClanName))
            {
                // A valid name forces a by-name search even for a player who has a clan.
                LoadClansList(true, inputClanName);
            }
            else
            {
                GameLogger.Log("Not valid clan name", GameLogger.LogLevel.VERBOSE);
            }
        }
    }
}
