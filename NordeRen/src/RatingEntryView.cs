using System.Collections;
using TypeDefs.Clans.ClanData;
using TypeDefs.General;
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// One row of a rating list (league top, friends top, challenge rating, clan members): place,
    /// name, league and rating, and the Facebook avatar once the list has fetched it.
    /// </summary>
    public class RatingEntryView : MonoBehaviour
    {
        public Image bcgrImage;
        public Color oddColor;
        public Text placeLabel;
        public Text nameLabel;
        public Image leagueImage;
        public ResourceContainer ratingContainer;
        public Text roleLabel;

        public GameObject userInfoPart;
        public Transform loaderContainer;
        public Loader loader;
        public Image avatarImage;

        public Button button;
        public ScrollRect scrollRect;

        private long _userID;
        private bool _hasSubscription;
        private SocUserInfo _socUserInfo;
        private UnityAction _avatarLoadedCallback;

        #region properties
        public string FacebookID { get; private set; }

        /// <summary>
        /// True while a fetched avatar still has to be downloaded, for example because the row was
        /// inactive when it arrived.
        /// </summary>
        public bool IsNeedLoadFBImage { get; private set; }

        public ClanMember.Role PlayerRole { get; private set; }
        #endregion

        /// <summary>
        /// Odd indexes get oddColor, so the rows alternate. The place shown is the player's
        /// position in the rating. With isOpenProfileOnClick a tap opens the player's profile.
        /// </summary>
        public void Init(int index, UserInfo userInfo, bool isOpenProfileOnClick = true)
        {
            InitUser(index, userInfo, isOpenProfileOnClick);
            placeLabel.text = userInfo.Position.ToString();
            roleLabel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clan member row: the place is the zero-based index plus one, and the member's role is
        /// shown.
        /// </summary>
        public void Init(int index, ClanUserInfo clanUserInfo, bool isOpenProfileOnClick)
        {
            InitUser(index, clanUserInfo, isOpenProfileOnClick);
            placeLabel.text = (index + 1).ToString();
            UpdateRatingEntryView(clanUserInfo.clanMemberInfo);
        }

        public long GetID()
        {
            return _userID;
        }

        public void UpdateRatingEntryView(ClanMember clanMember)
        {
            PlayerRole = clanMember.role;
            roleLabel.gameObject.SetActive(true);
            roleLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_CLANROLE_" + clanMember.role);
        }

        /// <summary>
        /// Shows another value in place of the rating, for example chest points or a war score.
        /// </summary>
        public void SetRatingText(ResType resType, int count, bool isCheckPlayerSub = true)
        {
            ratingContainer.Init(new Resource(resType, count), false, isCheckPlayerSub, _hasSubscription);
        }

        public void SetEnableScrollRect(bool isEnable)
        {
            scrollRect.enabled = isEnable;
        }

        public void EnableLoader()
        {
            userInfoPart.SetActive(false);
            loaderContainer.gameObject.SetActive(true);
            loader.EnableLoader();
        }

        /// <summary>
        /// A null socUserInfo (no Facebook data for this player) only hides the loader. The
        /// callback runs when the avatar has been downloaded.
        /// </summary>
        public void SetFBInfo(SocUserInfo socUserInfo, UnityAction loadedCallback = null)
        {
            if (socUserInfo == null)
            {
                HideLoader();
                return;
            }

            _socUserInfo = socUserInfo;
            _avatarLoadedCallback = loadedCallback;
            IsNeedLoadFBImage = true;
            LoadAvatar();
        }

        /// <summary>
        /// Downloads the avatar of the given Facebook data, or of the data from SetFBInfo when
        /// null. An inactive row cannot run the download, so IsNeedLoadFBImage stays true and the
        /// list retries when it is shown again.
        /// </summary>
        public void LoadAvatar(SocUserInfo socUserInfo = null, bool isShowLoader = false)
        {
            if (socUserInfo != null)
                _socUserInfo = socUserInfo;

            if (_socUserInfo == null)
                return;

            if (isShowLoader)
                EnableLoader();

            if (gameObject.activeInHierarchy)
                StartCoroutine(LoadAvatarFromUrlCoroutine(_socUserInfo.pic1));
        }

        private void InitUser(int index, UserInfo userInfo, bool isOpenProfileOnClick)
        {
            _userID = userInfo.UserID;
            _hasSubscription = userInfo.HasSubscription;
            FacebookID = userInfo.FacebookID;

            if (index % 2 == 1)
                bcgrImage.color = oddColor;

            nameLabel.text = (userInfo.Name != null ? userInfo.Name : "NULL") + "#" + userInfo.UserID;
            leagueImage.sprite = AMonoSingleton<VAssets>.Instance.GetLeagueIconsSmall(userInfo.League);
            ratingContainer.Init(new Resource(ResType.RATING, userInfo.Rating), false, false, _hasSubscription);
            avatarImage.gameObject.SetActive(false);

            if (isOpenProfileOnClick)
                button.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            AMonoSingleton<VUI>.Instance.ShowPlayerProfilePanel(_userID, PlayerRole);
        }

        private void HideLoader()
        {
            loaderContainer.gameObject.SetActive(false);
            userInfoPart.SetActive(true);
        }

        /// <summary>
        /// The avatar stays hidden if the download gave no texture; the loader is cleared either
        /// way.
        /// </summary>
        private IEnumerator LoadAvatarFromUrlCoroutine(string url)
        {
            WWW www = new WWW(url);
            yield return www;

            Texture2D texture = www.texture;
            if (texture != null)
                avatarImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));

            HideLoader();
            avatarImage.gameObject.SetActive(texture != null);
            IsNeedLoadFBImage = false;

            if (_avatarLoadedCallback != null)
                _avatarLoadedCallback();
        }
    }
}
