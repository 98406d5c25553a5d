// Stand-in for Unity's Transform (plain stand-in: no engine, nothing is drawn).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get => m_localPosition;
            set => m_localPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_localRotation;
            set => m_localRotation = value.normalized;
        }

        public Vector3 localScale
        {
            get => m_localScale;
            set => m_localScale = value;
        }

        public Vector3 position
        {
            get => m_parent != null ? m_parent.TransformPoint(m_localPosition) : m_localPosition;
            set => m_localPosition = m_parent != null ? m_parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => m_parent != null ? m_parent.rotation * m_localRotation : m_localRotation;
            set => m_localRotation = (m_parent != null ? Quaternion.Inverse(m_parent.rotation) * value : value).normalized;
        }

        /// <summary>The scale in the world, ignoring any skew a rotated parent would give.</summary>
        public Vector3 lossyScale => m_parent != null ? Vector3.Scale(m_parent.lossyScale, m_localScale) : m_localScale;

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 right => rotation * Vector3.right;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent != null ? m_parent.localToWorldMatrix * local : local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public Transform parent => m_parent;

        internal Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent != null) t = t.m_parent;
                return t;
            }
        }

        public int childCount => m_children.Count;

        public Transform GetChild(int index) => m_children[index];

        internal bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_parent)
                if (t == parent) return true;
            return false;
        }

        /// <summary>A direct child by name, or a path of names ("a/b/c").</summary>
        public Transform Find(string n)
        {
            Transform at = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform child in at.m_children)
                    if (child.name == part) { next = child; break; }
                if (next == null) return null;
                at = next;
            }
            return at;
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_parent) return;
            if (parent != null && parent.IsChildOf(this)) return;
            GameObject go = m_gameObject;
            bool was = go.IsLive;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            parent?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                // Unity works out the new local scale from the full world matrix, so under a
                // rotated, unevenly scaled parent its result can differ from this per-axis
                // division. Here a zero axis of the parent's scale keeps that world value as the
                // local one.
                Vector3 above = parent != null ? parent.lossyScale : Vector3.one;
                m_localScale = new Vector3(Divide(worldScale.x, above.x), Divide(worldScale.y, above.y), Divide(worldScale.z, above.z));
            }
            bool now = go.IsLive;
            if (!was && now) Scene.Wake(go);
            else if (was && !now) Scene.Sleep(go);
        }

        /// <summary>Re-parents keeping the local values, with no calls (Instantiate wakes the copy after).</summary>
        internal void SetParentQuietly(Transform parent)
        {
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            parent?.m_children.Add(this);
        }

        private static float Divide(float a, float b) => b == 0f ? a : a / b;

        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
    }
}
