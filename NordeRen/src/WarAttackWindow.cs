/*
 * Shows an attack confirmation between the player's character and a chosen opponent. Init shows
 * the attacker right away and gets the defender in one of two ways: it builds the defender locally
 * when the owner id is -1, or it asks the clan for it and waits for the character event.
 * OnGetCharacterInfoEvent then adds the opponent, hooks up the attack button and hides the loader.
 * The event handler is added in OnEnable and removed after the first result or in OnDisable.
 */
using TypeDefs.Character;
using TypeDefs.Clans;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class WarAttackWindow : MonoBehaviour
    {
        public Text descLabel;
        public Button attackBtn;
        public Transform myCharTransform;
        public Transform opponentTransform;

        public GameObject loaderPart;
        public Loader loader;
        public GameObject innerContainer;

        UnityEngine.Events.UnityAction<Character> _attackCallback;
        bool _isCharacterVisible;

        /// <summary>
        /// _isCharacterVisible has to be set before the local defender path, because that path
        /// calls the result handler at once.
        /// </summary>
        public void Init(Character attacker, CharacterShortData defender, UnityEngine.Events.UnityAction<Character> callback, bool isVisible)
        {
            _attackCallback = callback;
            SetLoading(true);

            InitCharacter(attacker, myCharTransform, true);
            _isCharacterVisible = isVisible;

            // An owner id of -1 is handled without a request: a character is taken from the clan
            // by the defender's level.
            if (defender.ownerID == -1L)
            {
                OnGetCharacterInfoEvent(NordeRen.Instance.Clan.GetDronCharacterByLevel(defender.level));
            }
            else
            {
                NordeRen.Instance.Clan.GetCharacterInfo(defender.ownerID, defender.characterUID);
            }

            descLabel.text = VLocale.Instance.Text("SID_CHOOSE_WAR_OPPONENT_DESC");
        }

        /// <summary>
        /// The button is disabled before the callback runs, so a second click cannot start another
        /// attack.
        /// </summary>
        void OnAttackClick(Character opponentCharacter)
        {
            attackBtn.enabled = false;
            if (_attackCallback != null)
            {
                _attackCallback(opponentCharacter);
            }
        }

        /// <summary>
        /// A hidden character is shown with the invisible-character setup instead of its data. Its
        /// info button is turned off in both cases.
        /// </summary>
        void InitCharacter(Character character, Transform parentTransform, bool isVisible)
        {
            GameObject newChar = Instantiate<GameObject>(TowerCharacterInfo.GetPrefab(), parentTransform);
            TowerCharacterInfo towerCharacterInfo = newChar.GetComponent<TowerCharacterInfo>();

            if (isVisible)
            {
                towerCharacterInfo.Init(character, null, null, null, false, false);
            }
            else
            {
                towerCharacterInfo.InitForInvisibleChar();
            }
            towerCharacterInfo.characterInfoButton.enabled = false;
        }

        void SetLoading(bool isLoading)
        {
            innerContainer.SetActive(!isLoading);
            if (isLoading)
            {
                loader.EnableLoader();
            }
            loaderPart.SetActive(isLoading);
        }

        public static GameObject GetAttackPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("AttackWarOpponentPanel");
        }

        /// <summary>
        /// The handler removes itself after the first result, so later character events do not add
        /// another opponent or another listener.
        /// </summary>
        void OnGetCharacterInfoEvent(Character opponentCharacter)
        {
            InitCharacter(opponentCharacter, opponentTransform, _isCharacterVisible);
            attackBtn.enabled = true;
            attackBtn.GetComponentInChildren<Text>().text = VLocale.Instance.Text("SID_ATTACK");
            attackBtn.onClick.AddListener(() =>
            {
                OnAttackClick(opponentCharacter);
            });
            SetLoading(false);
            if (NordeRen.Exist && NordeRen.Instance.Clan != null)
            {
                NordeRen.Instance.Clan.onGetCharacterEvent -= OnGetCharacterInfoEvent;
            } 
        }

        void OnEnable()
        {
            NordeRen.Instance.Clan.onGetCharacterEvent += OnGetCharacterInfoEvent;
        }

        void OnDisable()
        {
            if (NordeRen.Exist && NordeRen.Instance.Clan != null)
            {
                NordeRen.Instance.Clan.onGetCharacterEvent -= OnGetCharacterInfoEvent;
            }
        }
    }
}
