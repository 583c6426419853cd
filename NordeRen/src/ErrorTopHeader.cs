/*
 * Animates three named glow children of the error header without end. Start runs one shake
 * coroutine each for Glow1 and Glow3 and sets Glow2 to fade in and out. Each coroutine cycle
 * builds a one-shot position and rotation shake, then waits for the shake plus a pause before
 * building the next.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class ErrorTopHeader : MonoBehaviour
    {
        private void Start()
        {
            StartCoroutine(ShakeCoroutine(transform.Find("Glow1"), 1.5f, 2f));
            StartCoroutine(ShakeCoroutine(transform.Find("Glow3"), 1.5f, 2f));

            // Fades Glow2 to zero alpha over one second and back, repeating indefinitely because
            // of the -1 loop count with Yoyo.
            transform.Find("Glow2").GetComponent<Image>().DOFade(0f, 1f).SetLoops(-1, LoopType.Yoyo);
        }

        /// <summary>
        /// The wait covers the shake and the pause: with 1.5 and 2 seconds, a new burst starts
        /// every 3.5 seconds and leaves 2 seconds still between bursts.
        /// </summary>
        private IEnumerator ShakeCoroutine(Transform go, float durationSec, float intervalSec)
        {
            while (true)
            {
                CreateTweensSequence(go, durationSec, intervalSec, false);
                yield return new WaitForSeconds(durationSec + intervalSec);
            }
        }

        /// <summary>
        /// Builds two independent sequences that play at the same time, a position shake and a
        /// rotation shake around the z axis only of up to 10 degrees; with isLoop false no interval
        /// or loop is added, so each plays once.
        /// </summary>
        private void CreateTweensSequence(Transform go, float durationSec, float intervalSec, bool isLoop)
        {
            var positionSequance = DOTween.Sequence();
            positionSequance.Append(go.DOShakePosition(durationSec, 10f, 10, 90f, false, false));
            if (isLoop)
            {
                positionSequance.AppendInterval(intervalSec);
                positionSequance.SetLoops(-1, LoopType.Incremental);
            }

            var rotationSequance = DOTween.Sequence();
            rotationSequance.Append(go.DOShakeRotation(durationSec, new Vector3(0f, 0f, 10f), 10, 90f, false));
            if (isLoop)
            {
                rotationSequance.AppendInterval(intervalSec);
                rotationSequance.SetLoops(-1, LoopType.Incremental);
            }
        }
    }
}
