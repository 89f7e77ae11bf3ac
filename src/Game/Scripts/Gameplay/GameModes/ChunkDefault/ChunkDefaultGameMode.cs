/*
 * Base game mode for streamed chunk levels. It waits for the chunk streaming manager to report
 * loaded chunks before it spawns the player car, turns on the HUD and lets the base per-frame
 * update run. The handler unsubscribes itself, so this happens once. It also turns 2D level
 * positions into world-space waypoint objects parented under this mode.
 */
using UnityEngine;
using RenviRel.Gameplay.GameModes.Derby;
using AwesomeEngine.Core.Managers;
using RenviRel.World.Streaming;
using RenviRel.World.Streaming.Level;
using AwesomeEngine.Gui.Hud;

namespace RenviRel.Gameplay.GameModes.ChunkDefault
{
	public abstract class ChunkDefaultGameMode : OcGameMode {
		/// <summary>
		/// Gates UpdateGameMode; false until OnChunksLoaded has run.
		/// </summary>
		protected bool areChunksLoaded;
		
		protected override void AwakeGameMode() {
			base.AwakeGameMode();
			
			ChunkStreamingManager chunkManager = Manager<ChunkStreamingManager>.Instance;
			chunkManager.OnChunksLoaded += OnChunksLoaded;
		}
		
		protected virtual void OnChunksLoaded() {
			ChunkStreamingManager chunkManager = Manager<ChunkStreamingManager>.Instance;
			// Unsubscribing first keeps a later chunk-load notification from spawning a second
			// car.
			chunkManager.OnChunksLoaded -= OnChunksLoaded;
			
			SpawnPlayerCar();
			areChunksLoaded = true;
			
			HudManager hudManager = Manager<HudManager>.Instance;
			hudManager.SetHudEnabled(true);
		}
		
		protected Transform SetupWaypoints(Vector2[] waypointPositions) {
			ChunkStreamingManager chunkManager = Manager<ChunkStreamingManager>.Instance;
			ChunkLevel level = chunkManager.Level;
			
			GameObject obj = new GameObject("Waypoints");
			Transform waypointsRoot = obj.transform;
			waypointsRoot.transform.parent = transform;
			for (int i = 0; i < waypointPositions.Length; i++) {
				Vector2 point = waypointPositions[i];
				// Waypoints are named by their index, "0", "1" and so on, in array order.
				GameObject waypointObj = new GameObject(i.ToString());
				Transform waypoint = waypointObj.transform;
				// The level converts each 2D point into a world position.
				waypoint.position = level.GetWorldPosition(point);
				waypoint.parent = waypointsRoot;
			}
			
			return waypointsRoot;
		}
		
		protected void SetWaypoints(Vector2[] waypointPositions) {
			Transform waypointsRoot = SetupWaypoints(waypointPositions);
			// Passes the generated root to the base class overload that takes a Transform.
			base.SetWaypoints(waypointsRoot);
		}
		
		protected override void UpdateGameMode() {
			if (areChunksLoaded) {
				base.UpdateGameMode();
			}
		}
	}
}
