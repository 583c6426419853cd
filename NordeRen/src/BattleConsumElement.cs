/*
 * Controls one consumable slot in the battle panel. It shows an item icon, an empty slot or a
 * locked slot, and tells a tap from a long press. Init must run before the pointer handlers, which
 * ignore the slot while its ID is empty. A press starts a coroutine that reveals a fill slider and
 * then opens an info panel. Releasing closes that panel and, for a short tap, fires the click
 * callback with the ID.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NordeRen
{
    public class BattleConsumElement : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        /// <summary>
        /// Press timeline: the slider appears 0.3 s after the press and fills over 0.2 s, so the
        /// info panel opens at 0.5 s.
        /// </summary>
        private const float TIME_BEFORE_INFO = 0.2f;
        private const float TIME_BEFORE_SLIDER = 0.3f;
        
        public Slider timerSlider;
        public BattleBottomPanel panel;
        
        public Image borderImage;
        public Image bcgrImage;
        public Image iconImage;
        public GameObject bcgrFullImage;

        public ButtonAnimation buttonAnimation;
        public ButtonClickSound buttonClickSound;

        public GameObject lockContainer;
        
        private ModalPanel _currentPanel;
        /// <summary>
        /// Time.time of the last press, compared on release to tell a tap from a hold.
        /// </summary>
        private float _pointerDownTime;
        private string _ID;
        private UnityEngine.Events.UnityAction<string> _clickCallback;
        private Button _button;
        
        public void Init(int index, string id, UnityEngine.Events.UnityAction<string> clickCallback)
        {
            _ID = id;
            _clickCallback = clickCallback;
            this._button = this.GetComponent<Button>();

            if (string.IsNullOrEmpty(id))
            {
                this._button.enabled = false;
                this.buttonAnimation.enabled = false;
                this.buttonClickSound.enabled = false;
                iconImage.gameObject.SetActive(false);
                
                // Slots at or beyond the profile's MaxConsumables show the lock, and the button's
                // own image becomes fully transparent; with a limit of 1, index 1 is locked.
                if (index >= AMonoSingleton<NordeRen>.Instance.User.Profile.MaxConsumables)
                {
                    this.lockContainer.SetActive(true);
                    this.iconImage.gameObject.SetActive(false);
                    this.bcgrImage.gameObject.SetActive(false);
                    
                    var image = this.GetComponent<Image>();
                    var color = image.color;
                    color.a = 0;
                    image.color = color;
                }
            }
            else
            {
                SetBcgrEnabled(false);
                this.bcgrFullImage.SetActive(true);
                iconImage.sprite = AMonoSingleton<VAssets>.Instance.GetIconForConsumable(_ID);
            }
        }
        
        /// <summary>
        /// If moveID is not this slot's ID, nothing changes and false is returned. Otherwise it
        /// shows the empty background, drops all click listeners and returns true, so the panel
        /// stops searching.
        /// </summary>
        public bool SetEmptyConsum(string moveID)
        {
            if (moveID != _ID)
            {
                return false;
            }

            _ID = null;
            this.bcgrFullImage.SetActive(false);
            iconImage.gameObject.SetActive(false);
            SetBcgrEnabled(true);
            this._button.interactable = false;
            this._button.onClick.RemoveAllListeners();
            
            this.GetComponent<ButtonAnimation>().enabled = false;
            this.GetComponent<ButtonClickSound>().enabled = false;
            
            return true;
        }

        private void SetBcgrEnabled(bool isEnabled)
        {
            this.borderImage.enabled = isEnabled;
            this.bcgrImage.gameObject.SetActive(isEnabled);
        }

        private IEnumerator TimerCoroutine(float timeBeforeSlider, float timeBeforeInfo)
        {
            yield return new WaitForSeconds(timeBeforeSlider);
            timerSlider.gameObject.SetActive(true);
            float currentTime = 0;
            // The slider value rises from 0 toward 1 over timeBeforeInfo seconds, one step per
            // frame.
            while (currentTime < timeBeforeInfo)
            {
                timerSlider.value = currentTime / timeBeforeInfo;
                yield return null;
                currentTime += Time.deltaTime;
            }

            ReadyShowPanel();
        }

        private void ReadyShowPanel()
        {
            timerSlider.gameObject.SetActive(false);
            _currentPanel =
                AMonoSingleton<VUI>.Instance.ShowConsumableInfoPanel(
                    AMonoSingleton<VConfigs>.Instance.GetConsumableByID(_ID));
        }
        
        public void DisableButton(bool interactable = true)
        {
            if (this._button != null)
            {
                this._button.interactable = interactable;
            }
        }
        
        //Methods on pointer down/up/exit
        public void OnPointerDown(PointerEventData eventData)
        {
            if (string.IsNullOrEmpty(_ID))
            {
                return;
            }

            timerSlider.gameObject.SetActive(false);
            _pointerDownTime = Time.time;
            StartCoroutine(TimerCoroutine(TIME_BEFORE_SLIDER, TIME_BEFORE_INFO));
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (string.IsNullOrEmpty(_ID))
            {
                return;
            }
            
            timerSlider.gameObject.SetActive(false);
            StopAllCoroutines();
            if (_currentPanel != null)
            {
                AMonoSingleton<VUI>.Instance.ClosePanel(_currentPanel);
                _currentPanel = null;
            }

            // A release counts as a click only within 0.3 s of the press and while the button is
            // interactable. Released at 0.25 s the item is used; at 0.4 s it is not. The button is
            // disabled before the callback runs, so a second tap is ignored.
            if (_clickCallback != null && this._button.IsInteractable() && Time.time - _pointerDownTime <= TIME_BEFORE_SLIDER)
            {
                DisableButton(false);
                _clickCallback(_ID);
            }
        }

        /// <summary>
        /// Leaving the button cancels the pending slider and info panel, but a panel that is
        /// already open stays open.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            timerSlider.gameObject.SetActive(false);
            StopAllCoroutines();
        }
    }
}
