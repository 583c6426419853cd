using UnityEngine;
using UnityEngine.EventSystems;

namespace NordeRen
{
    /// <summary>
    /// Takes the drag events on its object, so a drag that starts on a button (such as
    /// OpenBrowserBtn) is not passed on to a scroll view behind it.
    /// </summary>
    public class DragBlocker : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public void OnBeginDrag(PointerEventData eventData)
        {
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
        }
    }
}
