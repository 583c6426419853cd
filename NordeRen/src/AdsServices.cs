/*
 * Shows rewarded video ads and claims their reward from the game server. OnAdClick stores a
 * WatchedAdInfo as the pending view and shows the rewarded placement. When the show finishes, the
 * result callback reports to analytics and CheckUnclaimedAd sends the pending reward type and slot
 * to the server. OnAdWatchedResult applies the answer: it counts the view toward the daily limit
 * that AdIsReady checks, applies chest content and slot data, updates the chest controller and
 * clears the pending view. The pending info is the state these methods share, so a new click
 * replaces any view still waiting for its claim.
 */
using System.Collections;
using TypeDefs.General;
using UnityEngine;
using UnityEngine.Advertisements;

namespace NordeRen
{
    public class VAds : MonoBehaviour
    {
        #region PRIVATE_FIELDS

        /// <summary>
        /// Pending view: set by OnAdClick and read when the claim is sent and when its answer
        /// arrives. It is cleared once the answer is handled, or when the show is skipped, fails or
        /// cannot start.
        /// </summary>
        private WatchedAdInfo _currentWatchedInfo;
        /// <summary>
        /// Set on every CheckUnclaimedAd call. The Finished callback passes the default false, so a
        /// claim sent right after a show closes the top panel, while a call with true leaves the UI
        /// as it is.
        /// </summary>
        private bool _isOnSceneLoad;
        private string _rewardedVideoKey = "rewardedVideo";

        #endregion

        void Awake()
        {
            Advertisement.Initialize(Constants.Ads.GAME_ID, false);
            DDOnLoad.Add(gameObject);
        }

        #region PUBLIC_METHODS

        /// <summary>
        /// Sends the claim only while a view is pending, and the answer arrives in
        /// OnAdWatchedResult. It can be called again for a view whose earlier claim came back with
        /// an error, since that answer leaves the pending info in place.
        /// </summary>
        public void CheckUnclaimedAd(bool isOnSceneLoad = false)
        {
            _isOnSceneLoad = isOnSceneLoad;

            if (_currentWatchedInfo != null)
            {
                VServer.Instance.OPS
                    .AdWatched(_currentWatchedInfo.type, OnAdWatchedResult, _currentWatchedInfo.slotNum);
            }
        }

        /// <summary>
        /// Both the loaded placement and the daily cap must allow a view: with a cap of 5 and
        /// todayViews at 5 this returns false. The count grows in OnAdWatchedResult.
        /// </summary>
        public bool AdIsReady()
        {
            return Advertisement.IsReady(_rewardedVideoKey)
                   && VConfigs.Instance.GetSettings().adSettings.maxViewsPerDay >
                   NordeRen.Instance.User.Profile.Ad.todayViews;
        }

        public void OnAdClick(WatchedAdInfo info)
        {
            _currentWatchedInfo = info;
            ShowAd();
        }

        #endregion

        #region PRIVATE_METHODS

        private void ShowAd()
        {
            ShowOptions options = new ShowOptions
            {
                resultCallback = AdCallbackhandler
            };

            // This checks the rewarded placement that the show uses. If it is not ready, nothing
            // is shown and no callback runs, so the pending info is dropped.
            if (Advertisement.IsReady(_rewardedVideoKey))
                Advertisement.Show(_rewardedVideoKey, options);
            else
                _currentWatchedInfo = null;
        }

        /// <summary>
        /// Finished claims the view and keeps the pending info until the claim is answered. Skipped and Failed drop it, so
        /// CheckUnclaimedAd sends nothing for that view.
        /// </summary>
        private void AdCallbackhandler(ShowResult result)
        {
            if (VAnalytics.Exist)
            {
                VAnalytics.Instance.AdWatched("chest", result.ToString());
            }

            switch (result)
            {
                case ShowResult.Finished:
                    CheckUnclaimedAd();
                    break;
                case ShowResult.Skipped:
                    _currentWatchedInfo = null;
                    break;
                case ShowResult.Failed:
                    GameLogger.Log("I swear this has never happened to me before", GameLogger.LogLevel.ERROR);
                    _currentWatchedInfo = null;
                    break;
            }
        }

