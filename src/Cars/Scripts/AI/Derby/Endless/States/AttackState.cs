using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using UnityEngine;
using AttackBaseState = RenviRel.AI.Agents.Derby.Destruction.BehaviourStates.AttackState;

namespace RenviRel.AI.Agents.Derby.Endless.States {
    /// <summary>
    /// Adds obstacle avoidance to the base attack. It turns to a random side when something is in
    /// the way and keeps that side until the way has been clear for more than 0.2 s.
    /// </summary>
    public class AttackState : AttackBaseState {
        private float avoidSteerInput;

        private float extendedAvoidTime;
        private bool extendedAvoidEnabled;

        public override void Update() {
            // The base update runs first, so the SteerInput set below overrides the steering from
            // DriveToTarget on this frame.
            base.Update();

            RaycastHit hit;
            bool isObjectInWay = Owner.IsObjectInWay(out hit);
            float hitDistance = Vector3.Distance(Owner.transform.position, hit.point);

            // raycast will return a hit object even if it's beyond target is too
            if (Owner.DistanceToTarget < hitDistance) {
                isObjectInWay = false;
            }

            // first guard is that obstacle is in way, second guard is just that decision has been made and we need to carry
            // through
            if (isObjectInWay || extendedAvoidEnabled) {
                extendedAvoidEnabled = true;

                // if we have no avoid input yet, make a decision now
                if (avoidSteerInput == 0) {
                    // Zero means no side chosen yet. A chosen side is always -1 or 1.
                    avoidSteerInput = Random.Range(0, 2) == 1 ? -1 : 1;
                }

                // update car to our last decision
                Owner.Car.SteerInput = avoidSteerInput;

                // if obstacle is no longer in way, start extended timer for extra good measure
                if (!isObjectInWay) {
                    extendedAvoidTime += Time.deltaTime;

                    // presumed mission accomplished, stop avoiding
                    if (extendedAvoidTime > 0.2f) {
                        extendedAvoidEnabled = false;
                        extendedAvoidTime = 0;
                        avoidSteerInput = 0;
                    }
                }
            }
            else {
                avoidSteerInput = 0;
            }
        }
    }
}
