/*
 * Lists pending clan join requests from ClanData.requests with one view per user ID, keeping the
 * views in a dictionary keyed by that ID. When a view reports a decision, its row is destroyed and
 * removed, and the empty label appears once no rows remain. Scrolling stays off until the modal
 * panel reports that its show has finished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class JoinRequestsPanel : MonoBehaviour
    {
        public ScrollRect scrollRect;
        public Transform joinRequestsContainer;
        public JoinRequestView joinRequestViewPrefab;
        public GameObject noRequestsLabel;

        private ModalPanel _panel;
        private Dictionary<long, JoinRequestView> _joinRequestViewsList;

        /// <summary>
        /// Removes the show handler here too, in case the panel is destroyed before its show
        /// completes.
        /// </summary>
        private void OnDestroy()
        {
            if (_panel != null)
            {
                _panel.showCompleteEvent -= OnShowComplete;
            }
        }

        public void Init(ModalPanel panel)
        {
            _panel = panel;
            _panel.showCompleteEvent += OnShowComplete;
            
            scrollRect.enabled = false;

            List<long> requests = NordeRen.Instance.Clan.ClanData.requests;
            // Dictionary.Add throws on a repeated key, so the request list must not hold the same
            // user ID twice.
            _joinRequestViewsList = new Dictionary<long, JoinRequestView>();
            
            if (requests.Count > 0)
            {
                foreach (long req in requests)
                {
                    JoinRequestView jRequestView = Instantiate(joinRequestViewPrefab, joinRequestsContainer);
                    jRequestView.Init(req, OnClickAcceptOrNot);
                    _joinRequestViewsList.Add(req, jRequestView);
                }
            }
            else
            {
                noRequestsLabel.SetActive(true);
            }
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself and then enables scrolling.
        /// </summary>
        private void OnShowComplete()
        {
            _panel.showCompleteEvent -= OnShowComplete;
            scrollRect.enabled = true;
        }

        /// <summary>
        /// The user ID must still be in the dictionary; the indexer throws KeyNotFoundException if
        /// the same request is reported twice.
        /// </summary>
        private void OnClickAcceptOrNot(long userID, bool isAccepted)
        {
            Destroy(_joinRequestViewsList[userID].gameObject);
            _joinRequestViewsList.Remove(userID);

            if (_joinRequestViewsList.Count == 0)
            {
                noRequestsLabel.SetActive(true);
            }
        }
        
        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("JoinRequestsPanel");
        }
    }
}
