/*
 * Shows the selected gear in a side panel: an icon, its localised name, and one entry row for each
 * boost modifier and each effect. A single icon is created on first use and reused for later
 * gears. The modifier rows are destroyed and rebuilt on every call from a shared ModifierEntryView
 * prefab. A null gear leaves the previous contents shown.
 */
using TypeDefs.Character;
using TypeDefs.Craft;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen {
    public class GearDescriptionPanel : MonoBehaviour {
        public CharItemsIcon gearViewPrefab;
        public Transform descrGearViewContainer;
        public Text nameLabel;
        public Transform modifierContainer;

        private CharItemsIcon _gearView;

        public void SetSelectedGearDescription(Gear gear) {
            if (gear == null) {
                return;
            }
            
            // Created lazily once and re-initialised for each gear, rather than instantiated on
            // every selection.
            if (_gearView == null) {
                _gearView = Instantiate(gearViewPrefab, descrGearViewContainer, false);
            }
            _gearView.InitGear(gear, null, true, -1, false);
            _gearView.MakeNotClickable();
            string localizedFullGearName = VLocale.Instance.Text(gear.name);
            // An empty localisation result shows the literal "NULL" in place of a blank label.
            nameLabel.text = string.IsNullOrEmpty(localizedFullGearName) ? "NULL" : localizedFullGearName;

            foreach (Transform child in modifierContainer) {
                // Destroy is deferred to the end of the frame, so the old rows still exist while
                // the new ones are appended after them.
                Destroy(child.gameObject);
            }
            GameObject modifierEntry = VAssets.Instance.GetGeneralUIPrefab("ModifierEntryView");
            if (modifierEntry == null) {
                GameLogger.Log("Modifier prefab is null!", GameLogger.LogLevel.ERROR);
                return;
            }
            foreach (Modifier modifier in gear.boost) {
                // Rating-boost modifiers get no row.
                if (modifier.type == Modifier.ModifierType.RATING_BOOST) {
                    continue;
                }
                GameObject modInst = Instantiate(modifierEntry, modifierContainer, false);
                ModifierEntryView entryView = modInst.GetComponent<ModifierEntryView>();
                entryView.Init(modifier);
            }

            // Effects are optional; a null list adds no rows.
            if (gear.effects != null) {
                foreach (string effect in gear.effects) {
                    GameObject modInst = Instantiate(modifierEntry, modifierContainer, false);
                    ModifierEntryView entryView = modInst.GetComponent<ModifierEntryView>();
                    entryView.Init(effect, gear);
                }
            }  
        }
    }
}
