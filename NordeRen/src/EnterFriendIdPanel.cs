/*
 * A panel with a text field and a search button. Init stores a callback, and each click passes the
 * field's current text to it unchanged, including an empty string. The prefab is looked up by
 * name.
 */
namespace NordeRen
{
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Events;

	public class EnterFriendIdPanel : MonoBehaviour
	{
		public InputField friendNameInputField;
		public Button searchButton;

		private UnityAction<string> _buttonCallback;

		public void Init (UnityAction<string> buttonCallback)
		{
			_buttonCallback = buttonCallback;

			searchButton.onClick.AddListener(OnButtonClick);
		}

		private void OnButtonClick ()
		{
			// Without a callback, clicks do nothing.
			if (_buttonCallback != null)
				_buttonCallback(friendNameInputField.text);
		}
			
		public static GameObject GetPrefab ()
		{
			return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("EnterFriendIdPanel");
		}
	}
	
}
