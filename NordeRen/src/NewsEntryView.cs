/*
 * Fills one expandable list row from one of three sources: a news item, a user gift or a clan
 * invite. Each public Init first runs the shared private Init to store the owner's callbacks and
 * wire the expand and close buttons. It then sets the labels, rewards and action buttons for its
 * source. Expanding and collapsing go through SetOpenState, which tells the owner so it can keep
 * one row open. onInitFinish fires once per Init: after LoadImage for news with an image URL, and
 * immediately otherwise.
 */
using TypeDefs.Clans.ClanData;
using TypeDefs.General;
using TypeDefs.News;
using TypeDefs.Resources;

namespace NordeRen {
	using System;
	using System.Collections;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Events;

	public class NewsEntryView: MonoBehaviour {
		public Button mainPartButton;
		public Text dateLabel;
		public Text newLabel;
		public GameObject shortDescrPart;
		public Image newsIconImage;
		public Text shortDescrTitleLabel;
		public Text shortDescrPlaceLabel;
		public ResourceContainer challengePtsResContainer;
		public Text shortDescr1Label;
		public GameObject topHeader;
		public GameObject descrPart;
		public Text descrLabel;
		public GameObject descrPartSpacer;
		public Transform rewardsParentContainer;
		public Button closeButton;
		public Text button1Label;
		public Button button1;
		public Text button2Label;
		public Button button2;
		public Sprite defaultGiftSprite;
		public Sprite defaultInviteSprite;

		/// <summary>
		/// Instantiated under rewardsParentContainer only when InitRewards finds at least one
		/// non-empty reward list, and it must carry a RewardsView component.
		/// </summary>
		public GameObject rewardsPrefab;

		private RewardsView _rewardsView;
		/// <summary>
		/// Only the field matching the Init that ran is set. OnClaimClick checks _news before
		/// _userGift, and the clan button handlers read _clanData.
		/// </summary>
		private News    _news;
		private UserGift _userGift;
		private ClanData _clanData;
		private bool _isOpened;

		/// <summary>
		/// Receives this row and its new open state whenever SetOpenState runs with
		/// isCallStateChanged true.
		/// </summary>
		private UnityAction<NewsEntryView, bool> _onOpenStateChanged;
		/// <summary>
		/// Receives this row and a flag that is true for news and clan invite rows and false for
		/// gift rows.
		/// </summary>
		private UnityAction<NewsEntryView, bool> _onRemovedCallback;
		private UnityAction _onInitFinish;

		public void Init(News news, float maxWidth, UnityAction<NewsEntryView, bool> onOpenStateChanged,
			UnityAction<NewsEntryView, bool> onRemovedCallback, UnityAction onInitFinish) {
			Init(onOpenStateChanged, onRemovedCallback, onInitFinish, OnMainPartButtonClick, OnCloseClick);

			_news = news;
			// The start time is converted to local time before formatting, so the shown day can
			// differ from the stored one.
			dateLabel.text       = DateTimeToString(news.startTime.ToLocalTime());
			shortDescrTitleLabel.text = VLocale.Instance.Text(news.title);
			shortDescr1Label.text     = VLocale.Instance.Text(news.shortDesc);

			// The badge keeps its prefab state for unread news; OnMainPartButtonClick hides it
			// once the news is read.
			if (!_news.isNew) {
				newLabel.gameObject.SetActive(false);
			}

			// Without a reward, the first button becomes a plain OK. InitRewards falls back to the
			// same thing when every reward list is empty.
			if (news.reward != null) {
				InitRewards(news.reward, maxWidth);
			} else {
				button1Label.text = VLocale.Instance.Text("SID_OK");
				rewardsParentContainer.gameObject.SetActive(false);
			}

			// descrLabel may be absent on news rows. A description that localizes to a single
			// space is treated as empty and hides the label; any other text is shown.
			if (descrLabel != null) {
				if (string.IsNullOrEmpty(news.description)) {
					descrLabel.gameObject.SetActive(false);
				} else {
					string description = VLocale.Instance.Text(news.description);

					if (description.Length == 1) {
						char symbol = description[0];
						if (symbol == ' ') {
							descrLabel.gameObject.SetActive(false);
						} else {
							descrLabel.gameObject.SetActive(true);
							descrLabel.text = description;
						}
					} else {
						descrLabel.gameObject.SetActive(true);
						descrLabel.text = description;
					}

				}
			}

			// The link is kept on a component added at runtime so that OnClaimClick can trigger it
			// after claiming.
			OpenBrowserBtn openBrowserBtn = this.gameObject.AddComponent<OpenBrowserBtn>();
			openBrowserBtn.forcePageUrl = _news.link;

			button1.onClick.AddListener(OnClaimClick);

			string url = news.imgURL;
			// With an image URL, the finish callback is deferred to the end of LoadImage, so the
			// owner's count only advances after the download.
			if (!string.IsNullOrEmpty(url)) {
				StartCoroutine(LoadImage(url));
			} else if (_onInitFinish != null) {
				_onInitFinish();
			}
		}

