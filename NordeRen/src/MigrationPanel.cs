/*
 * Lets the player choose between the local and the other account profile during migration. Init
 * fills both profile views with the same click handler; the chosen profile is passed to the
 * callback first and the other second, then the panel closes by its ID. Scrolling in both profile
 * views and in the panel is enabled only after the modal's show completes.
 */
using TypeDefs.General;
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class MigrationPanel : MonoBehaviour
    {
        public ScrollRect scrollView;
        public MigrationProfileView localProfileView;
        public MigrationProfileView otherProfileView;

        private MigrateUserInfo _localProfile;
        private MigrateUserInfo _otherProfile;
        private UnityAction<MigrateUserInfo, MigrateUserInfo> _clickCallback;
        private ModalPanel _panel;

        public void Init(MigrateUserInfo localProfile, MigrateUserInfo otherProfile, UnityAction<MigrateUserInfo, MigrateUserInfo> clickCallback, ModalPanel panel)
        {
            // With either profile null nothing is stored or subscribed, and both views stay
            // unfilled.
            if (localProfile == null || otherProfile == null)
            {
                return;
            }

            _localProfile = localProfile;
            _otherProfile = otherProfile;
            _clickCallback = clickCallback;
            _panel = panel;
            
            localProfileView.Init(true, _localProfile, OnClickButton);
            otherProfileView.Init(false, _otherProfile, OnClickButton);

            _panel.showCompleteEvent += OnShowComplete;
        }

        /// <summary>
        /// Example: choosing the other profile calls the callback with (other, local); with no
        /// callback the panel still closes.
        /// </summary>
        private void OnClickButton(bool isLocalChoosed)
        {
            if (_clickCallback != null)
            {
                if (isLocalChoosed)
                {
                    _clickCallback(_localProfile, _otherProfile);
                }
                else
                {
                    _clickCallback(_otherProfile, _localProfile);
                }
            }
            
            VUI.Instance.ClosePanel(_panel.ID);
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself, then enables scrolling in both profile views
        /// and in the panel.
        /// </summary>
        private void OnShowComplete()
        {
            _panel.showCompleteEvent -= OnShowComplete;
            localProfileView.MakeScrollViewActive();
            otherProfileView.MakeScrollViewActive();
            scrollView.enabled = true;
        }
        
        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMigrationPrefab("MigrationPanel");
        }
    }
}
