using UnityEngine;

namespace NordeRen
{
    /// <summary>
    /// Page base class that calls Init only on the first Open, or on the first Open after a
    /// complete close.
    /// </summary>
    public class BasePage : MonoBehaviour {
        protected bool _isInit;
        protected bool _isOpen;

        public virtual void Open() {
            _isOpen = true;
            gameObject.SetActive(true);
            if (!_isInit) {
                Init();
            }
        }

        ///<summary>When implementing close, make sure base.Close(isCompletely) is called 
        ///as it correctly sets open/init state flags.</summary>
        public virtual void Close(bool isCompletely) {
            // A complete close keeps the object active but clears _isInit so the next Open calls
            // Init again.
            _isOpen = false;
            if (!isCompletely) {
                gameObject.SetActive(false);
            } else {
                _isInit = false;
            }
        }

        public virtual void Init() {
            // keep _isOpen = false; until Open() is called.
        }
    }
}
