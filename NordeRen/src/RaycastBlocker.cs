using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Limits UI raycasts on this object to the registered rectangles: Unity calls
/// IsRaycastLocationValid, which accepts a screen point only if it lies inside one of them. Enable
/// adds a target and Disable clears them all, and with no targets every point is rejected.
/// </summary>
public class RaycastBlocker : MonoBehaviour, ICanvasRaycastFilter
{
    public List<RectTransform> _targets = null;

    void Awake()
    {
        _targets = new List<RectTransform>();
    }

    public void Enable(RectTransform rectTransform)
    {
        enabled = true;
        _targets.Add(rectTransform);
    }

    public void Disable()
    {
        enabled = false;
        _targets.Clear();
    }

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        bool target = false;
        for (int i = 0; i < _targets.Count; i++)
        {
            target = RectTransformUtility.RectangleContainsScreenPoint(_targets[i], sp, eventCamera);
            if (target)
                return target;
        }
        return false;
    }
}