		public void Init(UserGift userGift, float maxWidth, UnityAction<NewsEntryView, bool> onOpenStateChanged,
			UnityAction<NewsEntryView, bool> onRemovedCallback, UnityAction onInitFinish) {
			Init(onOpenStateChanged, onRemovedCallback, onInitFinish, OnMainPartButtonClick, OnCloseClick);

			_userGift = userGift;
			descrLabel.gameObject.SetActive(false);
			topHeader.SetActive(false);

			// Challenge gifts carry numbers as text: the title is a rank (for example "3" becomes
			// "- <rank text> 3") and the message is a challenge-points amount. Each is parsed on
			// its own, and a failed parse logs an error and leaves that element in its prefab
			// state.
			if (userGift.type == UserGift.Type.CHALLENGE) {
				shortDescrTitleLabel.text = VLocale.Instance.Text("SID_CHALLENGE_GIFT_TITLE");
				shortDescr1Label.text     = VLocale.Instance.Text("SID_CHALLENGE_GIFT_MESSAGE");

				int titleNumb;
				if (Int32.TryParse(userGift.title, out titleNumb)) {
					shortDescrPlaceLabel.gameObject.SetActive(true);
					shortDescrPlaceLabel.text = "- " + VLocale.Instance.Text("SID_RANK") + " " + userGift.title;
				} else
					GameLogger.Log("Can't parse title in UserGift. Should be int, because of CHALLENGE type.",
						GameLogger.LogLevel.ERROR);

				int messageNumb;
				if (Int32.TryParse(userGift.message, out messageNumb)) {
					challengePtsResContainer.gameObject.SetActive(true);
					challengePtsResContainer.Init(
						new Resource(ResType.CHALLENGE_PTS, messageNumb), false, true,
						false);
				} else
					GameLogger.Log("Can't parse message in UserGift. Should be int.", GameLogger.LogLevel.ERROR);
			} else if (userGift.type == UserGift.Type.SUBSCRIPTION) {
				shortDescrTitleLabel.text = VLocale.Instance.Text("SID_SUB_GIFT_TITLE");
				shortDescr1Label.gameObject.SetActive(false);
			} else {
				// For other gift types, the title and message are passed to the localizer as they
				// are.
				shortDescrTitleLabel.text = VLocale.Instance.Text(userGift.title);
				shortDescr1Label.text     = VLocale.Instance.Text(userGift.message);
			}

			InitRewards(userGift.reward, maxWidth);

			// Gift rows never download an icon, so init finishes right after this setup.
			newsIconImage.sprite = defaultGiftSprite;

			button1.onClick.AddListener(OnClaimClick);

			if (_onInitFinish != null) {
				_onInitFinish();
			}
		}

		public void Init(ClanData clanData, float maxWidth,
			UnityAction<NewsEntryView, bool> onOpenStateChanged,
			UnityAction<NewsEntryView, bool> onRemovedCallback, UnityAction onInitFinish) {
			Init(onOpenStateChanged, onRemovedCallback, onInitFinish, OnMainPartButtonClick, OnCloseClick);

			_clanData = clanData;
			topHeader.SetActive(false);
			shortDescrTitleLabel.text = VLocale.Instance.Text("SID_INVITENEWS_TSHORT");
			shortDescr1Label.text     = VLocale.Instance.Text("SID_INVITENEWS_DSHORT") + " " + clanData.baseData.name;

			// Invite rows reuse the long description for a fixed invite text and offer two
			// buttons, join and cancel.
			descrLabel.text = VLocale.Instance.Text("SID_INVITENEWS_DLONG");
			rewardsParentContainer.gameObject.SetActive(false);
			newsIconImage.sprite  = defaultInviteSprite;
			button1.gameObject.SetActive(true);
			button2.gameObject.SetActive(true);
			button1Label.text     = VLocale.Instance.Text("SID_CLANINFOP_JOIN");
			button2Label.text     = VLocale.Instance.Text("SID_CANCEL");

			button1.onClick.AddListener(OnJoinClanClick);
			button2.onClick.AddListener(OnCancelClanClick);

			if (onRemovedCallback != null) {
				// These are added after the join and cancel listeners, so the invite answer is
				// sent before the owner removes the row from its list. This Init never destroys
				// the row itself.
				button1.onClick.AddListener(delegate { onRemovedCallback(this, true); });
				button2.onClick.AddListener(delegate { onRemovedCallback(this, true); });
			}

			if (_onInitFinish != null) {
				_onInitFinish();
			}
		}

		/// <summary>
		/// Collapses without raising _onOpenStateChanged. The panel calls this from inside its own
		/// state-change handler, so notifying would re-enter that handler.
		/// </summary>
		public void Close() {
			SetOpenState(false, false);
		}

