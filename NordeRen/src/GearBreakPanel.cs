/*
 * Shows a broken gear item with its modifiers and effects, plays the break sound and closes
 * through the animator when the overlay is tapped. Init creates one non-clickable gear icon, one
 * modifier view per listed boost except energy-per-match boosts, and one view per effect name. The
 * overlay click sets the animator's "Close" trigger, and OnPanelClosed destroys the panel object.
 */
using TypeDefs.Craft;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class GearBreakPanel : MonoBehaviour
    {
        public Transform modifierContainer;
        public Transform gearViewContainer;
        public CharItemsIcon gearViewPrefab;
        public ModifierEntryView modifierViewPrefab;
        public Button overlayButton;
        public Animator animator;

        public void Init(Gear gear)
        {
            // A null gear builds nothing and adds no overlay listener, so tapping the overlay does
            // nothing.
            if (gear == null)
            {
                return;
            }

            CharItemsIcon gearView = Instantiate(gearViewPrefab, gearViewContainer, false);
            gearView.InitGear(gear, null, true, -1, true);
            gearView.MakeNotClickable();

            foreach (var mod in gear.boost)
            {
                // Energy-per-match boosts get no row in the break summary.
                if (mod.type == TypeDefs.Character.Modifier.ModifierType.ENERGY_PER_MATCH)
                {
                    continue;
                }
                
                ModifierEntryView modView = Instantiate(modifierViewPrefab, modifierContainer, false);
                modView.Init(mod);
            }
            
            // Effects are optional, hence the null check that boosts do not get.
            if (gear.effects != null)
            {
                foreach (var modName in gear.effects)
                {
                    ModifierEntryView modView = Instantiate(modifierViewPrefab, modifierContainer, false);
                    modView.Init(modName, gear);
                }
            }
            
            VSound.Instance.PlayUISound(UISFXHelper.UISounds.GEAR_BREAK);

            overlayButton.onClick.AddListener(OnOverlayClick);
        }

        /// <summary>
        /// Disabling the overlay after the first tap keeps the "Close" trigger from being set again
        /// while the close animation plays.
        /// </summary>
        private void OnOverlayClick()
        {
            animator.SetTrigger("Close");
            overlayButton.interactable = false;
        }

        /// <summary>
        /// Destroys the whole panel GameObject, not only this component.
        /// </summary>
        private void OnPanelClosed()
        {
            Destroy(gameObject);
        }

        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetEventPanelPrefab("GearBreakPanel");
        }
    }
}
