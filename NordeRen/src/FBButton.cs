/*
 * Drives a button that logs the player into or out of the social network, keeps its label in step
 * with the login state and shows a connection reward badge. Start subscribes to the manager's
 * change event and finds the label, the button and the child named "ResourceContainer"; OnDestroy
 * unsubscribes. A click either logs out or starts a login. The login result and the change event
 * both refresh the label and hide the badge once logged in, and a received user id is passed on
 * together with the current access token.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace NordeRen
{
	public class FBButton : MonoBehaviour
	{
		private Text _buttonLabel;
		private Button _button;
		public ResourceContainer _resourceContainer;

		private void Start()
		{
			SocialManager.Instance.socNetworkChangedEvent += OnSocNetworkChanged;

			if (_buttonLabel == null)
			{
				_buttonLabel = transform.GetComponentInChildren<Text>();
				SetButtonLabel(SocialManager.Instance.IsLoggedIn);
			}

			if (_button == null)
			{
				_button = transform.GetComponent<Button>();
			}
			_button.onClick.AddListener(OnButtonClick);

			if (_resourceContainer == null)
			{
				_resourceContainer = transform.Find("ResourceContainer").GetComponent<ResourceContainer>();
			}
			TypeDefs.Resources.Resource facebookConnectReward = VConfigs.Instance.GetSettings().facebookConnectReward;
			// The reward badge shows only when not logged in, with no stored Facebook ID in the
			// profile and a reward configured; for a count of 5 its text reads "+5".
			if (!SocialManager.Instance.IsLoggedIn && string.IsNullOrEmpty(NordeRen.Instance.User.Profile.FacebookID) && facebookConnectReward != null)
			{
				_resourceContainer.Init(facebookConnectReward, false, true, false);
				_resourceContainer.SetText("+"+facebookConnectReward.count);
			}
			else
			{
				_resourceContainer.gameObject.SetActive(false);
			}
		}

		private void OnDestroy()
		{
			if(SocialManager.Exist)
			{
				SocialManager.Instance.socNetworkChangedEvent -= OnSocNetworkChanged;
			}
		}

		public void AddCallback(UnityAction callback)
		{
			if (_button == null)
			{
				_button = transform.GetComponent<Button>();
			}
			if (callback != null)
			{
				_button.onClick.AddListener(callback);
			}
		}

		private void OnButtonClick()
		{
			if (SocialManager.Instance.IsLoggedIn)
			{
				SocialManager.Instance.Logout();
			}
			else
			{
				SocialManager.Instance.StartUp(OnStartUpSocNetwork);
			}
		}

		private void OnSocNetworkChanged(SocNetworkType socNetwork, bool isLoggedIn)
		{
			// Events for other networks are ignored.
			if (socNetwork == SocNetworkType.FB)
			{
				SetButtonLabel(isLoggedIn);

				if (isLoggedIn)
				{
					if (_resourceContainer == null)
					{
						_resourceContainer = transform.Find("ResourceContainer").GetComponent<ResourceContainer>();
					}

					if (_resourceContainer != null) 
					{
						_resourceContainer.gameObject.SetActive(false);
					}
				}
			}
		}

		private void SetButtonLabel(bool isLoggedIn)
		{
			if (_buttonLabel == null)
			{
				return;
			}

			if (isLoggedIn)
			{
				_buttonLabel.text = VLocale.Instance.Text("SID_LOGOUT_FB");
			}
			else
			{
				_buttonLabel.text = VLocale.Instance.Text("SID_LOGIN_FB");
			}
		}

		private void OnStartUpSocNetwork(SocUserInfo socUserInfo)
		{
			// The label uses the logged-out text when no user info arrived.
			SetButtonLabel(socUserInfo != null);
			if (SocialManager.Instance.IsLoggedIn && _resourceContainer != null)
			{
				_resourceContainer.gameObject.SetActive(false);
			}

			string fbId = null;

			// The id comes from the callback's info first, else from the manager's current user
			// info; an empty result stores nothing.
			if (socUserInfo != null)
			{
				fbId = socUserInfo.uid;
			}
			else if (SocialManager.Instance.UserInfo != null)
			{
				fbId = SocialManager.Instance.UserInfo.uid;
			}

			if (!string.IsNullOrEmpty(fbId))
			{
				NordeRen.Instance.SetFacebookID(fbId, SocialManager.Instance.CurrentAccessToken);
			}
		}
	}
}
