/*
 * Adds a press-and-hold info popup to a drag icon. A press on an icon whose Id is set starts a
 * timer; after a 0.3 s pause a slider fills over 0.2 s, and the show callback then receives the
 * icon's Id. Releasing the pointer or starting a drag hides the popup and stops the timer
 * coroutine. Init must supply the show and hide callbacks; without a show callback the popup never
 * opens.
 */
namespace NordeRen
{
  using System.Collections;
  using UnityEngine;
  using UnityEngine.Events;
  using UnityEngine.EventSystems;
  using UnityEngine.UI;

  public class DragIconInfoPopup : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler
  {
    private const float TIME_BEFORE_INFO = 0.2f;
    private const float TIME_BEFORE_SLIDER = 0.3f;

    private Slider _timerSlider;
    private DragIcon _dragIcon;
    private bool _isDragging;
    private UnityAction<string> _showCallback;
    private UnityAction _hideCallback;

    public void Init(UnityAction<string> showCallback, UnityAction hideCallback)
    {
      _showCallback = showCallback;
      _hideCallback = hideCallback;
    }

    private void Awake()
    {
      // Needs a child named "Slider" with a Slider component; the timer reads it on every press.
      _timerSlider = transform.Find("Slider").GetComponent<Slider>();
      _dragIcon = GetComponent<DragIcon>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
      // Presses during a drag, or on an icon with no DragIcon or an empty Id, hide the popup
      // instead of starting the timer.
      if (_isDragging || _dragIcon == null || string.IsNullOrEmpty(_dragIcon.Id))
      {
        HidePanel();

        return;
      }

      GetTimerCanvasGroup().alpha = 0f;
      StartCoroutine(TimerCoroutine(TIME_BEFORE_SLIDER, TIME_BEFORE_INFO, ReadyShowPanel));
    }

    public void OnPointerUp(PointerEventData eventData)
    {
      _isDragging = false;
      HidePanel();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
      _isDragging = true;
      HidePanel();
    }

    /// <summary>
    /// Adds a CanvasGroup to the slider the first time one is needed, so its alpha can hide the
    /// slider without deactivating it.
    /// </summary>
    private CanvasGroup GetTimerCanvasGroup()
    {
      var canvasGroup = _timerSlider.GetComponent<CanvasGroup>();
      if (canvasGroup == null)
      {
        canvasGroup = _timerSlider.gameObject.AddComponent<CanvasGroup>();
      }

      return canvasGroup;
    }

    private IEnumerator TimerCoroutine(float timeBeforeSlider, float timeBeforeInfo, UnityAction callback)
    {
      if (callback == null)
      {
        yield break;
      }

      yield return new WaitForSeconds(timeBeforeSlider);

      if (_isDragging)
      {
        HidePanel();
        yield break;
      }

      _timerSlider.gameObject.SetActive(true);
      GetTimerCanvasGroup().alpha = 1f;

      float currentTime = 0f;
      // The slider shows the fraction of the hold time that has passed. For example, after 0.1 s
      // of 0.2 s it shows 0.5.
      while (currentTime < timeBeforeInfo)
      {
        _timerSlider.value = currentTime / timeBeforeInfo;
        yield return null;

        currentTime += Time.deltaTime;
      }

      // Checked again because a drag may have started while the slider was filling.
      if (_isDragging)
      {
        HidePanel();

        yield break;
      }
      callback();
    }

    private void ReadyShowPanel()
    {
      GetTimerCanvasGroup().alpha = 0f;

      if (_dragIcon != null && _showCallback != null)
      {
        _showCallback(_dragIcon.Id);
      }
    }

    private void HidePanel()
    {
      GetTimerCanvasGroup().alpha = 0f;
      // Also stops the timer coroutine when HidePanel is called from inside it, so the show
      // callback cannot fire afterwards.
      StopAllCoroutines();
      if (_hideCallback != null)
      {
        _hideCallback();
      }
    }
  }
}
