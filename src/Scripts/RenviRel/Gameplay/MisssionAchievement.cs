/*
 * An achievement whose conditions hold once every listed mission has been completed at least once,
 * carrying a car prefab to unlock. It reports the conditions as unmet while there is no
 * MissionManager instance.
 */
using System.Collections.Generic;
using AwesomeEngine.Gameplay.Achievement;
using AwesomeEngine.Gameplay.Mission;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Hud;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using RenviRel.Gui.Hud.Parts;
using UnityEngine;

namespace RenviRel.Gameplay {
    public class MissionAchievement : Achievement {
		/// <summary>
		/// The car prefab to unlock by completing the achievement.
		/// </summary>
		public AdvancedCar UnlockCarPrefab;
		public List<Mission> Missions;

        protected override bool AreConditionsMet () {
			var manager = Manager<MissionManager>.Instance;
			if (manager == null)
				return false;

			foreach (var mission in this.Missions) {
				// Null entries only log a warning and are skipped, so an empty or all-null list
				// counts as met.
				if (mission == null) {
					Debug.LogWarning("Found an null mission reference for achievement \"" + this.name + "\". Ignoring.");
					continue;
				}

				if (mission.GetMissionCompletionCount() == 0)
					return false;
			}

			return true;
        }

	}
}
