/*
 * Builds one WarCharacterElement per donated character in the clan tower, lets the player pick
 * one, and on assign passes the picked element's GetID value to the callback and closes the modal.
 * Init must run first with the modal panel, because it attaches all listeners and subscribes to
 * the panel's show-complete event. _selected is shared by the click and assign handlers.
 */
using System.Collections.Generic;
using TypeDefs.Clans;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// Lists the characters donated to the clan tower so one can be placed in a tower slot. The
    /// chosen character's index in the donated list goes to the callback, as CharacterDropSlot
    /// sends it for a drag and drop.
    /// </summary>
    public class AssignFromDonatedPanel : MonoBehaviour
    {
        public Transform charsParentTransform;
        public ScrollRect scrollRect;
        public GameObject noCharsContainer;
        public Button assignButton;

        private ModalPanel _panel;
        private UnityAction<int> _callback;
        private WarCharacterElement _selected;

        /// <summary>
        /// Covers a panel destroyed before its show animation completes. Removing a handler that is
        /// no longer subscribed does nothing.
        /// </summary>
        private void OnDestroy()
        {
            if (_panel != null)
            {
                _panel.showCompleteEvent -= OnShowComplete;
            }
        }

        public void Init(ModalPanel panel, UnityAction<int> callback)
        {
            _panel = panel;
            _callback = callback;

            // Scrolling stays off until the modal's show animation finishes.
            scrollRect.enabled = false;
            _panel.showCompleteEvent += OnShowComplete;

            List<CharacterShortData> donatedCharacters = AMonoSingleton<NordeRen>.Instance.Clan.ClanData.tower.donatedCharacters;
            if (donatedCharacters != null)
            {
                for (int i = 0; i < donatedCharacters.Count; i++)
                {
                    WarCharacterElement element = Instantiate(WarCharacterElement.GetPrefab(), charsParentTransform).GetComponent<WarCharacterElement>();
                    element.Init(donatedCharacters[i], i);
                    element.DeselectThisCharacter();
                    // element is declared inside the loop, so each lambda captures its own element
                    // and each button reports its own entry.
                    element.button.onClick.AddListener(() => OnCharacterClick(element));
                }
            }

            // Nothing can be assigned until a character is chosen.
            assignButton.interactable = false;
            assignButton.onClick.AddListener(OnAssignClick);

            // With a null or empty list, only the empty-state container stays visible.
            if (donatedCharacters == null || donatedCharacters.Count == 0)
            {
                noCharsContainer.SetActive(true);
                scrollRect.gameObject.SetActive(false);
                assignButton.gameObject.SetActive(false);
            }
        }

        private void OnCharacterClick(WarCharacterElement element)
        {
            // Deselecting the previous choice first keeps at most one element marked.
            if (_selected != null)
            {
                _selected.DeselectThisCharacter();
            }

            _selected = element;
            _selected.SelectThisCharacter();
            assignButton.interactable = true;
        }

        private void OnAssignClick()
        {
            // Locked at once so a second click cannot report twice before the panel closes.
            assignButton.interactable = false;

            // _selected is set here, because the assign button only becomes interactable in
            // OnCharacterClick.
            if (_callback != null)
                _callback(_selected.GetID());

            AMonoSingleton<VUI>.Instance.ClosePanel(_panel);
        }

        private void OnShowComplete()
        {
            // Unsubscribes itself, so scrolling is enabled once per show.
            _panel.showCompleteEvent -= OnShowComplete;
            scrollRect.enabled = true;
        }

        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("AssignFromDonatedPanel");
        }
    }
}
