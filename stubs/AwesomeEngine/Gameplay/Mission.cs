// Stand-in for AwesomeEngine's missions: the selected mission (kept across level loads) and each mission's
// progress in PlayerPrefs.
using AwesomeEngine.Core.Managers;
using UnityEngine;

namespace AwesomeEngine.Gameplay.Mission
{
    using AwesomeEngine.Gameplay.GameMode;

    public enum Difficulty
    {
        Easy,
        Medium,
        Hard
    }

    public class Mission : ScriptableObject
    {
        public string ID;
        public string Name;
        public string LevelName;
        public GameMode GameMode;
        public Sprite LevelMinimapImage;
        public Difficulty Difficulty;

        /// <summary>The PlayerPrefs key of a mission value.</summary>
        public string GetPlayerPrefsKey(string key)
        {
            return "MISSION_" + key;
        }

        public int GetMissionCompletionCount()
        {
            return PlayerPrefs.GetInt(GetPlayerPrefsKey("COMPLETIONS_" + ID));
        }

        /// <summary>Records that the mission was played to its end.</summary>
        public virtual void Save()
        {
            PlayerPrefs.SetInt(GetPlayerPrefsKey("COMPLETIONS_" + ID), GetMissionCompletionCount() + 1);
        }
    }

    public class MissionManager : Manager<MissionManager>
    {
        /// <summary>The selected mission.</summary>
        public static Mission Mission { get; set; }

        /// <summary>The mission saved last.</summary>
        public static Mission CompletedMission { get; private set; }

        public static void SetMission(Mission mission, bool overwrite)
        {
            if (overwrite || Mission == null)
                Mission = mission;
        }

        /// <summary>Saves the selected mission's progress.</summary>
        public void SaveMission()
        {
            if (Mission == null)
                return;

            Mission.Save();
            PlayerPrefs.Save();
            CompletedMission = Mission;
        }
    }
}
