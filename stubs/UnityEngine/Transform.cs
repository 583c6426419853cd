// Stands in for the Unity engine: Transform, RectTransform, RectTransformUtility, Space
// (a plain stand-in that lets the scripts run off the engine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
        public Vector3 localEulerAngles { get { return _localRotation.eulerAngles; } set { _localRotation = Quaternion.Euler(value); } }

        private Vector3 lossyScale { get { return parentT == null ? _localScale : Vector3.Scale(parentT.lossyScale, _localScale); } }

        public Vector3 position
        {
            get { return parentT == null ? _localPosition : parentT.position + parentT.rotation * Vector3.Scale(parentT.lossyScale, _localPosition); }
            set
            {
                if (parentT == null) { _localPosition = value; return; }
                Vector3 p = Quaternion.Inverse(parentT.rotation) * (value - parentT.position);
                Vector3 s = parentT.lossyScale;
                _localPosition = new Vector3(s.x == 0 ? 0 : p.x / s.x, s.y == 0 ? 0 : p.y / s.y, s.z == 0 ? 0 : p.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get { return parentT == null ? _localRotation : parentT.rotation * _localRotation; }
            set { _localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.children.Find(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            SetParentInternal(p, worldPositionStays);
            bool now = gameObject.activeInHierarchy;
            if (was && !now) EngineLoop.Deactivate(gameObject);
            else if (!was && now) EngineLoop.Activate(gameObject);
        }

        internal void SetParentInternal(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        public int GetSiblingIndex() { return parentT == null ? 0 : parentT.children.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            if (parentT == null) return;
            parentT.children.Remove(this);
            parentT.children.Insert(Math.Max(0, Math.Min(index, parentT.children.Count)), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public void LookAt(Transform target) { rotation = Quaternion.LookRotation(target.position - position); }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            if (relativeTo == Space.Self) _localRotation = _localRotation * Quaternion.Euler(eulers);
            else rotation = Quaternion.Euler(eulers) * rotation;
        }

        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.Self ? rotation * translation : translation;
        }

        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }

        public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }

        internal virtual void CopyLocal(Transform src)
        {
            _localPosition = src._localPosition;
            _localRotation = src._localRotation;
            _localScale = src._localScale;
        }

        // Used when a RectTransform replaces the plain Transform of an object.
        internal void TakeOver(Transform old)
        {
            CopyLocal(old);
            parentT = old.parentT;
            if (parentT != null) parentT.children[parentT.children.IndexOf(old)] = this;
            foreach (Transform c in old.children) { c.parentT = this; children.Add(c); }
            old.children.Clear();
            old.destroyed = true;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        /// <summary>
        /// Here anchoredPosition is simply localPosition's x and y, unlike Unity, where it is
        /// measured from the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
        /// <summary>
        /// Built from sizeDelta alone, as if the pivot sat in the middle, unlike Unity, whose rect
        /// follows the pivot and, with stretched anchors, the parent's size.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y); } }

        internal override void CopyLocal(Transform src)
        {
            base.CopyLocal(src);
            if (src is RectTransform r) sizeDelta = r.sizeDelta;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera is ignored and the world position is read as a screen position, with no
        /// rotation or scale, unlike Unity, which maps the screen point through the camera onto the
        /// rect.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Rect r = rect.rect;
            Vector3 p = rect.position;
            return screenPoint.x >= p.x + r.x && screenPoint.x <= p.x + r.xMax && screenPoint.y >= p.y + r.y && screenPoint.y <= p.y + r.y + r.height;
        }
    }
}
