// Stands in for the Xft weapon trail effect (XftWeapon): nothing is drawn, so it only turns on and off.
using UnityEngine;

namespace XftWeapon
{
    public class XWeaponTrail : MonoBehaviour
    {
        public void Activate() { }

        public void Deactivate() { }
    }
}
