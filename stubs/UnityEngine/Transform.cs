// Stand-in for UnityEngine's Transform and RectTransform: hierarchy, sibling order, positions, rects (Unity does not run here).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentInternal;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;

        public Transform parent { get => parentInternal; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentInternal != null) t = t.parentInternal; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentInternal) if (t == p) return true; return false; }
        public Transform Find(string n)
        {
            var parts = n.Split('/');
            var t = this;
            foreach (var p in parts)
            {
                Transform f = null;
                foreach (var c in t.children) if (c.go.m_name == p) { f = c; break; }
                if (f == null) return null;
                t = f;
            }
            return t;
        }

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

        public int GetSiblingIndex() => parentInternal != null ? parentInternal.children.IndexOf(this) : 0;
        public void SetSiblingIndex(int index)
        {
            if (parentInternal == null) return;
            var l = parentInternal.children; l.Remove(this);
            l.Insert(Mathf.Clamp(index, 0, l.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }

        internal virtual Vector3 GetLocalPosition() => lp;
        internal virtual void SetLocalPosition(Vector3 v) => lp = v;
        public Vector3 localPosition { get => GetLocalPosition(); set => SetLocalPosition(value); }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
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
        public Vector3 lossyScale => parentInternal == null ? ls : Vector3.Scale(parentInternal.lossyScale, ls);
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void Translate(Vector3 t) => position += rotation * t;
        public void Translate(Vector3 t, Space relativeTo) => position += relativeTo == Space.Self ? rotation * t : t;
        public void Rotate(Vector3 euler) => lr = lr * Quaternion.Euler(euler);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 euler, Space relativeTo) { if (relativeTo == Space.Self) Rotate(euler); else rotation = Quaternion.Euler(euler) * rotation; }
        public void Rotate(Vector3 axis, float angle) => lr = lr * Quaternion.AngleAxis(angle, axis);
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
        public void LookAt(Transform target) => LookAt(target.position);

        internal virtual void CopyTo(Transform t) { t.lp = lp; t.lr = lr; t.ls = ls; }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }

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

        // The point of the parent's rect the anchors (weighted by the pivot) refer to, in the parent's local space.
        Vector2 AnchorReference()
        {
            if (!(parentInternal is RectTransform p)) return Vector2.zero;
            var pr = p.rect;
            var a = new Vector2(Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
            return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
        }
        internal override Vector3 GetLocalPosition() { var a = AnchorReference() + anchoredPosition; return new Vector3(a.x, a.y, lp.z); }
        internal override void SetLocalPosition(Vector3 v) { anchoredPosition = new Vector2(v.x, v.y) - AnchorReference(); lp.z = v.z; }

        public Vector3 anchoredPosition3D { get => new Vector3(anchoredPosition.x, anchoredPosition.y, lp.z); set { anchoredPosition = value; lp.z = value.z; } }
        public Vector2 Size()
        {
            var ps = parentInternal is RectTransform p ? p.Size() : Vector2.zero;
            return new Vector2(ps.x * (anchorMax.x - anchorMin.x), ps.y * (anchorMax.y - anchorMin.y)) + sizeDelta;
        }
        public Rect rect { get { var s = Size(); return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y); } }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var ps = parentInternal is RectTransform p ? p.Size() : Vector2.zero;
            int i = (int)axis;
            var sd = sizeDelta;
            sd[i] = size - ps[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = sd;
        }
        public void GetWorldCorners(Vector3[] fourCorners)
        {
            GetLocalCorners(fourCorners);
            for (int i = 0; i < 4; i++) fourCorners[i] = TransformPoint(fourCorners[i]);
        }
        public void GetLocalCorners(Vector3[] fourCorners)
        {
            var r = rect;
            fourCorners[0] = new Vector3(r.xMin, r.yMin); fourCorners[1] = new Vector3(r.xMin, r.yMax);
            fourCorners[2] = new Vector3(r.xMax, r.yMax); fourCorners[3] = new Vector3(r.xMax, r.yMin);
        }
    }
}