		/// <summary>
		/// Expands the row. For unread news only, it reports the read through ReadNews, clears
		/// isNew and hides the badge. Gift and invite rows just expand.
		/// </summary>
		private void OnMainPartButtonClick() {
			SetOpenState(true);
			if (_news == null)
				return;
			if (!_news.isNew)
				return;
			NordeRen.Instance.ReadNews(_news.ID);
			_news.isNew = false;
			newLabel.gameObject.SetActive(false);
		}
		/// <summary>
		/// Claims the news or gift, and for news then opens its link. It reports removal (true for
		/// news, false for gifts) and finally destroys this row's GameObject.
		/// </summary>
		private void OnClaimClick() {
			if (_news != null) {
				NordeRen.Instance.User.ClaimNews(_news.ID);
				GetComponent<OpenBrowserBtn>().OnClick();
			} else if (_userGift != null) {
				NordeRen.Instance.User.ClaimUserGift(_userGift.ID);
			}

			if (_onRemovedCallback != null) {
				_onRemovedCallback(this, _news == null ? false : true);
			}
			Destroy(this.gameObject);
		}

		private void OnCloseClick() {
			SetOpenState(false);
		}

		private void OnJoinClanClick() {
			NordeRen.Instance.Clan.ProcessClanInvite(_clanData.baseData.uid, true);
		}

		private void OnCancelClanClick() {
			NordeRen.Instance.Clan.ProcessClanInvite(_clanData.baseData.uid, false);
		}


		/// <summary>
		/// Shared setup that every public Init runs first, before any label or button is touched.
		/// </summary>
		private void Init(UnityAction<NewsEntryView, bool> onOpenStateChanged,
			UnityAction<NewsEntryView, bool> onRemovedCallback,
			UnityAction onInitFinish,
			UnityAction mainPartClickCallback, UnityAction closeClickCallback) {
			_onOpenStateChanged = onOpenStateChanged;
			_onRemovedCallback  = onRemovedCallback;
			_onInitFinish       = onInitFinish;

			mainPartButton.onClick.AddListener(mainPartClickCallback);
			closeButton.onClick.AddListener(closeClickCallback);
		}

		/// <summary>
		/// A null reward, or one whose six lists are all null or empty, counts as no reward:
		/// button1 reads OK and the container is hidden. Otherwise a RewardsView is created at
		/// sibling index 1 inside the container and laid out to maxWidth.
		/// </summary>
		private void InitRewards(Reward reward, float maxWidth) {
			if (reward == null
				|| ((reward.ress == null || reward.ress.Count == 0)
					&& (reward.consums == null || reward.consums.Count == 0)
					&& (reward.characters == null || reward.characters.Count == 0)
					&& (reward.chests == null || reward.chests.Count == 0)
					&& (reward.gears == null || reward.gears.Count == 0)
					&& (reward.sms == null || reward.sms.Count == 0))) {
				button1Label.text = VLocale.Instance.Text("SID_OK");
				rewardsParentContainer.gameObject.SetActive(false);
			} else {
				button1Label.text = VLocale.Instance.Text("SID_COLLECT");

				GameObject rewardsObject =
					Instantiate(rewardsPrefab, rewardsParentContainer, false) as GameObject;
				_rewardsView = rewardsObject.GetComponent<RewardsView>();
				_rewardsView.transform.SetSiblingIndex(1);

				// A width of 0 falls back to this row's own sizeDelta.x.
				if (maxWidth == 0) {
					maxWidth = transform.GetComponent<RectTransform>().sizeDelta.x;
				}

				_rewardsView.InitWithoutCoroutine(reward, maxWidth);
			}
		}

		/// <summary>
		/// While open, the main button is disabled along with its animation and click sound, so the
		/// row can only be collapsed through closeButton or Close.
		/// </summary>
		private void SetOpenState(bool isOpen, bool isCallStateChanged = true) {
			descrPart.SetActive(isOpen);
			SetButton(mainPartButton, !isOpen);

			if (isCallStateChanged && _onOpenStateChanged != null) {
				_onOpenStateChanged(this, isOpen);
			}
		}

		/// <summary>
		/// Expects ButtonAnimation and ButtonClickSound on the same object as the button, because
		/// both are dereferenced directly.
		/// </summary>
		private void SetButton(Button button, bool isActive) {
			button.enabled = isActive;
			button.GetComponent<ButtonAnimation>().enabled = isActive;
			button.GetComponent<ButtonClickSound>().enabled = isActive;
		}

		/// <summary>
		/// Gives the localized month text for month 1 to 12, then a two-digit day and the year; for
		/// example, day 7 becomes "07".
		/// </summary>
		private string DateTimeToString(DateTime date) {
			string monthText = VLocale.Instance.Text("SID_MONTH_" + date.Month);

			return string.Format("{0} {1}, {2}",
				monthText, date.Day.ToString("D2"),
				date.Year);
		}

		/// <summary>
		/// If a texture comes back, it replaces the icon with a sprite covering the whole texture,
		/// centred pivot, at 100 pixels per unit. The finish callback runs whether or not a texture
		/// came back.
		/// </summary>
		private IEnumerator LoadImage(string url) {
			WWW www = new WWW(url);
			yield return www;

			Texture2D texture = www.texture;
			if (texture != null) {
				Rect rect = new Rect(0f, 0f, texture.width, texture.height);
				newsIconImage.sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 100);
			}

			if (_onInitFinish != null) {
				_onInitFinish();
			}
		}
	}
}
