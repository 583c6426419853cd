/*
 * Builds the news page. Init clears the list, shows the loader and sends two independent requests,
 * one for news with clan invites and one for user gifts. Each response creates a NewsEntryView per
 * item and tracks them with its own list, finished-init counter and done flag. Only when both
 * flags are set does the loader hide and, if nothing remains, the empty label appear. Row
 * callbacks keep at most one row expanded and shrink the lists on removal.
 */
using TypeDefs.News;

namespace NordeRen {
	using System.Collections.Generic;
	using TypeDefs.Clans.ClanData;
	using UnityEngine;
	using UnityEngine.UI;

	public class NewsPanel:  BasePage {
		public CanvasGroup scrollViewCanvasGroup;
		public Transform   contentContainer;
		public Loader      loader;
		public GameObject  noNewsLabel;

		public Transform newsEntryViewPrefab;

		/// <summary>
		/// The currently expanded row, or null. At most one row is open at a time.
		/// </summary>
		private NewsEntryView       _openedView;
		private List<NewsEntryView> _newsViewsList;
		/// <summary>
		/// Counts finish callbacks from news and invite rows; news is done when this equals
		/// _newsViewsList.Count.
		/// </summary>
		private int                 _numNewsViewsInitFinish;
		private bool                _isNewsInitDone;
		private List<NewsEntryView> _giftsViewsList;
		private int                 _numGiftsViewsInitFinish;
		private bool                _isGiftsInitDone;

		/// <summary>
		/// The notification is updated only when both loads finished, so a panel destroyed mid-load
		/// leaves it unchanged. The count is whatever rows are left after claims and removals.
		/// </summary>
		private void OnDestroy() {
			if (AMonoSingleton<VUI>.Exist && _isNewsInitDone && _isGiftsInitDone) {
				int num = 0;
				if (_newsViewsList != null) {
					num += _newsViewsList.Count;
				}
				if (_giftsViewsList != null) {
					num += _giftsViewsList.Count;
				}
				AMonoSingleton<VUI>.Instance.UpdateNewsNotification(num);
			}
		}

		public override void Init() {
			// The loader sets the scroll view's alpha to 0, so rows build invisibly until
			// CheckAllViewsInitFinish restores it.
			SetEnableLoader(true);

			if (AMonoSingleton<NordeRen>.Exist) {
				// Resetting the flags and counters lets a repeated Init start fresh after the rows
				// are destroyed below.
				_isNewsInitDone = false;
				_isGiftsInitDone = false;
				_numNewsViewsInitFinish = 0;
				_numGiftsViewsInitFinish = 0;
				scrollViewCanvasGroup.gameObject.SetActive(true);
				noNewsLabel.SetActive(false);

				// clean up container for refreshing
				foreach (Transform child in contentContainer) {
					Destroy(child.gameObject);
				}

				// The responses may arrive in either order, since each sets only its own done flag
				// and both funnel into CheckAllViewsInitFinish.
				AMonoSingleton<NordeRen>.Instance.GetAllNews(OnGetAllNewsResponse);
				AMonoSingleton<NordeRen>.Instance.GetAllUserGifts(OnGetAllUserGiftsResponse);
			}
		}

		private void OnGetAllNewsResponse(NewsCollection newsCollection) {
			// Unity's null comparison is true here if the panel was destroyed before the response
			// arrived.
			if (this == null) {
				return;
			}

			List<News>     newsList        = newsCollection.newsCollection;
			List<ClanData> clanInvitesList = newsCollection.clanInvites;

			// News and clan invites share one list and one counter, so invite rows also report
			// through OnNewsViewInitFinish.
			_newsViewsList = new List<NewsEntryView>();
			int newsCount = 0;
			if (newsList != null) {
				newsCount += newsList.Count;
			}
			if (clanInvitesList != null) {
				newsCount += clanInvitesList.Count;
			}

			// With nothing to build, no finish callbacks will arrive, so this half is marked done
			// directly.
			if (newsCount == 0) {
				_isNewsInitDone = true;
				CheckAllViewsInitFinish();
			} else {
				float width = GetComponent<RectTransform>().rect.size.x;

				if (newsList != null) {
					foreach (News news in newsList) {
						Transform newsEntryView = Instantiate(newsEntryViewPrefab, contentContainer, false);
						NewsEntryView newsEntryViewScript = newsEntryView.GetComponent<NewsEntryView>();
						_newsViewsList.Add(newsEntryViewScript);
						newsEntryViewScript.Init(news, width, OnOpenedEntryViewChanged, OnViewRemoved,
							OnNewsViewInitFinish);
					}
				}

				if (clanInvitesList != null) {
					foreach (ClanData clanData in clanInvitesList) {
						Transform newsEntryView = Instantiate(newsEntryViewPrefab, contentContainer, false);
						NewsEntryView newsEntryViewScript = newsEntryView.GetComponent<NewsEntryView>();
						_newsViewsList.Add(newsEntryViewScript);
						newsEntryViewScript.Init(clanData, width, OnOpenedEntryViewChanged, OnViewRemoved,
							OnNewsViewInitFinish);
					}
				}
			}
		}

