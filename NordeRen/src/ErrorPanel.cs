/*
 * Error popup view: Init puts the message in its label, GetTopHeaderGo makes a new, unparented
 * header copy on every call, and GetPrefab loads the panel from the general UI assets.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class ErrorPanel : MonoBehaviour
    {
        public Transform topHeaderPrefab;
        public Text textLabel;
        
        public void Init(string text)
        {
            textLabel.text = text;
        }

        public Transform GetTopHeaderGo()
        {
            return Instantiate(topHeaderPrefab);
        }

        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetGeneralUIPrefab("ErrorPanel");
        }
    }
}
