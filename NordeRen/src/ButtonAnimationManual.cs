using DG.Tweening;
using UnityEngine;

namespace NordeRen
{
    /// <summary>
    /// Press and select scaling driven by its owner (DragIcon) instead of pointer events. Scales
    /// are uniform in x and y: 1 is normal, selectScale selected, downScale pressed.
    /// </summary>
    public class ButtonAnimationManual : MonoBehaviour
    {
        private const float ANIMATION_TIME = 0.1f;

        public float downScale = 0.9f;
        public float selectScale = 1.1f;

        /// <summary>
        /// Only marks the selection; the scale follows on the next release or ForceScale.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Starts unselected at normal scale.
        /// </summary>
        public void Init()
        {
            IsSelected = false;
            ForceScale(1f, false);
        }

        public void ForceScale(bool isSelected, bool isUseTween)
        {
            IsSelected = isSelected;
            ForceScale(isSelected ? selectScale : 1f, isUseTween);
        }

        /// <summary>
        /// Sets the scale without changing the selection.
        /// </summary>
        public void ForceScale(float scale, bool isUseTween)
        {
            transform.DOKill(false);
            Vector3 endScale = new Vector3(scale, scale, 1f);
            if (isUseTween)
                transform.DOScale(endScale, ANIMATION_TIME);
            else
                transform.localScale = endScale;
        }

        public void ManualPointerDown()
        {
            ForceScale(downScale, true);
        }

        public void ManualPointerUp()
        {
            ForceScale(IsSelected ? selectScale : 1f, true);
        }
    }
}