		private void OnGetAllUserGiftsResponse(UserGiftCollection userGiftCollection) {
			if (this == null) {
				return;
			}

			List<UserGift> userGiftsList = userGiftCollection.collection;

			_giftsViewsList = new List<NewsEntryView>();

			int userGiftsCount = (userGiftsList == null ? 0 : userGiftsList.Count);
			if (userGiftsCount == 0) {
				_isGiftsInitDone = true;
				CheckAllViewsInitFinish();
			} else if (userGiftsList != null) {
				foreach (UserGift userGift in userGiftsList) {
					Transform newsEntryView = Instantiate(newsEntryViewPrefab, contentContainer, false);
					NewsEntryView newsEntryViewScript = newsEntryView.GetComponent<NewsEntryView>();
					_giftsViewsList.Add(newsEntryViewScript);
					newsEntryViewScript.Init(userGift, transform.GetComponent<RectTransform>().rect.width,
						OnOpenedEntryViewChanged, OnViewRemoved, OnGiftsViewInitFinish);
				}
			}
		}

		/// <summary>
		/// Collapses the previously open row silently, even when it is the same row reporting its
		/// own close, then records the new open row or clears it.
		/// </summary>
		private void OnOpenedEntryViewChanged(NewsEntryView view, bool isOpened) {
			if (_openedView != null) {
				_openedView.Close();
			}

			if (isOpened) {
				_openedView = view;
			} else {
				_openedView = null;
			}
		}

		/// <summary>
		/// isNews selects the list; invite rows report true and land in the news list. When both
		/// lists are empty, the empty label replaces the scroll view.
		/// </summary>
		private void OnViewRemoved(NewsEntryView view, bool isNews) {
			if (isNews) {
				_newsViewsList.Remove(view);
			} else {
				_giftsViewsList.Remove(view);
			}

			int numNewsViews = 0;
			if (_newsViewsList != null) {
				numNewsViews += _newsViewsList.Count;
			}
			if (_giftsViewsList != null) {
				numNewsViews += _giftsViewsList.Count;
			}

			if (numNewsViews == 0) {
				scrollViewCanvasGroup.gameObject.SetActive(false);
				noNewsLabel.SetActive(true);
			}
		}

		/// <summary>
		/// Finishes may come late for rows that download images; the news half is done only when
		/// every row in the list has reported.
		/// </summary>
		private void OnNewsViewInitFinish() {
			_numNewsViewsInitFinish++;

			if (_numNewsViewsInitFinish == _newsViewsList.Count) {
				_isNewsInitDone = true;
				CheckAllViewsInitFinish();
			}
		}

		private void OnGiftsViewInitFinish() {
			_numGiftsViewsInitFinish++;

			if (_numGiftsViewsInitFinish == _giftsViewsList.Count) {
				_isGiftsInitDone = true;
				CheckAllViewsInitFinish();
			}
		}

		/// <summary>
		/// Runs from either half and acts only once both flags are set, so the second half to
		/// finish ends the loading state.
		/// </summary>
		private void CheckAllViewsInitFinish() {
			if (_isNewsInitDone && _isGiftsInitDone) {
				_isInit = true;
				SetEnableLoader(false);

				int numNewsViews = 0;
				if (_newsViewsList != null) {
					numNewsViews += _newsViewsList.Count;
				}
				if (_giftsViewsList != null) {
					numNewsViews += _giftsViewsList.Count;
				}

				if (numNewsViews == 0) {
					scrollViewCanvasGroup.gameObject.SetActive(false);
					noNewsLabel.SetActive(true);
				}
			}
		}

		private void SetEnableLoader(bool isEnable) {
			if (isEnable) {
				scrollViewCanvasGroup.alpha = 0f;
				loader.gameObject.SetActive(true);
				loader.EnableLoader();
			} else {
				scrollViewCanvasGroup.alpha = 1f;
				loader.gameObject.SetActive(false);
			}
		}

		public static GameObject GetPrefab() {
			return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("NewsPanel");
		}
	}
}
