// Plain stand-in for the Unity engine: Transform and RectTransform (hierarchy, positions from parents' positions and scales; rotation ignored).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Parent, children and local values. World position = parent position + parent lossyScale * localPosition.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localEulerAngles { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// There is no setter here. In Unity, assigning parent acts like SetParent with
        /// worldPositionStays true.
        /// </summary>
        public Transform parent
        {
            get { return parentTransform; }
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (ReferenceEquals(p, parentTransform)) return;
            GameObject go = gameObject;
            bool was = go.activeInHierarchy;
            bool will = go.activeSelf && (ReferenceEquals(p, null) || p.gameObject.activeInHierarchy);
            Vector3 pos = position, scale = lossyScale, euler = eulerAngles;
            if (was && !will && go.isLive) Engine.Deactivate(go);
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                localScale = ReferenceEquals(p, null) ? scale : Divide(scale, p.lossyScale);
                eulerAngles = euler;
            }
            if (!was && will && go.isLive) Engine.Activate(go);
        }

        public Vector3 position
        {
            get
            {
                Transform p = parentTransform;
                // The parent's rotation plays no part here. In Unity, a rotated parent also turns
                // the child's offset.
                return ReferenceEquals(p, null) ? localPosition : p.position + Vector3.Scale(p.lossyScale, localPosition);
            }
            set
            {
                Transform p = parentTransform;
                localPosition = ReferenceEquals(p, null) ? value : Divide(value - p.position, p.lossyScale);
            }
        }

        public Vector3 lossyScale
        {
            get { return ReferenceEquals(parentTransform, null) ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        /// <summary>World angles: the sum of the local angles up the chain.</summary>
        public Vector3 eulerAngles
        {
            // Adding angles per axis matches Unity only for rotations about one shared axis; Unity
            // composes rotations instead.
            get { return ReferenceEquals(parentTransform, null) ? localEulerAngles : parentTransform.eulerAngles + localEulerAngles; }
            set { localEulerAngles = ReferenceEquals(parentTransform, null) ? value : value - parentTransform.eulerAngles; }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        /// <summary>A direct child by name (inactive ones too); "a/b" walks down.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children) if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string path) { return Find(path); }

        public void SetAsLastSibling()
        {
            if (ReferenceEquals(parentTransform, null)) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Add(this);
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; !ReferenceEquals(t, null); t = t.parentTransform)
                if (ReferenceEquals(t, p)) return true;
            return false;
        }

        public Vector3 TransformPoint(Vector3 point) { return position + Vector3.Scale(lossyScale, point); }

        public Vector3 InverseTransformPoint(Vector3 point) { return Divide(point - position, lossyScale); }

        /// <summary>Turns eulerAngles toward the point (pitch about x, yaw about y, in 0..360).</summary>
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.x == 0 && d.y == 0 && d.z == 0) return;
            float yaw = (float)(Math.Atan2(d.x, d.z) * 180 / Math.PI);
            float pitch = (float)(-Math.Atan2(d.y, Math.Sqrt(d.x * d.x + d.z * d.z)) * 180 / Math.PI);
            eulerAngles = new Vector3(Wrap(pitch), Wrap(yaw), 0);
        }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        static float Wrap(float a) { return ((a % 360) + 360) % 360; }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        }

        internal void CopyValuesFrom(Transform src)
        {
            localPosition = src.localPosition;
            localEulerAngles = src.localEulerAngles;
            localScale = src.localScale;
            if (this is RectTransform r && src is RectTransform s) r.sizeDelta = s.sizeDelta;
        }

        /// <summary>Puts a RectTransform in this Transform's place (same parent, children and local values).</summary>
        internal RectTransform ReplaceWithRect()
        {
            var rt = new RectTransform { gameObject = gameObject, parentTransform = parentTransform };
            rt.CopyValuesFrom(this);
            rt.children.AddRange(children);
            foreach (Transform c in children) c.parentTransform = rt;
            if (!ReferenceEquals(parentTransform, null))
                parentTransform.children[parentTransform.children.IndexOf(this)] = rt;
            gameObject.components[gameObject.components.IndexOf(this)] = rt;
            gameObject.transform = rt;
            destroyed = true;
            return rt;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
    }
}
