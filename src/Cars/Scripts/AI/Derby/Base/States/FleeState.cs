using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using AwesomeEngine.Tools.StateMachine;
using RenviRel.AI.Agents.Derby.Base.States;
using UnityEngine;

namespace RenviRel.AI.Agents.Derby.Base.States {
    /// <summary>
    /// Drives away at half throttle for fleeTime seconds, then returns to the state it came from.
    /// It swerves to a random side whenever something is in the way.
    /// </summary>
    public class FleeState : ApproachState {
        private bool isAvoidingHit;
        private State<DerbyCarAI> originState;

        private float currentTime;
        private float fleeTime;

        public FleeState(float fleeTime) {
            this.fleeTime = fleeTime;
        }

        public override void Enter() {
            base.Enter();

            // just in case we don't have an origin state
            if (originState == null) {
                originState = Owner.StateMachine.PreviousState;
            }
        }

        public override void Update() {
            // switch back to origin state after flee timer
            if ((currentTime += Time.deltaTime) >= fleeTime) {
                Owner.StateMachine.ChangeState(originState);
                return;
            }

            // There is no ResetInput here. Only the brake is cleared, and motor and steering come
            // from UpdateFlee.
            Owner.Car.BrakeInput = 0;

            // Constantly update our driving away from danger
            UpdateFlee();

            // Anti-stuck: Attempt to unstuck if our brain gets hopelessly lost
            UpdateStuck();
        }

        private void UpdateFlee() {
            // Move along away from target
            Owner.Car.MotorInput = 0.5f;

            // if there's an object in way
            bool isObjectInWay = Owner.IsObjectInWay();

            // The side is chosen once per obstacle. While isAvoidingHit is true, the first random
            // choice is kept until the way is clear.
            if (isObjectInWay && !isAvoidingHit) {
                // Decide whether to steer to the right or left
                Owner.Car.SteerInput = Random.Range(0, 2) == 0 ? -1 : 1;
                isAvoidingHit = true;
            }
            // if there isn't object in way and we were avoiding a hit
            else if (!isObjectInWay) {
                isAvoidingHit = false;
                Owner.Car.SteerInput = 0;
            }
        }

        /// <summary>
        /// This differs from the base state: it reverses straight instead of steering toward the
        /// target.
        /// </summary>
        protected override void OnStuck() {
            // switch to a state that'll make person unstuck, dumb ai
            Owner.StateMachine.ChangeState(new UnstuckState(false));
        }
    }
}