        private void OnAdWatchedResult(ExitGames.Client.Photon.OperationResponse response, bool error)
        {
            // Returns before the clear at the end, so the view stays pending for a later
            // CheckUnclaimedAd.
            if (error)
                return;

            byte success = (byte) TypeDefs.Codes.ParameterCode.SUCCESS;
            if (response.Parameters.ContainsKey(success))
            {
                bool isSucceed = (bool) response.Parameters[success];
                // Each answered claim that carries the success key counts against the daily cap
                // used by AdIsReady.
                NordeRen.Instance.User.Profile.Ad.todayViews++;
                if (!_isOnSceneLoad)
                {
                    VUI.Instance.CloseTopPanel();
                }

                // May be null when no ChestController is in the scene; the chest calls below check
                // for it.
                ChestController chest = FindObjectOfType<ChestController>();
                // True once chest content arrives. It is passed negated to
                // ProcessChestSlotResponce and as is to UpdateAfterAdWatched, so both know whether
                // the content path ran.
                bool isAnimationPlayed = false;
                byte chestParameter = (byte) TypeDefs.Codes.ParameterCode.CHEST_CONTENT;
                if (response.Parameters.ContainsKey(chestParameter))
                {
                    var content =
                        (TypeDefs.Consumables.ChestContent) TypeDefs.Utils.Serializable<TypeDefs.Consumables.
                            ChestContent>.FromByteArray((byte[]) response.Parameters[chestParameter]);
                    NordeRen.Instance.User.ProcessChestContent(content, true);
                    isAnimationPlayed = true;
                    if (MainSceneVisualCTR.Exist)
                    {
                        MainSceneVisualCTR.Instance.ShowChestAnimation(content);
                    }
                    
                    if (_currentWatchedInfo != null && chest != null)
                    {
                        chest.StopTimer(_currentWatchedInfo.slotNum);
                    }
                }

                byte paramChestSlot = (byte) TypeDefs.Codes.ParameterCode.ChestSlot;
                if (response.Parameters.ContainsKey(paramChestSlot))
                {
                    var cs =
                        (TypeDefs.Consumables.ChestSlot)
                        TypeDefs.Utils.Serializable<TypeDefs.Consumables.ChestSlot>.FromByteArray((byte[])
                            response.Parameters[paramChestSlot]);
                    
                    if (cs != null)
                    {
                        NordeRen.Instance.User.ProcessChestSlotResponce(cs, !isAnimationPlayed);
                    }
                }

                if (_currentWatchedInfo != null && chest != null)
                {
                    chest.UpdateAfterAdWatched(_currentWatchedInfo.slotNum, isAnimationPlayed);
                }
            }

            // Reached on every path except the error return, including answers without the success
            // key.
            _currentWatchedInfo = null;
        }
        
        /// <summary>
        /// Freezes game time while an ad plays. It saves the current scale and sets it to zero,
        /// then waits one frame so the show can start. It keeps waiting while the ad is showing and
        /// then puts the saved scale back.
        /// </summary>
        private IEnumerator WaitForAd()
        {
            float currentTimeScale = Time.timeScale;
            Time.timeScale = 0f;

            yield return null;

            while (Advertisement.isShowing)
                yield return null;

            Time.timeScale = currentTimeScale;
        }

        #endregion
    }

    /// <summary>
    /// Reward type and chest slot of one ad view, as sent in the claim and used to update that slot
    /// afterwards.
    /// </summary>
    public class WatchedAdInfo
    {
        #region FIELDS

        public AdRewardType type;
        public int slotNum;

        #endregion

        #region CONCTUNUCTOR

        public WatchedAdInfo(AdRewardType type, int num)
        {
            this.type = type;
            slotNum = num;
        }

        #endregion

        #region OVERRIDES

        public override string ToString()
        {
            return $"[WatchedAdInfo] {type} {slotNum}";
        }

        #endregion
    }
}
