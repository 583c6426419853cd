/*
 * Builds a five-star rating prompt. Clicking a star paints it and all stars before it gold. OK
 * records the prompt as answered, closes the top panel and opens the store only for the top
 * rating.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class RateUsPanel : MonoBehaviour
    {
        public Transform starContainer;
        public GameObject starPrefab;
        public Sprite whiteSprite;
        public Sprite goldSprite;

        public Button okButton;

        private int _rating;

        public void Init()
        {
            if(okButton != null)
                okButton.onClick.AddListener(GoToStore);

            for (int i = 0; i < 5; i++)
            {
                // The zero-based star index is copied so each listener keeps its own value.
                int starNum = i;
                GameObject star = Instantiate(starPrefab, starContainer, false);
                Button starButton = star.GetComponent<Button>();
                if(starButton != null)
                {
                    starButton.onClick.AddListener(() => OnStarClicked(starNum));
                }
            }
        }

        private void OnStarClicked(int starNumber)
        {
            _rating = starNumber;
            for (int i = 0; i < 5; i++)
            {
                starContainer.GetChild(i).GetComponent<Image>().sprite = ((i > starNumber) ? whiteSprite : goldSprite);
            }
        }

        private void GoToStore()
        {
            VConfigs.Instance.RatedApp = 0x01;
            VUI.Instance.CloseTopPanel();

            // _rating is zero-based, so only the fifth star (index 4) opens the store; four stars
            // give 3 and just close.
            if (_rating > 3)
                NordeRen.Instance.GoToStore();
        }

        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMigrationPrefab("RateUsPanel");
        }
    }
}
