/*
 * On each physics step, steers the car toward its current lane node, moves on to the next node
 * within NodeReachDistance, and brakes once no node remains.
 */
using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using RenviRel.World.Traffic.Roads;
using UnityEngine;

namespace RenviRel.AI.Agents.City {
    /// <summary>
    /// Drives a traffic car along the nodes of its lane at a steady speed and stops at the lane's end.
    /// </summary>
    public class CivilianCarAI : MonoBehaviour {
        public float CruiseSpeedKmh = 40;
        public float NodeReachDistance = 4;

        public Lane Lane;
        public int LaneNodeIndex;
        public Transform Target;

        private Car car;

        private void Awake() {
            car = GetComponent<Car>();
        }

        private void FixedUpdate() {
            if (Target != null && Vector3.Distance(transform.position, Target.position) <= NodeReachDistance) {
                LaneNodeIndex++;
                // Past the last node, or without a lane, the target becomes null and the car
                // stops.
                Target = Lane != null && LaneNodeIndex < Lane.NodeCount ? Lane.GetNode(LaneNodeIndex) : null;
            }

            if (Target == null) {
                car.MotorInput = 0;
                car.BrakeInput = 1;
                return;
            }

            Vector3 local = transform.InverseTransformPoint(Target.position);
            // The steering angle is the node's bearing in car space: straight ahead gives 0,
            // directly right 90 degrees.
            car.SteerInputAngle = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
            car.MotorInput = car.SpeedKmh < CruiseSpeedKmh ? 1 : 0;
            car.BrakeInput = 0;
        }
    }
}
