/*
 * Lists the player's characters that can be donated, so the player can pick one and hand its UID
 * to a callback. Init either builds the list from a collection it is given, or asks for the user's
 * collection and builds the list when the collection event arrives. Building is delayed until the
 * modal has finished opening if the data comes in before that. Characters with no fights are moved
 * to the front, and the first of them is preselected. The donate button sends the selected UID and
 * closes the top panel.
 */
using TypeDefs.Character;
using TypeDefs.Clans;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class WarCharactersListWindow : MonoBehaviour
    {
        public Text descLabel;
        public Button donateButton;
        public Transform charsParentTransform;
        public ScrollRect scrollRect;
        public GameObject noCharsToDonateContainer;

        public GameObject loaderPart;
        public Loader loader;
        public GameObject innerContainer;

        /// <summary>
        /// Set when the modal's show animation has finished. It decides whether a collection result
        /// can be built now or has to wait.
        /// </summary>
        bool _isOpened;

        TowerCharacterInfo _currentPanel;
        ModalPanel _panel;

        UnityEngine.Events.UnityAction<string> _callback;

        void OnEnable()
        {
            NordeRen.Instance.User.onGetCollectionEvent += OnGetCollectionEvent;
        }

        void OnDisable()
        {
            if (NordeRen.Exist && NordeRen.Instance.User != null && NordeRen.Instance.Clan != null)
            {
                NordeRen.Instance.User.onGetCollectionEvent -= OnGetCollectionEvent;
            }
        }

        void OnDestroy()
        {
            if (_panel != null)
            {
                _panel.showCompleteEvent -= OnShowComplete;
            }
        }

        /// <summary>
        /// The scroll rect stays off until the show animation completes. With no collection, the
        /// button stays disabled until a list with entries is built.
        /// </summary>
        public void Init(CharactersCollection collection, ModalPanel panel, string descText, string btnText, UnityEngine.Events.UnityAction<string> callback)
        {
            scrollRect.enabled = false;

            SetLoading(true);

            _panel = panel;
            _panel.showCompleteEvent += OnShowComplete;

            if (collection == null)
            {
                donateButton.enabled = false;
                NordeRen.Instance.User.UpdateMyCollection();
            }
            else
            {
                InitCharactersScroll(collection);
            }

            _callback = callback;
            descLabel.text = descText;
            donateButton.GetComponentInChildren<Text>().text = btnText;

            donateButton.onClick.AddListener(OnDonateClick);
        }

        /// <summary>
        /// The button is only kept visible when a character is preselected, so _currentPanel is set
        /// when this runs.
        /// </summary>
        void OnDonateClick()
        {
            if (_callback != null)
            {
                _callback(_currentPanel.WarCharacter.UID);
            }
            donateButton.enabled = false;
            VUI.Instance.CloseTopPanel();
        }

        /// <summary>
        /// Only the previous selection is cleared here. The clicked panel becomes the current one.
        /// </summary>
        void OnCharacterClick(TowerCharacterInfo panel)
        {
            if (panel == _currentPanel)
            {
                return;
            }

            if (_currentPanel != null)
            {
                _currentPanel.DeselectThisCharacter();
            }

            _currentPanel = panel;
        }

        void OnShowComplete()
        {
            _panel.showCompleteEvent -= OnShowComplete;
            scrollRect.enabled = true;
            _isOpened = true;
        }

        /// <summary>
        /// If the modal is still opening, building waits for showCompleteEvent through
        /// UpdateCollection, which removes itself after one call.
        /// </summary>
        void OnGetCollectionEvent()
        {
            if (_isOpened)
            {
                InitCharactersScroll(NordeRen.Instance.User.Characters);
            }
            else
            {
                _panel.showCompleteEvent += UpdateCollection;
            }
        }

        /// <summary>
        /// Donated characters and characters already in a tower are left out. Characters with no
        /// fights are moved to the next front index in turn. For example, with A (2 fights), B (0)
        /// and C (0) the order becomes B, C, A, and B is preselected.
        /// </summary>
        void InitCharactersScroll(CharactersCollection collection)
        {
            int indexCounter = 0;
            foreach (var character in collection.Values)
            {
                if (character.TowerSpecific.donated || character.TowerSpecific.inTower)
                {
                    continue;
                }
                GameObject newChar = Instantiate(TowerCharacterInfo.GetPrefab(), charsParentTransform);
                TowerCharacterInfo towerCharacterInfo = newChar.GetComponent<TowerCharacterInfo>();

                towerCharacterInfo.Init(character, null, () => {
                    OnCharacterClick(towerCharacterInfo);
                }, null, true, false);

                if (_currentPanel == null && character.TowerSpecific.fightsCount <= 0)
                {
                    _currentPanel = towerCharacterInfo;
                    _currentPanel.SelectThisCharacter();
                }
                donateButton.enabled = true;

                if (character.TowerSpecific.fightsCount <= 0)
                {
                    towerCharacterInfo.transform.SetSiblingIndex(indexCounter);
                    indexCounter++;
                }
            }

            // With no preselected character, the empty notice replaces both the list and the
            // button, even if characters with fights were listed.
            if (_currentPanel == null)
            {
                noCharsToDonateContainer.SetActive(true);
                scrollRect.gameObject.SetActive(false);
                donateButton.gameObject.SetActive(false);
            }
            else if (charsParentTransform.childCount == 0)
            {
                donateButton.interactable = false;
            }
            SetLoading(false);
        }

        void SetLoading(bool isLoading)
        {
            innerContainer.SetActive(!isLoading);
            loaderPart.SetActive(isLoading);
            if (isLoading)
            {
                loader.EnableLoader();
            }
        }

        void UpdateCollection()
        {
            _panel.showCompleteEvent -= UpdateCollection;
            InitCharactersScroll(NordeRen.Instance.User.Characters);
        }

        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("WarCharacterListWindow");
        }
    }
}
