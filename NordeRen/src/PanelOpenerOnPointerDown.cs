/*
 * Opens an info panel when the pointer is pressed on this object: a consumable panel when a uid
 * was given, otherwise a gear panel.
 */
using TypeDefs.Craft;
using UnityEngine;
using UnityEngine.EventSystems;

namespace NordeRen
{
    public class PanelOpenerOnPointerDown : MonoBehaviour, IPointerDownHandler
    {
        private string _uid;
        private Gear _gear;

        public void Init(string uid)
        {
            _uid = uid;
        }

        public void Init(Gear gear)
        {
            _gear = gear;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // If both Init overloads were called, the uid wins; with neither, a press does
            // nothing.
            if(!string.IsNullOrEmpty(_uid)) {
                VUI.Instance.ShowConsumableInfoPanel(VConfigs.Instance.GetConsumableByID(_uid), true, false);
            } else if(_gear != null) {
                VUI.Instance.ShowGearInfoPanel(_gear, true);
            }
        }
    }
}
