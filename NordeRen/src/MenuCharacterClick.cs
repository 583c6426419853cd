/*
 * Opens the character panel when a click lands on a character (hit parent tagged "CharPos") and
 * the pointer moved no more than about 10 units since it was pressed, so drags used for rotating
 * do not count. Showing the panel disables this component, and MenuUI turns it back on when it is
 * enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;


namespace NordeRen
{
	public class MenuCharacterClick : MonoBehaviour, IPointerClickHandler
	{
		Vector2 _downMousePosition;

		void Update()
		{
			if (Input.GetMouseButtonDown(0))
			{
				_downMousePosition = Input.mousePosition;
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			RaycastHit hit;

			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
			{
				if (hit.transform.parent.CompareTag("CharPos"))
				{
					if ((_downMousePosition - eventData.position).magnitude.AlmostEquals(0f, 10f))
					{
						ShowCharacterPanel();
					}
				}
			}
		}

		void ShowCharacterPanel()
		{
			// Once disabled, the component stops handling clicks and recording presses until it is
			// re-enabled.
			enabled = false;

			var collectionPanel = GetComponent<CollectionPanel>();
			if(collectionPanel != null)
			{
				collectionPanel.ShowCharacterPanel();
			}
			else
			{
				if(NordeRen.Instance.User.ActiveCharacter != null)
				{
					var characterUID = NordeRen.Instance.User.ActiveCharacter.UID;
					VUI.Instance.ShowCharacterProfilePanel(characterUID, VAssets.Instance.GetAvatarForCharacter(characterUID));
				}
				else
				{
					GameLogger.Log("You don't have an active character!", GameLogger.LogLevel.ERROR);
				}
			}
		}
	}
}
