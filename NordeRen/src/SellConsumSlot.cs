/*
 * Acts as a drop target for dragged consumables. A drop opens the sell panel for the id of the
 * icon being dragged and passes along the callback stored by Init.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace NordeRen
{
	public class SellConsumSlot : MonoBehaviour, IDropHandler
	{
		private UnityAction _sellCallback;


		public void Init(UnityAction sellCallback)
		{
			_sellCallback = sellCallback;
		}

		public void OnDrop(PointerEventData eventData)
		{
			DragIcon dragIcon = DragIcon.itemBeingDragged;

			VUI.Instance.ShowSellConsumablePanel(dragIcon.Id, _sellCallback);
		}
	}
}
