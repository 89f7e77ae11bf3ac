// Stand-in for AwesomeEngine's achievements: one unlocks, for good (PlayerPrefs), once its conditions are met.
using AwesomeEngine.Core.Managers;
using UnityEngine;

namespace AwesomeEngine.Gameplay.Achievement
{
    public abstract class Achievement : ScriptableObject
    {
        protected internal abstract bool AreConditionsMet();
    }

    public class AchievementManager : Manager<AchievementManager>
    {
        public bool IsAchievementUnlocked(Achievement achievement)
        {
            if (achievement == null)
                return false;

            string key = "ACHIEVEMENT_" + achievement.name;
            if (PlayerPrefs.GetInt(key) == 0 && achievement.AreConditionsMet())
            {
                PlayerPrefs.SetInt(key, 1);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetInt(key) == 1;
        }
    }
}
