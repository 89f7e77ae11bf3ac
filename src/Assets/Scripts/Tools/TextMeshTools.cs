/*
 * Coroutines for the caller to run: one rolls a TextMesh's number toward a target, the other
 * pulses its scale once.
 */
using System.Collections;
using UnityEngine;

namespace RenviRel.Tools
{
    /// <summary>
    /// Coroutines that animate a TextMesh.
    /// </summary>
    public static class TextMeshTools
    {
        public static IEnumerator RollCounter(TextMesh text, int target, float duration)
        {
            int start;
            // Text that is not an integer leaves start at 0, so the roll begins from 0.
            int.TryParse(text.text, out start);

            float time = 0f;
            while (time < duration)
            {
                text.text = Mathf.RoundToInt(Mathf.Lerp(start, target, time / duration)).ToString();
                yield return null;
                time += Time.deltaTime;
            }
            // Sets the exact target, since the value from the last frame stops short of it.
            text.text = target.ToString();
        }

        public static IEnumerator Pulsate(TextMesh text, Vector3 from, Vector3 to, float duration)
        {
            return MotionTools.PulsateOnce(duration, t => text.transform.localScale = Vector3.Lerp(from, to, t));
        }
    }
}
