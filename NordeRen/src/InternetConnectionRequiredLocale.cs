/*
 * On Start, sets this object's Text to OfflineLocale entry 4.
 */
using UnityEngine;
using NordeRen;
using UnityEngine.UI;

public class InternetConnectionRequiredLocale : MonoBehaviour {

    void Start()
    {
        Text component = base.gameObject.GetComponent<Text>();
        component.text = OfflineLocale.GetText(4);
    }
}
