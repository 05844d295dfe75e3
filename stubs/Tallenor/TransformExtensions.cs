// Replacement for the maker's transform helpers: small working extensions.
using UnityEngine;

namespace ZenmeNia
{
    public static class TransformExtensions
    {
        /// <summary>Sets localPosition.x only.</summary>
        public static void SetLocal_X(this Transform t, float x)
        {
            Vector3 p = t.localPosition;
            t.localPosition = new Vector3(x, p.y, p.z);
        }

        /// <summary>Sets localPosition.y only.</summary>
        public static void SetLocal_Y(this Transform t, float y)
        {
            Vector3 p = t.localPosition;
            t.localPosition = new Vector3(p.x, y, p.z);
        }

        /// <summary>Destroys every child (they leave when the Destroy completes, at the end of the frame).</summary>
        public static void RemoveAllChildren(this Transform t)
        {
            for (int i = t.childCount - 1; i >= 0; i--)
            {
                Object.Destroy(t.GetChild(i).gameObject);
            }
        }

        public static Vector2 GetSize(this RectTransform t)
        {
            return t.sizeDelta;
        }

        public static void SetSize(this RectTransform t, Vector2 size)
        {
            t.sizeDelta = size;
        }
    }
}
