/*
 * Drives the owner toward its target each frame and watches for it getting stuck. After a grace
 * delay, the car counts as stuck if it stays within a set distance of a tracked position for long
 * enough, and it then hands control to a reversing UnstuckState. Inputs are reset before the stuck
 * check and the drive call, so each frame starts from neutral.
 */
using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using AwesomeEngine.Tools.StateMachine;
using RenviRel.AI.Agents.Derby.Base.States;
using UnityEngine;

namespace RenviRel.AI.Agents.Derby.Base.States {
    public class ApproachState : State<DerbyCarAI> {
        private float currentStuckTime;
        private Vector3 trackingPos;

        private float maxStuckTime = 2;
        private float minMovementTillStuck = 3;

        private float currentUnstuckDelay = 4;
        private float unstuckDelay = 4;

        /// <summary>
        /// Re-entering restarts the grace period from zero. The field starts at 4, equal to
        /// unstuckDelay, so the first entry begins checking straight away.
        /// </summary>
        public override void OnReEnter(State<DerbyCarAI> previousState) {
            currentUnstuckDelay = 0;
            currentStuckTime = 0;
        }

        public override void Update() {
            Owner.Car.ResetInput();

            UpdateStuck();
            
            Owner.DriveToTarget();
        }

        protected virtual void UpdateStuck() {
            // delay detection before we attempt to find if stuck
            if ((currentUnstuckDelay += Time.deltaTime) < unstuckDelay) {
                return;
            }

            float distance = Vector3.Distance(trackingPos, Owner.transform.position);

            // driver might be going in reverse, push back stuck delay
            if (Owner.Car.MotorInput < 0) {
                currentUnstuckDelay = 0;
                currentStuckTime = 0;
            }

            // keep resetting position if moving
            if (distance > minMovementTillStuck) {
                trackingPos = Owner.transform.position;
                currentStuckTime = 0;
            }
            // car might be stuck
            else if ((currentStuckTime += Time.deltaTime) >= maxStuckTime) {
                currentStuckTime = 0;
                OnMightBeStuck();
            }
        }

        private void OnMightBeStuck() {
            OnStuck();
        }

        protected virtual void OnStuck() {
            Owner.StateMachine.ChangeState(new UnstuckState(true));
        }
    }
}
