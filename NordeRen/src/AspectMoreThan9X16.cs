/*
 * Keeps this object active only on screens narrower than 9:16 (camera aspect below 0.55).
 */
using UnityEngine;

namespace NordeRen
{
    public class AspectMoreThan9X16 : MonoBehaviour {

        // Use this for initialization
        void Start () {
            this.gameObject.SetActive(Camera.main.aspect < 0.55f);
        }

    }
}
