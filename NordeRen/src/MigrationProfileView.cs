/*
 * Fills one migration profile card from MigrateUserInfo: league sprite, gold and gems views,
 * rating, name, ID, one character tile per character, win count, win rate and moves found. The
 * choose button reports back whether this card is the local one.
 */
using System.Collections.Generic;
using TypeDefs.General;
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class MigrationProfileView : MonoBehaviour
    {
        public Image leagueImage;
        public Transform resourcesContainer;
        public Transform resourcePrefab;
        public Text ratingLabel;
        public Text nameLabel;
        public Text idLabel;
        public Transform charContainer;
        public Transform charPrefab;
        public Button chooseButton;
        public ScrollRect scrollView;
        public Text winsLabel;
        public Text winrateLabel;
        public Text movesfoundLabel;

        public void Init(bool isLocal, MigrateUserInfo profile, UnityAction<bool> clickCallback)
        {
            leagueImage.sprite = VAssets.Instance.GetBaseSprite(profile.league);
            InitRes(ResType.GOLD, profile.gold);
            InitRes(ResType.GEMS, profile.gems);
            ratingLabel.text = profile.rating.ToString();
            // An empty or null name is shown as the literal text "NULL".
            nameLabel.text = string.IsNullOrEmpty(profile.name) ? "NULL" : profile.name;
            idLabel.text = "ID: " + profile.ID;

            List<MigrateCharacterInfo> chars = profile.characters;
            foreach (MigrateCharacterInfo charInfo in chars)
            {
                InitCharView(charInfo.UID, charInfo.level);
            }

            if (clickCallback != null)
            {
                // The lambda captures isLocal, so each card reports its own side; with a null
                // callback the button gets no listener.
                chooseButton.onClick.AddListener(() => clickCallback(isLocal));
            }

            int wins = profile.stats.wins;
            // The game count sums wins, defeats and draws; zero becomes 1, so an account with no
            // games shows 0% instead of dividing by zero.
            int numGames = wins + profile.stats.defeats + profile.stats.draws;
            if (numGames == 0)
            {
                numGames = 1;
            }

            winsLabel.text = wins.ToString();
            // Integer division truncates: 2 wins out of 3 games gives 200 / 3 = 66%, and 7 wins
            // out of 10 gives 70%.
            winrateLabel.text = (wins * 100 / numGames) + "%";

            // Shows owned cards against the size of the whole move collection from the configs,
            // such as "12/40".
            movesfoundLabel.text = profile.cardsOwned + "/" + VConfigs.Instance.GetAllMoves().collection.Count;
        }

        public void MakeScrollViewActive()
        {
            scrollView.enabled = true;
        }

        private void InitCharView(string uid, int level)
        {
            Transform charTransform = Instantiate(charPrefab, charContainer, false);
            // Passes a null name, so the tile's name label keeps its prefab text.
            charTransform.GetComponent<MigrationCharView>().Init(uid, level, null);
        }

        private void InitRes(ResType resType, int num)
        {
            Transform resGo = Instantiate(resourcePrefab, resourcesContainer, false);
            resGo.GetComponent<ResourceContainer>().Init(new Resource(resType, num), false, true, false);
        }

        /// <summary>
        /// Looks the resource up by the integer value of its type and falls back to a zero amount
        /// of that type when it is missing.
        /// </summary>
        private Resource GetRes(Dictionary<int, Resource> resDict, ResType resType)
        {
            Resource resData;
            if (resDict.TryGetValue((int) resType, out resData))
            {
                return resData;
            }

            return new Resource(resType, 0);
        }
    }
}
