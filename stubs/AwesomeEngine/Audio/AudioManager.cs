// Stand-in for AwesomeEngine's audio: master volume, the sound on/off setting (kept in PlayerPrefs) and sources
// that play clips; nothing is heard.
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using UnityEngine;

namespace AwesomeEngine.Audio
{
    public class AudioManager : Manager<AudioManager>
    {
        private const string ppKeySoundEnabled = "AUDIO_SOUNDENABLED";

        public float Volume
        {
            get { return AudioListener.volume; }
            set { AudioListener.volume = value; }
        }

        public bool SoundEnabled
        {
            get { return PlayerPrefs.GetInt(ppKeySoundEnabled, 1) == 1; }
            set
            {
                PlayerPrefs.SetInt(ppKeySoundEnabled, value ? 1 : 0);
                PlayerPrefs.Save();
                Volume = value ? 1f : 0f;
            }
        }

        protected override void AwakeManager()
        {
            Volume = SoundEnabled ? 1f : 0f;
        }

        public AudioSource PlayAudioOnChannel(AudioClip clip)
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.clip = clip;
            source.Play();
            Destroy(source, clip != null ? clip.length : 0f);
            return source;
        }

        public AudioSource Play(AudioClip clip)
        {
            return PlayAudioOnChannel(clip);
        }
    }

    /// <summary>A button that turns the sound on and off.</summary>
    public class SoundToggle : Button
    {
        public GameObject IconOn;
        public GameObject IconOff;

        protected override void AwakeComponent()
        {
            OnClicked += sender =>
            {
                AudioManager audio = Manager<AudioManager>.Instance;
                audio.SoundEnabled = !audio.SoundEnabled;
                ShowState();
            };
        }

        protected override void OnEnable() { ShowState(); }

        private void ShowState()
        {
            AudioManager audio = Manager<AudioManager>.Instance;
            bool on = audio == null || audio.SoundEnabled;
            if (IconOn != null) IconOn.SetActive(on);
            if (IconOff != null) IconOff.SetActive(!on);
        }
    }
}
