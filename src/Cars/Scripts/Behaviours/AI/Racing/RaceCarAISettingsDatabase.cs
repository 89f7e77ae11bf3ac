/*
 * ScriptableObject asset holding a minimum and a maximum set of racing AI settings.
 */
using UnityEngine;

namespace RenviRel.AI.Agents.Derby.Racing {
    public class RaceCarAISettingsDatabase : ScriptableObject {
        public RaceCarAISettings MinimumSettings;
        public RaceCarAISettings MaximumSettings;
    }
}
