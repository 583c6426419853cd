using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// Top bar of the Main scene: rating (opens the league list), gold and gems counts, the shop
    /// button with its glow and the news button with its notification mark. Resources flying to
    /// the bar (ResourceVFX) aim at the three icons.
    /// </summary>
    public class UpperMenuPart : MonoBehaviour
    {
        public Button ratingButton;
        public Image ratingIcon;
        public Text ratingLabel;

        public Image goldIcon;
        public Text goldLabel;

        public Image gemsIcon;
        public Text gemsLabel;

        public Button shopButton;
        public GameObject shopGlow;

        public Button newsButton;
        public GameObject newsNotification;

        /// <summary>
        /// Set while the league list is open, so a second request is ignored (VUI.ShowLeagueListPanel).
        /// </summary>
        public bool IsLeagueOpened { get; set; }

        /// <summary>
        /// Set while the shop is open, so it opens only once at a time (VUI.ShowShopPanel).
        /// </summary>
        public bool IsShopOpened { get; set; }

        private void Start()
        {
            ratingButton.onClick.AddListener(OnRatingClick);
            shopButton.onClick.AddListener(OnShopClick);
            newsButton.onClick.AddListener(OnNewsClick);

            AMonoSingleton<NordeRen>.Instance.User.resourcesChangedEvent += OnResourcesChanged;

            ChangeRatingIcon();
            UpdateResources();
        }

        private void OnDestroy()
        {
            if (AMonoSingleton<NordeRen>.Exist && AMonoSingleton<NordeRen>.Instance.User != null)
            {
                AMonoSingleton<NordeRen>.Instance.User.resourcesChangedEvent -= OnResourcesChanged;
            }
        }

        /// <summary>
        /// Shows the player's current league on the rating button.
        /// </summary>
        public void ChangeRatingIcon()
        {
            Sprite leagueSprite = AMonoSingleton<VAssets>.Instance.GetLeagueIconsSmall(AMonoSingleton<NordeRen>.Instance.User.Profile.LeagueUID);
            if (leagueSprite != null)
                ratingIcon.sprite = leagueSprite;
        }

        public void DisableShopGlow()
        {
            shopGlow.SetActive(false);
        }

        public void SetNewsNotification(bool isActive)
        {
            newsNotification.SetActive(isActive);
        }

        private void OnResourcesChanged(bool showAnimation)
        {
            UpdateResources();
        }

        private void UpdateResources()
        {
            User user = AMonoSingleton<NordeRen>.Instance.User;
            ratingLabel.text = user.GetResCount(ResType.RATING).ToString();
            goldLabel.text = user.GetResCount(ResType.GOLD).ToString();
            gemsLabel.text = user.GetResCount(ResType.GEMS).ToString();
        }

        private void OnRatingClick()
        {
            AMonoSingleton<VUI>.Instance.ShowLeagueListPanel();
        }

        private void OnShopClick()
        {
            AMonoSingleton<VUI>.Instance.ShowShopPanel();
        }

        private void OnNewsClick()
        {
            AMonoSingleton<VUI>.Instance.ShowNewsMailChatPanel();
        }
    }
}
