using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace NordeRen
{
    /// <summary>
    /// Press feedback for a button: it shrinks while pressed and comes back on release, with a
    /// short overshoot when isScaleUp is set. Disabling the component stops the feedback.
    /// </summary>
    public class ButtonAnimation : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private const float ANIMATION_TIME = 0.1f;

        public float downScale = 0.9f;
        public float upScale = 1.1f;
        public bool isScaleUp = true;

        private Vector3 _startScale;

        private void Awake()
        {
            _startScale = transform.localScale;
        }

        /// <summary>
        /// The scale the button returns to on release, for example a mirrored (-1, 1, 1).
        /// </summary>
        public void SetStartScale(Vector3 startScale)
        {
            _startScale = startScale;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            RunDownAnimation(_startScale * downScale);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            RunUpAnimation(isScaleUp, _startScale);
        }

        public void RunDownAnimation(Vector3 endScale)
        {
            transform.DOKill(false);
            transform.DOScale(endScale, ANIMATION_TIME);
        }

        /// <summary>
        /// With overshoot the scale passes upScale times endScale before settling on endScale.
        /// </summary>
        public void RunUpAnimation(bool isOvershoot, Vector3 endScale)
        {
            transform.DOKill(false);
            if (isOvershoot)
            {
                Sequence sequence = DOTween.Sequence();
                sequence.Append(transform.DOScale(endScale * upScale, ANIMATION_TIME));
                sequence.Append(transform.DOScale(endScale, ANIMATION_TIME));
            }
            else
            {
                transform.DOScale(endScale, ANIMATION_TIME);
            }
        }
    }
}
