/*
 * Settings for one kind of traffic: the car prefabs to pick from, a car cap for this job, whether
 * spawned cars get road-following AI, and a callback for each spawned car.
 */
using System.Collections.Generic;
using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using RenviRel.World.Streaming;
using UnityEngine;

namespace RenviRel.World.Traffic
{
    public class TrafficSpawnJob : MonoBehaviour
    {
        public string Name;
        public List<Car> CarPrefabs;
        public Vector3[] SpawnMask;
        public int MaxCars;
        public bool DriveAlongRoads;
        public CarSpawnedEventHandler OnCarSpawned;
        /// <summary>
        /// TrafficManager.SpawnCar adds cars to this set and DestroyCar removes them.
        /// </summary>
        private HashSet<Car> spawnedCars = new HashSet<Car>();
        public HashSet<Car> SpawnedCars
        {
            get { return spawnedCars; }
        }

        // Only for internal usage

        public Chunk[] SelectedChunks { get; set; }
        public delegate void CarSpawnedEventHandler(Car car);
    }
}
