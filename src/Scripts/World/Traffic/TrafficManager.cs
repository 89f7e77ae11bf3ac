/*
 * Drives traffic spawning and removal for a set of spawn jobs. AwakeManager instantiates each job
 * prefab under the manager and, when PoolVehicles is on, registers the job's car prefabs with the
 * PoolingManager. UpdateManager waits out StartDelay and then runs a timed cleanup pass and a
 * timed spawn pass over the jobs. Subclasses supply SpawnTraffic, CleanupCars and the lane lookup.
 * They can use SpawnTrafficOnRoad, SpawnCar and DestroyCar, which keep spawnedCars and each job's
 * SpawnedCars in step, bounded by the global MaxCars and each job's MaxCars.
 */
using System.Collections.Generic;
using System.Linq;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Core.Pooling;
using AwesomeEngine.Gameplay;
using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using AwesomeEngine.Props.Vehicles.Cars.BaseCar.Components;
using RenviRel.AI.Agents.City;
using RenviRel.World.Traffic.Roads;
using UnityEngine;
using Car = AwesomeEngine.Props.Vehicles.Cars.BaseCar.Car;
using Vector3 = UnityEngine.Vector3;

namespace RenviRel.World.Traffic
{
    public abstract class TrafficManager : Manager<TrafficManager>
    {



        #region SpawnJobs
        public List<TrafficSpawnJob> SpawnJobPrefabs = new List<TrafficSpawnJob>();
        public List<TrafficSpawnJob> SpawnJobs { get; private set; }
        #endregion

        #region Car spawning
        public int MaxCars = 15;
        public float CarSpawnInterval = 0.5f;
        public float CarCleanupInterval = 0.5f;
        public float LaneFreeUpTime = 2f;
        public float MinimumSpawnDistance = 80f;

        /// <summary>
        /// Lanes that received a car recently. SpawnTrafficOnRoad skips them, and UpdateCarSpawning
        /// empties the set on every fourth spawn tick.
        /// </summary>
        private HashSet<Lane> occupiedLanes = new HashSet<Lane>();

        /// <summary>
        /// Maps each live spawned car to the job that owns it. It is used for the global MaxCars
        /// check and by DestroyCar(Car) to find the owning job.
        /// </summary>
        protected Dictionary<Car, TrafficSpawnJob> spawnedCars { get; private set; }



        #endregion

        #region Spawn delaying
        public float StartDelay;

        #endregion

        #region Pooling options
        public bool PoolVehicles;
        #endregion

        private bool startDelayDone = false;

        private float currentSpawnTime;
        private float currentCleanupTime;
        private float currentLaneFreeUpTime;
        private float currentStartDelay;

        private const int laneFreeCycleMax = 4;
        private int laneFreeCycle;

        #region Initialization
        protected override void AwakeManager()
        {
            // SpawnJobs must exist before RegisterSpawnJob runs, because that method adds to it.
            SpawnJobs = new List<TrafficSpawnJob>();
            foreach (var spawnJobPrefab in SpawnJobPrefabs)
            {
                RegisterSpawnJob(spawnJobPrefab);
            }

            spawnedCars = new Dictionary<Car, TrafficSpawnJob>();


            // Setup pooling
            if (PoolVehicles)
            {
                // Jobs registered above were already pooled inside RegisterSpawnJob. This pass
                // registers nothing new, because PoolVehiclesForSpawnJob skips prefabs the pooling
                // manager already contains.
                foreach (var spawnJob in SpawnJobs)
                {
                    PoolVehiclesForSpawnJob(spawnJob);
                }
            }
        }


        /// <summary>
        /// Registers a new spawn job.
        /// </summary>
        /// <param name="spawnJobPrefab"></param>
        /// <returns></returns>
        public TrafficSpawnJob RegisterSpawnJob(TrafficSpawnJob spawnJobPrefab)
        {
            var spawnJobInstance = (TrafficSpawnJob)Instantiate(spawnJobPrefab);
            spawnJobInstance.transform.parent = transform;

            if (PoolVehicles)
            {
                PoolVehiclesForSpawnJob(spawnJobInstance);
            }
            SpawnJobs.Add(spawnJobInstance);
            return spawnJobInstance;
        }

