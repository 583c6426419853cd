/*
 * Shows one friend as a list row: name and ID, online state, league icon and an optional avatar,
 * plus a panel of action buttons that slides in when the row is tapped. Init fills the row from
 * the user info and wires the action buttons to the page's callbacks. Tapping the main button
 * slides the name left and the button panel in, or the reverse. SetFBInfo appends a social name
 * and starts LoadAvatar, which downloads the picture in a coroutine while the loader covers the
 * user info.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using UnityEngine.Events;

namespace NordeRen
{
	public class FriendView : MonoBehaviour
    {
        /// <summary>
        /// The three widths are how far the name slides left for one, two or three visible action
        /// buttons; SetNickShown adds a 20 unit margin to the chosen one.
        /// </summary>
        private const float TIME_MOVE_BUTTONS = 0.3f;
		private const float BUTTONS_WIDTH_1 = 115f;
		private const float BUTTONS_WIDTH_2 = 200f;
		private const float BUTTONS_WIDTH_3 = 285f;

		public Image bcgrImage;
		public GameObject userInfoPart;
		public Transform loaderContainer;
		public Loader loader;
		public Image avatarImage;
		public Text nameLabel;
		public Text idLabel;
		public Image onlineImage;
		public Image leagueImage;

		public RectTransform nameViewPort; // For animation

		public Button mainButton;
		public GameObject triangleClosed;
		public RectTransform buttonsContainer;
		public Button removeButton;
		public Button challengeButton;
		public Button inviteToClanButton;
		public Button messageButton;

		public Color statusOfflineColor;
		public Color nameOfflineColor;
		public Color idLabelOfflineColor;

		// Private
		private bool _isOnline;
		private SocUserInfo _socUserInfo;
		private bool _isButtonsShown;
		/// <summary>
		/// Starts true because the name is visible until the buttons are first opened; SetNickShown
		/// skips the tween when the requested state already holds.
		/// </summary>
		private bool _isNickShown = true;
		private UnityAction<FriendView, bool> _clickCallback;

		#region properties

		public long UserID
		{
			get;
			private set;
		}

		public string FacebookID
		{
			get;
			private set;
		}

		public bool IsNeedLoadFBImage
		{
			get;
			private set;
		}

		public TypeDefs.General.UserInfo UserInfo
		{
			get;
			private set;
		}
		#endregion

		public void Init(TypeDefs.General.UserInfo userInfo, UnityAction<FriendView, bool> clickCallback, UnityAction<FriendView> removeClickCallback,
			UnityAction<FriendView> challengeClickCallback, UnityAction<FriendView> inviteToClanClickCallback, UnityAction<FriendView> messageClickCallback, int index)
		{
			UserID = userInfo.UserID;
			FacebookID = userInfo.FacebookID;
			UserInfo = userInfo;
			_isOnline = userInfo.IsOnline;
			_clickCallback = clickCallback;

			avatarImage.gameObject.SetActive(false);
			// Odd rows get a fully transparent background, so rows 0, 2, 4 keep the prefab colour
			// and the list alternates.
			if (index % 2 != 0)
				bcgrImage.color = new Color(bcgrImage.color.r, bcgrImage.color.g, bcgrImage.color.b, 0f);

			leagueImage.sprite = AMonoSingleton<VAssets>.Instance.GetLeagueIconsSmall(userInfo.League);
			nameLabel.text = GetUserNameNotEmpty(userInfo) + "#" + userInfo.UserID;
			if (_isOnline)
				idLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_ADDFRM_ONLINE");
			else
			{
                // Elapsed time since the last login, with the stored time converted to local time
                // so it can be subtracted from DateTime.Now.
                TimeSpan ts = DateTime.Now - userInfo.LastOnline.ToLocalTime();
                // At 24 hours or more the whole days are printed, e.g. 50 hours gives TotalDays
                // 2.08, cast to 2; anything less uses the "today" text.
                if (ts.TotalHours >= 24.0)
                {
                    this.idLabel.text = string.Format("{0} {1} {2}", AMonoSingleton<VLocale>.Instance.Text("SID_SOC_LO"), (int)ts.TotalDays, AMonoSingleton<VLocale>.Instance.Text("SID_SOC_DAGO"));
                }
                else
                {
                    this.idLabel.text = string.Format("{0} {1}", AMonoSingleton<VLocale>.Instance.Text("SID_SOC_LO"), AMonoSingleton<VLocale>.Instance.Text("SID_SOC_TODAY"));
                }
				onlineImage.color = statusOfflineColor;
				nameLabel.color = nameOfflineColor;
				idLabel.color = idLabelOfflineColor;
			}

			if (removeClickCallback != null)
				removeButton.onClick.AddListener(() => { removeClickCallback(this); });
			// A null challenge callback hides the challenge button, which is how the page keeps
			// offline friends from being challenged.
			if (challengeButton != null)
			{
				if (challengeClickCallback != null)
					challengeButton.onClick.AddListener(() => { challengeClickCallback(this); });
				else
					challengeButton.gameObject.SetActive(false);
			}
			if (inviteToClanClickCallback != null)
				inviteToClanButton.onClick.AddListener(() => { inviteToClanClickCallback(this); });
			if (messageClickCallback != null)
				messageButton.onClick.AddListener(() => { messageClickCallback(this); });

			// Listeners are added and never removed here, so each Init call on the same view adds
			// another set.
			mainButton.onClick.AddListener(OnMainButtonClick);
		}

		public void EnableLoader()
		{
			userInfoPart.SetActive(false);
			loaderContainer.gameObject.SetActive(true);
			loader.EnableLoader();
		}

		public void HideButtons()
		{
			SetButtonsShown(false);
			SetNickShown(true);
		}

		public void SetFBInfo(SocUserInfo socUserInfo)
		{
			if (socUserInfo != null)
			{
				nameLabel.text += " (" + socUserInfo.name + ")";
				IsNeedLoadFBImage = true;
				_socUserInfo = socUserInfo;
				LoadAvatar(false);
			}
		}

		/// <summary>
		/// Does nothing without a FacebookID. The download only starts once SetFBInfo has stored
		/// the social info and the object is active, because a coroutine cannot run on an inactive
		/// GameObject; otherwise IsNeedLoadFBImage stays true so the page can call again later.
		/// </summary>
		public void LoadAvatar(bool isShowLoader)
		{
			if (string.IsNullOrEmpty(FacebookID))
				return;

			if (isShowLoader)
				EnableLoader();

			if (_socUserInfo != null && gameObject.activeSelf)
				StartCoroutine(LoadAvatarFromUrlCoroutine(_socUserInfo.pic1));
		}
		 
		private void OnMainButtonClick()
		{
			// Runs before the toggle: while the buttons are open the name is brought back, while
			// they are closed it slides away, and the callback then receives the new button state.
			SetNickShown(_isButtonsShown);
			SetButtonsShown(!_isButtonsShown);
			if (_clickCallback != null)
				_clickCallback(this, _isButtonsShown);
		}

		private string GetUserNameNotEmpty(TypeDefs.General.UserInfo userInfo)
		{
			return ((userInfo.Name != null) ? userInfo.Name : "NULL");
		}

		private void OnButtonsHiden()
		{
			buttonsContainer.gameObject.SetActive(false);
			removeButton.gameObject.SetActive(false);
			challengeButton.gameObject.SetActive(false);
			inviteToClanButton.gameObject.SetActive(false);
			triangleClosed.SetActive(true);
		}

		private void SetNickShown(bool isShown)
		{
			if (_isNickShown == isShown)
				return;

			if (!isShown)
			{
				// Example: offline and not a clan leader gives 115 + 20 = 135; online gives 220; a
				// clan leader gives 305, whether online or not.
				float widthField = BUTTONS_WIDTH_1;
				if (_isOnline)
					widthField = BUTTONS_WIDTH_2;
				if (IsClanLeader())
					widthField = BUTTONS_WIDTH_3;
				widthField += 20f;
				_isNickShown = false;
				// The slide is computed from the world position, but the return tween goes back to
				// anchored x 0, so the name is assumed to rest at anchored x 0.
				Vector2 vectorMove = nameViewPort.position;
				vectorMove.x -= widthField;
				// Stops any tween still running on the name so a fast second tap does not leave
				// two tweens fighting over the position.
				nameViewPort.DOKill();
				nameViewPort.DOMove(vectorMove, TIME_MOVE_BUTTONS).SetEase(Ease.OutSine);
			}
			else
			{
				if (_isNickShown)
					return;

				nameViewPort.DOKill();
				nameViewPort.DOAnchorPosX(0f, TIME_MOVE_BUTTONS).SetEase(Ease.OutSine);
				_isNickShown = true;
			}
		}

		private void SetButtonsShown(bool isShown)
		{
			if (_isButtonsShown == isShown)
				return;

			_isButtonsShown = isShown;

			if (_isButtonsShown)
			{
				buttonsContainer.gameObject.SetActive(true);
				removeButton.gameObject.SetActive(true);
				challengeButton.gameObject.SetActive(_isOnline);
				inviteToClanButton.gameObject.SetActive(IsClanLeader());
				triangleClosed.SetActive(false);
				// Places the panel one container width to the right, off its resting spot, so the
				// tween to x 0 slides it in.
				buttonsContainer.anchoredPosition = new Vector2(buttonsContainer.sizeDelta.x, buttonsContainer.anchoredPosition.y);
				buttonsContainer.DOAnchorPosX(0f, TIME_MOVE_BUTTONS).SetEase(Ease.OutSine);
				return;
			}
			else
			{
				// The buttons stay active while the panel slides out; OnButtonsHiden turns them
				// off only when the tween completes.
				buttonsContainer.DOAnchorPosX(buttonsContainer.sizeDelta.x, TIME_MOVE_BUTTONS).SetEase(Ease.OutSine).OnComplete(OnButtonsHiden);
				return;
			}
		}

		#region AvatarLoading
		/// <summary>
		/// Load image from url.
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private IEnumerator LoadAvatarFromUrlCoroutine(string url)
		{
			WWW www = new WWW(url);
			yield return www;

            // Whether the download succeeds or not, the loader is hidden, the user info is shown
            // again and the flag is cleared, so a failed load is not retried; the avatar is shown
            // only with a texture.
            var texture = www.texture == null ? null : www.texture;
			if (texture != null)
				avatarImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));

			loaderContainer.gameObject.SetActive(false);
			userInfoPart.SetActive(true);
			avatarImage.gameObject.SetActive(texture != null);
			IsNeedLoadFBImage = false;
		}
		#endregion

        private bool IsClanLeader()
        {
            // Counts as leader only when the profile has a positive clan UID and the clan reports
            // leadership; this decides both the invite button and the slide width.
            return AMonoSingleton<NordeRen>.Instance.User.Profile.clanUID > 0 && AMonoSingleton<NordeRen>.Instance.Clan.IsLeader(false);
        }
    }
}
