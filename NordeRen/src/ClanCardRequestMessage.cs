/*
 * Shows one clan chat entry in which a member asks for special move cards. It shows the requester,
 * the card, the viewer's own count of that card against the next-level threshold, and a bar of
 * cards received against the maximum. Init stores the request and fills every view. UpdateView
 * later either removes the entry or swaps in the new request and refreshes progress, counts and
 * the give button. UpdatePlayerCardsNumber, the donate check and the click handler all read the
 * stored request, so Init must run before any of them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class ClanCardRequestMessage : MonoBehaviour, IClanMessage
    {
        public Text usernameLabel;
        public CharItemsIcon smView;
        public Text youHaveLabel;
        public Button giveCardButton;
        public Slider movesReceivedSlider;
        public Text movesReceivedLabel;
        public GameObject youHaveTextLabel;
        public ResourceContainer resView;

        /// <summary>
        /// Special move UID of this request, set by Init from the request.
        /// </summary>
        public string SmID { get; private set; }
        
        private TypeDefs.Clans.Chat.ClanSmRequest _clanSmRequest;

        public void Init(TypeDefs.Clans.Chat.ClanSmRequest clanSmRequest)
        {
            // Everything below and every later handler reads this stored request, so it is
            // assigned before anything else runs.
            _clanSmRequest = clanSmRequest;
            SmID = _clanSmRequest.smUID;
            // Views of (your nick, special move, card count)
            usernameLabel.text = _clanSmRequest.userName + " #" + _clanSmRequest.userID;
            
            giveCardButton.onClick.AddListener(OnGiveCardClick);
            
            // Clicking the card icon calls OnSMClick, which opens the special move info panel at
            // the level carried by the clicked move's base data.
            smView.InitSM(AMonoSingleton<VConfigs>.Instance.GetSMInfo(SmID), 1, OnSMClick, true, -1, false);
            smView.SetUpdateArrowVisibility(false);
            smView.HideSMLevel();
            smView.HideSMMana();
            
            // Card gift request (progress).
            UpdatePlayerCardsNumber();

            movesReceivedLabel.text = _clanSmRequest.recd + "/" + _clanSmRequest.maxAmount;
            // maxValue is set before value because the slider clamps its value into its range.
            // With recd 2 and maxAmount 5, the label reads "2/5" and the bar is 40 percent full.
            movesReceivedSlider.maxValue = _clanSmRequest.maxAmount;
            movesReceivedSlider.value = _clanSmRequest.recd;
        }

        public void UpdateView(TypeDefs.Clans.Chat.ClanMsgA clanMessage)
        {
            // A message whose userID is 0 removes this entry from the chat. Any other update
            // replaces the stored request and refreshes progress, card counts and button
            // visibility.
            if (clanMessage.userID == 0)
            {
                Destroy(gameObject);
            }
            else
            {
                _clanSmRequest = clanMessage as TypeDefs.Clans.Chat.ClanSmRequest;

                SetSmReceivedPart(_clanSmRequest);
                UpdatePlayerCardsNumber();
            }
        }

        public void UpdatePlayerCardsNumber()
        {
            var baseData = AMonoSingleton<VConfigs>.Instance.GetSMBase(_clanSmRequest.smUID);

            var cardsCount = 0;
            var cardsNextLvlCount = 0;
            if (baseData != null)
            {
                // current SM level calc (count of cards)
                cardsCount = AMonoSingleton<NordeRen>.Instance.User.GetSMCurrentCardsCount(baseData.uid);
                cardsNextLvlCount = baseData.lvl.nextLevel;
            }


            // Without the card in inventory, the count is replaced by the localized no-card text
            // and the companion label is hidden. Otherwise it shows owned cards against the
            // next-level threshold: 3 of 10 gives "3/10", and missing base data gives "0/0".
            if (!AMonoSingleton<NordeRen>.Instance.User.Inventory.HasSM(_clanSmRequest.smUID))
            {
                youHaveLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_NOCARD");
                youHaveTextLabel.SetActive(false);
            }
            else
            {
                youHaveLabel.text = cardsCount + "/" + cardsNextLvlCount;
                youHaveTextLabel.SetActive(true);
            }

            if (IsHideDonateButton(_clanSmRequest))
            {
                giveCardButton.gameObject.SetActive(false);
            }
        }

        public bool IsPlayerDonatedMax(TypeDefs.Clans.Chat.ClanSmRequest clanSmRequest)
        {
            var playerGivedMaxCards = 0;

            Dictionary<long, TypeDefs.Clans.Chat.ClanSmDonate> donators = clanSmRequest.donators;
            long playerID = AMonoSingleton<NordeRen>.Instance.User.Profile.ID;
            // A missing donators map, or no entry for the viewer, counts as zero given. With
            // maxDonatePerUser 5, the result turns true once the viewer has given 5.
            if (donators != null && donators.ContainsKey(playerID))
                playerGivedMaxCards = donators[playerID].amount;

            return playerGivedMaxCards >= clanSmRequest.maxDonatePerUser;
        }

        private bool IsHideDonateButton(TypeDefs.Clans.Chat.ClanSmRequest clanSmRequest)
        {
            // The button hides when any one of these holds: the viewer made the request, the
            // viewer owns none of these cards, the viewer reached the per-user limit, or the
            // request already has its maximum.
            return clanSmRequest.userID == AMonoSingleton<NordeRen>.Instance.User.Profile.ID ||
                   AMonoSingleton<NordeRen>.Instance.User.GetSMCurrentCardsCount(clanSmRequest.smUID) == 0 ||
                   IsPlayerDonatedMax(clanSmRequest) ||
                   clanSmRequest.recd >= clanSmRequest.maxAmount;
        }

        /// <summary>
        /// Sends the donation for this request's user and card; this handler changes no view
        /// itself.
        /// </summary>
        private void OnGiveCardClick() => AMonoSingleton<NordeRen>.Instance.Clan.DonateSm(_clanSmRequest.userID, _clanSmRequest.smUID);

        private void SetSmReceivedPart(TypeDefs.Clans.Chat.ClanSmRequest clanSmRequest)
        {
            movesReceivedLabel.text = clanSmRequest.recd + "/" + clanSmRequest.maxAmount;
            movesReceivedSlider.maxValue = clanSmRequest.maxAmount;
            movesReceivedSlider.value = clanSmRequest.recd;
        }
        
        private void OnSMClick(TypeDefs.Character.SMBase smBase) => AMonoSingleton<VUI>.Instance.ShowBattleSpecialMoveInfoPanel(smBase, smBase.lvl.lvl);
    }
}