        /// <summary>
        /// Pools the vehicles for a spawn job.
        /// </summary>
        /// <param name="spawnJob">The spawn job.</param>
        public void PoolVehiclesForSpawnJob(TrafficSpawnJob spawnJob)
        {
            var poolingManager = PoolingManager.Instance;
            if (poolingManager == null)
            {
                Debug.LogWarning("Unable to find PoolingManager. Can't pool vehicles for SpawnJob " + spawnJob.Name + ".");
                return;
            }

            foreach (var carPrefab in spawnJob.CarPrefabs)
            {
                if (!poolingManager.ContainsPrefab(carPrefab.gameObject))
                {
                    // The pool size is the job's MaxCars. A prefab shared by several jobs keeps
                    // the size set by the first job that registered it.
                    poolingManager.RegisterPrefab(carPrefab.gameObject, (uint)spawnJob.MaxCars, log: false);
                }
            }
        }

        #endregion

        protected override void UpdateManager()
        {
            if (!startDelayDone)
            {
                // Adds frame time until StartDelay is reached; with a StartDelay of 2 at 60 frames
                // per second, about 120 frames are skipped.
                if ((currentStartDelay += Time.deltaTime) < StartDelay)
                {
                    return;
                }
            }

            startDelayDone = true;

            // Cleanup runs before spawning so that slots freed in this frame count toward the caps
            // checked during spawning.
            UpdateCarCleanup();
            UpdateCarSpawning();
        }

        #region Car spawning

        protected virtual void UpdateCarSpawning()
        {
            // The cap check comes before the timer, so spawn time does not build up while the
            // global cap is reached.
            if (spawnedCars.Count >= MaxCars)
            {
                return;
            }

            // Process only each spawn interval
            if ((currentSpawnTime += Time.deltaTime) < CarSpawnInterval)
            {
                return;
            }
            // The timer is reset to zero rather than reduced by the interval, so any excess time
            // is dropped.
            currentSpawnTime = 0f;

            // Cycle free lanes
            if ((++laneFreeCycle) >= laneFreeCycleMax)
            {
                // With a CarSpawnInterval of 0.5, all lanes are freed about every 2 seconds, so a
                // lane stays blocked for up to four ticks.
                occupiedLanes.Clear();
                laneFreeCycle = 0;
            }


            // Process all spawn jobs
            foreach (var spawnJob in SpawnJobs)
            {
                UpdateSpawnJob(spawnJob);
            }
        }

        private void UpdateSpawnJob(TrafficSpawnJob spawnJob)
        {
            // A job at its own cap is skipped without calling SpawnTraffic.
            if (spawnJob.SpawnedCars.Count >= spawnJob.MaxCars)
            {
                return;
            }

            SpawnTraffic(spawnJob);
        }

        protected abstract void SpawnTraffic(TrafficSpawnJob spawnJob);
        #endregion

        #region Cleanup
        private void UpdateCarCleanup()
        {
            // Uses the same timer pattern as spawning, driven by CarCleanupInterval.
            if ((currentCleanupTime += Time.deltaTime) < CarCleanupInterval)
            {
                return;
            }
            currentCleanupTime = 0f;

            // Process all spawn jobs
            foreach (var spawnJob in SpawnJobs)
            {
                CleanupCars(spawnJob);
            }
        }

        protected abstract void CleanupCars(TrafficSpawnJob spawnJob);
        #endregion

