using System.Linq;
using AwesomeEngine.Core.Managers;
using RenviRel.World.Streaming;
using RenviRel.World.Traffic.Roads;
using UnityEngine;

namespace RenviRel.World.Traffic
{
    /// <summary>
    /// Traffic in the streamed city: a spawn job's cars come on the roads of the loaded chunks at its SpawnMask
    /// (raster offsets x, z from the player's chunk), and go when the chunk they are on is no longer loaded.
    /// </summary>
    public class CityTrafficManager : TrafficManager
    {
        protected override void SpawnTraffic(TrafficSpawnJob spawnJob)
        {
            var player = WorldManager.Instance.MainPlayer;
            // Spawning is relative to the player's chunk, so nothing spawns without a controlled
            // player.
            if (player == null || player.Controllable == null)
            {
                return;
            }

            var chunkManager = ChunkStreamingManager.Instance;
            // Mask offsets use x and z mapped onto the raster. For example, (1, 0, -1) selects
            // TargetPosOnRaster + (1, -1). Chunks that are not loaded are dropped.
            spawnJob.SelectedChunks = spawnJob.SpawnMask
                .Select(mask => chunkManager.GetChunk(chunkManager.TargetPosOnRaster + new Vector2(mask.x, mask.z)))
                .Where(chunk => chunk != null).ToArray();

            foreach (var chunk in spawnJob.SelectedChunks)
            {
                foreach (var road in chunk.GetComponentsInChildren<Road>())
                {
                    // The same MaxCars is passed for every road of every selected chunk.
                    SpawnTrafficOnRoad(road, spawnJob, spawnJob.MaxCars);
                }
            }
        }

        protected override void CleanupCars(TrafficSpawnJob spawnJob)
        {
            var chunkManager = ChunkStreamingManager.Instance;
            // Iterates a copy, so destroying cars cannot disturb the enumeration.
            foreach (var car in spawnJob.SpawnedCars.ToArray())
            {
                if (!chunkManager.HasChunk(chunkManager.Level.GetRasterPosition(car.transform.position)))
                {
                    DestroyCar(car, spawnJob);
                }
            }
        }

        public override Lane GetClosestFacingLane(Transform trans, float maxAngle)
        {
            // Scans every Road in the scene on each call. Returns null when no lane qualifies.
            return FindObjectsOfType<Road>()
                .Select(road => road.GetClosestFacingLane(trans, maxAngle))
                .Where(lane => lane != null)
                .OrderBy(lane => Vector3.Distance(trans.position, lane.GetEntryNode().position))
                .FirstOrDefault();
        }
    }
}
