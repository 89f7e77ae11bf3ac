/*
 * Gives racing AI settings for a difficulty by blending the database's minimum and maximum
 * settings.
 */
using AwesomeEngine.Core.Managers;
using RenviRel.AI.Agents.Derby.Racing;
using RenviRel.AI.Profiles;

namespace RenviRel.AI {
    /// <summary>
    /// Holds the AI drivers and the racing AI settings of the scene.
    /// </summary>
    public class AIManager : Manager<AIManager> {
        public DriverDatabase DriverDatabase;
        public RaceCarAISettingsDatabase RaceCarAISettingsDatabase;

        public RaceCarAISettings GetRaceCarAISettings(float normalizedDifficulty) {
            // Without a settings database, default-constructed settings are returned for any
            // difficulty.
            if (RaceCarAISettingsDatabase == null) {
                return new RaceCarAISettings();
            }

            return RaceCarAISettings.Lerp(RaceCarAISettingsDatabase.MinimumSettings,
                RaceCarAISettingsDatabase.MaximumSettings, normalizedDifficulty);
        }
    }
}