        #region SpawnMethods
        // Spawn traffic on roads
        // This is right now the most significant method to handle traffic
        protected virtual void SpawnTrafficOnRoad(Road road, TrafficSpawnJob spawnJob, int maxCars)
        {
            // Counts the cars spawned by this call. The early return fires only when the count
            // equals maxCars, so a maxCars of zero or less leaves only the global and job caps as
            // limits.
            int carCount = 0;
            foreach (Lane lane in road.Lanes)
            {
                if (spawnedCars.Count >= MaxCars || spawnJob.SpawnedCars.Count >= spawnJob.MaxCars)
                {
                    return;
                }
                // A lane needs two nodes to give a spawn direction.
                if (occupiedLanes.Contains(lane) || lane.NodeCount < 2)
                {
                    continue;
                }

                Transform startNode = lane.GetNode(0);
                Transform endNode = lane.GetNode(1);

                var direction = endNode.position - startNode.position;
                var rotation = Quaternion.LookRotation(direction);
                // The car sits at the middle of the first segment and faces its end: nodes at
                // (0,0,0) and (0,0,20) give position (0,0,10).
                var position = startNode.position + (direction * 0.5f);

                // Skip positions that are too close to the player
                var worldManager = WorldManager.Instance;
                // Needs WorldManager.Instance and its MainPlayer to exist.
                Controllable playerControllable = worldManager.MainPlayer.Controllable;
                if (Vector3.Distance(playerControllable.transform.position, position) < MinimumSpawnDistance)
                {
                    continue;
                }


                // Pick car to spawn
                int randomCarIndex = Random.Range(0, spawnJob.CarPrefabs.Count);
                // The integer Random.Range excludes its upper bound, so the index is always in
                // range; CarPrefabs must not be empty.
                var carPrefab = spawnJob.CarPrefabs[randomCarIndex];

                var car = SpawnCar(spawnJob, carPrefab, position, rotation);
                if (spawnJob.DriveAlongRoads)
                {
                    var civCarAi = car.GetComponent<CivilianCarAI>();
                    if (civCarAi == null)
                    {
                        civCarAi = car.gameObject.AddComponent<CivilianCarAI>();
                    }
                    if (civCarAi != null)
                    {
                        civCarAi.Lane = lane;
                        // The AI starts out heading for node 1, the end of the segment it was
                        // placed on, at an initial speed of 5 along that segment.
                        civCarAi.LaneNodeIndex = 1;
                        civCarAi.Target = endNode;
                        civCarAi.rigidbody.velocity = direction.normalized * 5;
                        civCarAi.enabled = true;
                    }
                }

                if (spawnJob.OnCarSpawned != null)
                {
                    spawnJob.OnCarSpawned(car);
                }

                // Marking the lane keeps later spawn ticks from placing another car on it until
                // occupiedLanes is cleared.
                occupiedLanes.Add(lane);
                carCount++;

                if (carCount == maxCars)
                {
                    return;
                }
            }
        }


        // Spawns a new car from a prefab
        public virtual Car SpawnCar(TrafficSpawnJob spawnJob, Car carPrefab, Vector3 position, Quaternion rotation)
        {
            Car car = null;
            if (PoolVehicles)
            {
                var poolingManager = PoolingManager.Instance;

                var instance = poolingManager.GetInstance(carPrefab.gameObject);
                car = instance.GetComponent<Car>();
                
                // A pooled instance is moved into place, and its velocity and damage are reset, so
                // nothing carries over from its previous use.
                car.transform.position = position;
                car.transform.rotation = rotation;

                // Reset velocity
                car.rigidbody.velocity = Vector3.zero;
                car.rigidbody.angularVelocity = Vector3.zero;

                // Reset vehicle
                var vehicleDamage = car.VehicleDamage;
                if (vehicleDamage)
                {
                    vehicleDamage.ResetHealth();
                }
            }
            else
            {
                car = (Car)Instantiate(carPrefab, position, rotation);
                car.transform.parent = transform;
            }
            spawnJob.SpawnedCars.Add(car);
            // Dictionary.Add throws if the car is already tracked, so a pooled car must have gone
            // through DestroyCar before it is handed out again.
            spawnedCars.Add(car, spawnJob);
            return car;
        }

        #endregion

        #region Destroy cars
        public void DestroyCar(Car car)
        {
            // Cars that this manager did not spawn are ignored.
            if (!spawnedCars.ContainsKey(car))
            {
                return;
            }

            var spawnJob = spawnedCars[car];

            DestroyCar(car, spawnJob);
        }
        /// <summary>
        /// Destroys the car and removes it from its spawn job.
        /// </summary>
        /// <param name="car">The car.</param>
        /// <param name="spawnJob">The spawn job.</param>
        public void DestroyCar(Car car, TrafficSpawnJob spawnJob)
        {
            // The car is removed from both records before it is disposed of or destroyed, so a
            // pooled instance can be registered again when it is reused.
            spawnJob.SpawnedCars.Remove(car);
            spawnedCars.Remove(car);

            if (PoolVehicles)
            {
                var poolingManager = PoolingManager.Instance;
                poolingManager.Dispose(car.gameObject);
            }
            else
            {
                Destroy(car.gameObject);
            }
        }
        #endregion

        #region Lane Overrides
        public Lane GetClosestLane(Transform trans)
        {
            return GetClosestFacingLane(trans,180f);
        }

        public abstract Lane GetClosestFacingLane(Transform trans, float maxAngle);
        #endregion


    }
}
