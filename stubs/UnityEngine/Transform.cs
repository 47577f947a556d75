// Stand-in for UnityEngine's Transform and RectTransform: hierarchy, sibling order, positions, rects (Unity does not run here).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Transform keeps a local position, rotation and scale with a parent and an ordered child
    /// list, and works out world values by walking up the parents; RectTransform replaces the local
    /// position with one made from anchors and anchoredPosition, and sizes its rect from its
    /// parents' sizes.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentInternal;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;

        public Transform parent { get => parentInternal; set => SetParent(value, true); }
        /// <summary>
        /// root, lossyScale, TransformPoint and InverseTransformPoint are internal in this stub,
        /// while Unity makes them public.
        /// </summary>
        internal Transform root { get { var t = this; while (t.parentInternal != null) t = t.parentInternal; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays) => SetParent(p, worldPositionStays, true);
        internal void SetParent(Transform p, bool worldPositionStays, bool refresh)
        {
            if (p == parentInternal) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            parentInternal?.children.Remove(this);
            parentInternal = p;
            if (p != null) { p.children.Add(this); go.SetSceneTree(p.go.scene_); }
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p != null ? p.lossyScale : Vector3.one;
                ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (refresh) GameObject.RefreshTree(go);
        }
        static float Div(float a, float b) => b == 0f ? a : a / b;

        public void SetSiblingIndex(int index)
        {
            // A transform with no parent keeps its place in this stub, whereas Unity reorders it
            // among its scene's root objects.
            if (parentInternal == null) return;
            var l = parentInternal.children; l.Remove(this);
            l.Insert(Mathf.Clamp(index, 0, l.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        internal virtual Vector3 GetLocalPosition() => lp;
        internal virtual void SetLocalPosition(Vector3 v) => lp = v;
        public Vector3 localPosition { get => GetLocalPosition(); set => SetLocalPosition(value); }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => parentInternal == null ? localPosition : parentInternal.TransformPoint(localPosition);
            set => localPosition = parentInternal == null ? value : parentInternal.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentInternal == null ? lr : parentInternal.rotation * lr;
            set => lr = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value;
        }
        internal Vector3 lossyScale => parentInternal == null ? ls : Vector3.Scale(parentInternal.lossyScale, ls);
        internal Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }
        public void Rotate(Vector3 eulers) => lr = lr * Quaternion.Euler(eulers);

        internal virtual void CopyTo(Transform t) { t.lp = lp; t.lr = lr; t.ls = ls; }
    }

    // The rect comes from the size (plus the parent's size between stretched anchors); its position from the anchors and anchoredPosition.
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition, sizeDelta = new Vector2(100f, 100f);

        internal void TakeOver(Transform old)
        {
            old.CopyTo(this);
            parentInternal = old.parentInternal;
            if (parentInternal != null) parentInternal.children[parentInternal.children.IndexOf(old)] = this;
            foreach (var c in old.children) { c.parentInternal = this; children.Add(c); }
            anchoredPosition = new Vector2(old.lp.x, old.lp.y);
        }
        internal override void CopyTo(Transform t)
        {
            base.CopyTo(t);
            if (t is RectTransform r) { r.anchorMin = anchorMin; r.anchorMax = anchorMax; r.pivot = pivot; r.anchoredPosition = anchoredPosition; r.sizeDelta = sizeDelta; }
        }

        // The point of the parent's rect that the anchors (weighted by the pivot) refer to, in the parent's local space.
        Vector2 AnchorReference()
        {
            if (!(parentInternal is RectTransform p)) return Vector2.zero;
            var pr = p.rect;
            return new Vector2(pr.x + pr.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), pr.y + pr.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
        }
        internal override Vector3 GetLocalPosition() { var a = AnchorReference() + anchoredPosition; return new Vector3(a.x, a.y, lp.z); }
        internal override void SetLocalPosition(Vector3 v) { anchoredPosition = new Vector2(v.x, v.y) - AnchorReference(); lp.z = v.z; }

        Vector2 Size()
        {
            var ps = parentInternal is RectTransform p ? p.Size() : Vector2.zero;
            return new Vector2(ps.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, ps.y * (anchorMax.y - anchorMin.y) + sizeDelta.y);
        }
        public Rect rect { get { var s = Size(); return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y); } }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var ps = parentInternal is RectTransform p ? p.Size() : Vector2.zero;
            if (axis == Axis.Horizontal) sizeDelta.x = size - ps.x * (anchorMax.x - anchorMin.x);
            else sizeDelta.y = size - ps.y * (anchorMax.y - anchorMin.y);
        }
        public void GetWorldCorners(Vector3[] fourCorners)
        {
            var r = rect;
            fourCorners[0] = TransformPoint(new Vector3(r.xMin, r.yMin)); fourCorners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            fourCorners[2] = TransformPoint(new Vector3(r.xMax, r.yMax)); fourCorners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }
}
