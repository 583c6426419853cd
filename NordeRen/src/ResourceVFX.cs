/*
 * Plays the fly-to-menu effect for a gained resource. Init spawns icon copies at startPoint, and
 * InitInner picks the matching upper-menu icon (rating, gold, or gems for any other type) as the
 * target. StartMovingToTheTop tweens each copy. When the last copy arrives, OnTweenerComplete
 * fires the user's resource-change event, pulses the menu icon and destroys this effect.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace NordeRen
{
    public class ResourceVFX : MonoBehaviour
    {
        public GameObject singleResPrefab;

        public float fistduration = 2f;
        public float secondduration = 0.7f;
        public float randomDifference = 0.1f;


        private Image _upperMenuImage;

        public void Init(TypeDefs.Resources.Resource resource, Transform startPoint)
        {
            // Integer division clamped to 0..10, and the loop below runs that count plus one: a
            // count of 45 gives 4, so 5 icons; 250 gives 25, clamped to 10, so 11 icons; a count
            // under 10 still gives one icon.
            int resourceParts = Mathf.Clamp(resource.count / 10, 0, 10);
            transform.position = startPoint.position;
            for (int i = 0; i <= resourceParts; i++)
            {
                GameObject resVFX = Instantiate(singleResPrefab, transform, false);
                // Only the last icon is flagged, so the finish step runs once per effect.
                InitInner(resVFX, resource, startPoint, i == resourceParts);
            }

            AMonoSingleton<VSound>.Instance.PlayUISound(UISFXHelper.UISounds.RESS_ADDED);
        }

        public void InitInner(GameObject resVFX, TypeDefs.Resources.Resource resource, Transform startPoint, bool isLast)
        {
            resVFX.transform.position = startPoint.position;
            resVFX.GetComponent<Image>().sprite = AMonoSingleton<VAssets>.Instance.GetIconForResource(resource.type);

            if (resource.type == TypeDefs.Resources.ResType.RATING)
            {
                // _upperMenuImage is shared by all icons; every icon of one resource sets the same
                // target, which OnTweenerComplete later pulses.
                _upperMenuImage = AMonoSingleton<VUI>.Instance.GetUpperMenu().ratingIcon;
            }
            else if (resource.type == TypeDefs.Resources.ResType.GOLD)
            {
                _upperMenuImage = AMonoSingleton<VUI>.Instance.GetUpperMenu().goldIcon;
            }
            else
            {
                _upperMenuImage = AMonoSingleton<VUI>.Instance.GetUpperMenu().gemsIcon;
            }

            Vector3 dest = _upperMenuImage.transform.position;
            StartMovingToTheTop(resVFX.transform, dest, isLast);
        }

        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("ResourceVFX");
        }

        private void StartMovingToTheTop(Transform element, Vector3 destination, bool isLast)
        {
            var sequence = DOTween.Sequence();
            // The random offset is added to the field itself, so each icon's first-leg duration
            // shifts from the one before it instead of from 2.
            fistduration += Random.Range(-randomDifference, randomDifference);
            // First leg: scatter 150 units to either side and 50 to 200 units down in local space;
            // second leg: move to the menu icon in world space while shrinking to 0.7.
            sequence.Append(
                element.transform.DOLocalMove(new Vector3(element.transform.localPosition.x + Random.Range(-150f, 150f),
                    element.transform.localPosition.y + Random.Range(-200f, -50f), element.transform.localPosition.z),
                    fistduration));
            sequence.Append(element.transform.DOMove(destination, secondduration));
            sequence.Join(element.transform.DOScale(.7f, secondduration));

            sequence.OnComplete(() =>
            {
                element.gameObject.SetActive(false);
                if (isLast)
                {
                    OnTweenerComplete();
                }
            });
        }

        private void OnTweenerComplete()
        {
            AMonoSingleton<NordeRen>.Instance.User.InvokeResourceChangeEvent();
            var sequence = DOTween.Sequence();
            sequence.Append(_upperMenuImage.transform.DOScale(new Vector3(1.2f, 1.2f, 1f), .6f));
            sequence.Append(_upperMenuImage.transform.DOScale(new Vector3(1f, 1f, 1f), .3f));

            // Destroying the effect only after the pulse keeps _upperMenuImage's tween owner alive
            // until the pulse finishes.
            sequence.OnComplete(() => { Destroy(gameObject); });
        }
    }
}
