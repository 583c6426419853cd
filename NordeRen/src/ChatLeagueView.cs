/*
 * Shows one league button on the chat page: its sprite comes from the league UID, a background
 * image marks the league currently connected, and clicks report the UID to the owner. Leagues
 * above the player's own are grayed out and made unclickable.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class ChatLeagueView : MonoBehaviour
    {
        #region Public fields
        public Image leagueImage;
        public Button button;
        public Image bcgrImage;
        public Material grayscaleMaterial;
        public CanvasGroup canvasGroup;
        public ResourceContainer ratingContainer;
        #endregion

        #region Private fields
        private UnityAction<int> _onConnectedClick;
        private int _leagueUID;
        #endregion

        #region Methods

        public void Init(int leagueUID, bool isConnected, UnityAction<int> onConnectedClick)
        {
            _onConnectedClick = onConnectedClick;
            _leagueUID = leagueUID;

            leagueImage.sprite = AMonoSingleton<VAssets>.Instance.GetBaseSprite(leagueUID);
            button.onClick.AddListener(OnConnectClick);
            SetConnected(isConnected);

            // The rating container is set up with a zero-amount rating resource.
            ratingContainer.Init(new TypeDefs.Resources.Resource(TypeDefs.Resources.ResType.RATING, 0, -1), false, true, false);
            if (leagueUID > AMonoSingleton<NordeRen>.Instance.User.Profile.LeagueUID)
            {
                leagueImage.material = grayscaleMaterial;
                // Turning off raycast blocking on the group stops the button from receiving clicks
                // for leagues the player has not reached.
                canvasGroup.blocksRaycasts = false;

                ratingContainer.iconImage.material = grayscaleMaterial;
            }
        }

        public void SetConnected(bool isConnected)
        {
            bcgrImage.enabled = isConnected;
        }

        private void OnConnectClick()
        {
            if (_onConnectedClick != null)
            {
                _onConnectedClick(_leagueUID);
            }
        }
        #endregion
    }
}
