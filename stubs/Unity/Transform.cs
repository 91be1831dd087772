// Stand-in for Unity's engine (UnityEngine): the transform hierarchy.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root => m_parent == null ? this : m_parent.root;
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 position = this.position, scale = lossyScale;
            Quaternion rotation = this.rotation;
            m_parent?.m_children.Remove(this);
            m_parent = newParent;
            newParent?.m_children.Add(this);
            if (!worldPositionStays) return;
            this.position = position;
            this.rotation = rotation;
            localScale = newParent == null ? scale : Vector3.Scale(scale, Inverse(newParent.lossyScale));
        }

        public void SetAsLastSibling()
        {
            if (m_parent == null) return;
            m_parent.m_children.Remove(this);
            m_parent.m_children.Add(this);
        }

        /// <summary>A descendant by a path of child names such as "a/b".</summary>
        public Transform Find(string path)
        {
            var at = this;
            foreach (var part in path.Split('/'))
            {
                at = at.m_children.Find(c => c.name == part);
                if (at == null) return null;
            }
            return at;
        }

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 lossyScale => m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);
        public Vector3 InverseTransformPoint(Vector3 point) => Vector3.Scale(Inverse(lossyScale), Quaternion.Inverse(rotation) * (point - position));

        private static Vector3 Inverse(Vector3 s) => new(1f / s.x, 1f / s.y, 1f / s.z);

        internal virtual void CopyLocal(Transform to)
        {
            to.localPosition = localPosition;
            to.localRotation = localRotation;
            to.localScale = localScale;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new(100f, 100f);
        public Vector2 pivot = new(0.5f, 0.5f);

        /// <summary>Bottom-left, top-left, top-right and bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            // Rotation is left out and sizeDelta is taken as the whole rect in this stub, unlike
            // Unity, which rotates the corners and sizes the rect from its anchors as well as
            // sizeDelta.
            Vector3 scale = lossyScale;
            var size = new Vector3(sizeDelta.x * scale.x, sizeDelta.y * scale.y, 0f);
            Vector3 bottomLeft = position - new Vector3(pivot.x * size.x, pivot.y * size.y, 0f);
            corners[0] = bottomLeft;
            corners[1] = bottomLeft + new Vector3(0f, size.y, 0f);
            corners[2] = bottomLeft + size;
            corners[3] = bottomLeft + new Vector3(size.x, 0f, 0f);
        }

        internal override void CopyLocal(Transform to)
        {
            base.CopyLocal(to);
            var rect = (RectTransform)to;
            rect.sizeDelta = sizeDelta;
            rect.pivot = pivot;
        }
    }
}
