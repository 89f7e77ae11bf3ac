using System;
using System.Collections;
using UnityEngine;

namespace RenviRel.Tools
{
    /// <summary>
    /// Coroutines for GUI animations: they call back each frame with a value that pulsates (0 to 1 and back,
    /// count times, each pulse taking duration seconds) or wobbles (swings dying down within duration seconds).
    /// </summary>
    public static class MotionTools
    {
        public static IEnumerator Pulsate(float duration, float count, Action<float> callback)
        {
            return Pulsate(duration, 1f, count, callback);
        }

        public static IEnumerator Pulsate(float duration, float intensity, float count, Action<float> callback)
        {
            float totalTime = duration * count;
            float time = 0f;
            while (time < totalTime)
            {
                callback(GetPulsateValue(time / duration) * intensity);
                yield return null;
                time += Time.deltaTime;
            }
            callback(GetPulsateValue(count) * intensity);
        }

        public static IEnumerator PulsateOnce(float duration, Action<float> callback)
        {
            return Pulsate(duration, 1f, callback);
        }

        public static IEnumerator Wobble(float duration, float amplitude, Action<float> callback)
        {
            const int swings = 3;
            float time = 0f;
            while (time < duration)
            {
                float progress = time / duration;
                callback(Mathf.Sin(progress * swings * 2f * Mathf.PI) * (1f - progress) * amplitude);
                yield return null;
                time += Time.deltaTime;
            }
            callback(0f);
        }

        private static float GetPulsateValue(float pulses)
        {
            return (1f - Mathf.Cos(pulses * 2f * Mathf.PI)) / 2f;
        }
    }
}
