/*
 * Runs once on Awake. If the assigned achievement is already unlocked, the unlock sprite is
 * hidden. Otherwise the car sprite is tinted a uniform grey and the unlock sprite stays visible.
 * Unlocks that happen later are not reflected by this instance.
 */
using AwesomeEngine.Core.Managers;
using UnityEngine;
using AwesomeEngine.Gameplay.Achievement;

namespace RenviRel.Gui.Menus
{
    public class CarUnlockIndicator : MonoBehaviour
    {
        public SpriteRenderer SpriteUnlock;
        public SpriteRenderer SpriteCar;
        public Achievement CarAchievement;

        public void Awake()
        {
            AchievementManager achievementManager = AchievementManager.Instance;

            if (achievementManager.IsAchievementUnlocked(CarAchievement))
            {
                SpriteUnlock.enabled = false;
            }
            else
            {
                const float color = 0.2588235294f;
                SpriteCar.color = new Color(color, color, color);
            }
        }
    }
}
