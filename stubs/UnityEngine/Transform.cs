/*
 * Stand-in for Unity's Transform: a parent and children, with local position, rotation and scale
 * in the parent's rotated and scaled space. Setting parent keeps the world position, rotation and
 * scale. Euler angles are read back within 0..360.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space
    {
        World,
        Self
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                Vector3 worldScale = lossyScale;
                SetParentLocal(value);
                position = worldPosition;
                rotation = worldRotation;
                localScale = value == null ? worldScale : Divide(worldScale, value.lossyScale);
            }
        }

        // Changes the parent and keeps the local values.
        internal void SetParentLocal(Transform newParent)
        {
            if (parentTransform != null)
                parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null)
                newParent.children.Add(this);
        }

        public Vector3 lossyScale
        {
            get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 right { get { return rotation * Vector3.right; } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// Looks only at direct children, by exact name. Unity's FindChild, like Transform.Find,
        /// also follows a "Child/Grandchild" path.
        /// </summary>
        public Transform FindChild(string name)
        {
            return children.FirstOrDefault(child => child.name == name);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : rotation * translation;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            return position + rotation * Vector3.Scale(lossyScale, point);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return Divide(Quaternion.Inverse(rotation) * (point - position), lossyScale);
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
        }
    }
}
