/*
 * Small helpers for GameObject layers, sprite alpha and colours written as hex text.
 */
using UnityEngine;

namespace RenviRel
{
    /// <summary>
    /// Extension methods for Unity types.
    /// </summary>
    public static class Extensions
    {
        public static void SetLayer(this GameObject gameObject, int layer, bool includeChildren)
        {
            // The layer is set on this object first. With includeChildren, every descendant
            // follows, because each child recurses with true.
            gameObject.layer = layer;
            if (!includeChildren)
            {
                return;
            }

            foreach (Transform child in gameObject.transform)
            {
                child.gameObject.SetLayer(layer, true);
            }
        }

        public static void SetAlpha(this SpriteRenderer renderer, float alpha)
        {
            // Color is a struct, so it is read, changed and written back for the new alpha to take
            // effect.
            Color color = renderer.color;
            color.a = alpha;
            renderer.color = color;
        }

        public static string ToHex(this Color color)
        {
            return "#" + ToHex(color.r) + ToHex(color.g) + ToHex(color.b);
        }

        private static string ToHex(float channel)
        {
            return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("X2");
        }
    }
}
