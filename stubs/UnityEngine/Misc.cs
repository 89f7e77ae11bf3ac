// Stand-in for Unity's audio, immediate-mode GUI, GUITexture, AnimationCurve and Social API. Nothing is played or
// drawn; GUI buttons drawn in OnGUI are listed for the host, and a host click makes GUI.Button return true.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        public float length { get; set; }
    }

    public partial class AudioSource : Behaviour
    {
        private bool playing;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public int priority { get; set; } = 128;
        /// <summary>
        /// Playback never runs out here: a non-looping clip stays playing until Stop or Pause,
        /// whereas Unity's isPlaying turns false once the clip has finished.
        /// </summary>
        public bool isPlaying { get { return playing && isActiveAndEnabled; } }
        public void Play() { playing = true; }
        /// <summary>
        /// The delay is ignored and playback starts at once, unlike Unity, which waits that many
        /// samples.
        /// </summary>
        public void Play(ulong delay) { Play(); }
        public void Stop() { playing = false; }
        /// <summary>
        /// Pause acts exactly like Stop here; Unity keeps the paused position so playback can
        /// resume from it.
        /// </summary>
        public void Pause() { playing = false; }
        /// <summary>
        /// Both PlayOneShot overloads do nothing in this stub and leave isPlaying unchanged,
        /// whereas Unity plays the clip once over whatever the source is playing.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    [Serializable]
    public partial struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }


    /// <summary>Hermite curve through its keys, as Unity evaluates it; clamped outside them.</summary>
    [Serializable]
    public partial class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public AnimationCurve() : this(new Keyframe[0]) { }
        public int length { get { return keys.Length; } }
        public Keyframe this[int index] { get { return keys[index]; } }

        /// <summary>
        /// Unity can also loop or ping-pong outside the keys through preWrapMode and postWrapMode,
        /// which are not present here.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
            int i = 0;
            while (keys[i + 1].time < time) i++;
            Keyframe a = keys[i], b = keys[i + 1];
            float dt = b.time - a.time;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt
                + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
        }

    }

    public partial class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    [Serializable]
    public partial class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
    }

    public static partial class GUI
    {
        private static readonly List<string> clicks = new List<string>();
        private static List<string> drawing = new List<string>();
        private static Dictionary<string, Rect> drawingButtons = new Dictionary<string, Rect>();
        /// <summary>Host: the texts of the buttons, labels and boxes drawn in the last frame.</summary>
        public static IReadOnlyList<string> Drawn { get; private set; } = new List<string>();
        /// <summary>Host: where the buttons drawn in the last frame are, by text (GUI coordinates: from the top left).</summary>
        public static IReadOnlyDictionary<string, Rect> Buttons { get; private set; } = new Dictionary<string, Rect>();
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }

        /// <summary>Host: a tap on the GUI button of that text in the next frame.</summary>
        public static void Click(string text) { clicks.Add(text); }

        internal static void BeginFrame() { drawing = new List<string>(); drawingButtons = new Dictionary<string, Rect>(); }
        internal static void EndFrame() { Drawn = drawing; Buttons = drawingButtons; clicks.Clear(); }

        public static bool Button(Rect position, string text)
        {
            drawing.Add("[" + text + "]");
            drawingButtons[text] = position;
            return enabled && clicks.Remove(text);
        }
        public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, text); }
        public static void Label(Rect position, string text) { drawing.Add(text); }
        public static void Label(Rect position, string text, GUIStyle style) { drawing.Add(text); }
        public static void Box(Rect position, string text) { drawing.Add(text); }
        public static void Box(Rect position, string text, GUIStyle style) { drawing.Add(text); }
    }

    public partial class GUIElement : Behaviour
    {
    }

    public partial class GUITexture : GUIElement
    {
        public Texture texture { get; set; }
        public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Rect pixelInset { get; set; }
    }

    /// <summary>Unity's Social API (Game Center on iOS): not signed in here.</summary>
    public static partial class Social
    {
        private sealed class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }
            public string userName { get { return string.Empty; } }
            public string id { get { return string.Empty; } }
            public void Authenticate(Action<bool> callback) { authenticated = false; if (callback != null) callback(false); }
        }

        private static readonly ILocalUser user = new LocalUser();
        public static ILocalUser localUser { get { return user; } }
        public static void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
        public static void ShowLeaderboardUI() { }
        public static void ShowAchievementsUI() { }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string userName { get; }
        string id { get; }
        void Authenticate(Action<bool> callback);
    }
}
