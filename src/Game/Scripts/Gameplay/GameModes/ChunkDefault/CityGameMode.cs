using UnityEngine;

namespace RenviRel.Gameplay.GameModes.ChunkDefault
{
	/// <summary>
	/// Free driving in the streamed city: the player is there from the start, the car once the chunks around
	/// the player are loaded, with waypoints at the given raster positions of the city.
	/// </summary>
	public class CityGameMode : ChunkDefaultGameMode {
		public Vector2[] WaypointPositions = new Vector2[0];

		protected override void AwakeGameMode() {
			base.AwakeGameMode();
			SpawnPlayer();
		}

		protected override void OnChunksLoaded() {
			base.OnChunksLoaded();
			SetWaypoints(WaypointPositions);
		}

		protected override string GetKeyPrefix() {
			return "City";
		}
	}
}
