// Stand-in for AwesomeEngine's core manager: level loading, pause and the scene's well-known transforms.
using AwesomeEngine.Core.Managers;
using UnityEngine;

namespace AwesomeEngine.Core
{
    public enum CoreTransforms
    {
        Player,
    }

    public class AwesomeCore : Manager<AwesomeCore>
    {
        public const string MainMenuLevelName = "MainMenu";
        public int DefaultScreenSleepTimeout = SleepTimeout.NeverSleep;
        private bool isPaused;

        /// <summary>Pausing stops scaled time.</summary>
        public bool IsPaused
        {
            get { return isPaused; }
            set { SetPaused(value); }
        }

        public void SetPaused(bool paused)
        {
            isPaused = paused;
            Time.timeScale = paused ? 0f : 1f;
        }

        public void LoadLevel(string levelName)
        {
            SetPaused(false);
            Application.LoadLevel(levelName);
        }

        public void LoadMainMenu() { LoadLevel(MainMenuLevelName); }
        public void RestartLevel() { LoadLevel(Application.loadedLevelName); }

        /// <summary>The scene's root object of that name, created when it is missing.</summary>
        public static Transform GetTransform(CoreTransforms which)
        {
            string name = which.ToString();
            GameObject go = GameObject.Find("/" + name) ?? new GameObject(name);
            return go.transform;
        }
    }
}
