/*
 * Holds one car's race progress: laps, the index of the next checkpoint, fractional progress and
 * lap times. It orders by CheckpointProgress from highest to lowest, so sorting a list puts the
 * leader first.
 */
using System.Collections.Generic;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using UnityEngine;

namespace RenviRel.Gameplay.GameModes.Derby.Racing
{
    public class CarRaceInfo : System.IComparable<CarRaceInfo>
    {
        public AdvancedCar Car;
        public int Lap = 0;
        public float CurrentLapTime = 0f;
        public int Checkpoint = 0;
        public float CheckpointProgress = 0f;
        public float CheckpointProgressCurrent = 0f;
        public List<float> LapTimes = new List<float>();

        public CarRaceInfo(AdvancedCar car)
        {
            this.Car = car;
        }

        public int CompareTo(CarRaceInfo other)
        {
            // For example, progress 3.7 sorts before 3.2, and equal progress compares as 0.
            if (this.CheckpointProgress > other.CheckpointProgress)
                return -1;
            if (this.CheckpointProgress < other.CheckpointProgress)
                return 1;

            return 0;
        }
    }
}
