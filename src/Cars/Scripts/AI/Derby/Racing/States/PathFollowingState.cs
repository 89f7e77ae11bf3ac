/*
 * Adds path following and an airborne check to ApproachState's driving and stuck detection. The
 * current node is advanced before each drive. After more than 0.75 seconds continuously off the
 * ground, the car switches to AirtimeState.
 */
using AwesomeEngine.Tools.StateMachine;
using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using RenviRel.AI.Agents.Derby.Base;
using RenviRel.AI.Agents.Derby.Base.States;
using UnityEngine;

namespace RenviRel.AI.Agents.Derby.Racing.States {
    public class PathFollowingState : ApproachState {
        private float currentAntiStuckDelay;
        private float antiStuckDelay;

        private DerbyRacingCarAI drOwner;

        private float airTime;

        public PathFollowingState(float antiStuckDelay) {
            this.antiStuckDelay = antiStuckDelay;
        }

        public PathFollowingState() : this(0) { }

        public override void Enter() {
            drOwner = (DerbyRacingCarAI)Owner;
        }

        public override void Update() {
            // guard against nonexistent path
            if (drOwner.Path == null || drOwner.Path.Nodes.Count == 0)
                return;

            // Runs before base.Update so DriveToTarget steers at the node that is current this
            // frame.
            drOwner.UpdateNode();

            base.Update();

            // monitor airtime in case we need to get out of there
            if (!drOwner.Car.IsGrounded) {
                airTime += Time.deltaTime;

                if (airTime > 0.75f) {
                    Owner.StateMachine.ChangeState(new AirtimeState());
                }
            }
            else {
                airTime = 0;
            }
        }

        protected override void UpdateStuck() {
            // This delay is never reset, so it only holds off the first checks after construction.
            // It is zero for the parameterless constructor, and the base grace period still
            // applies after it.
            if ((currentAntiStuckDelay += Time.deltaTime) < antiStuckDelay)
                return;

            base.UpdateStuck();
        }

        protected override void OnStuck() {
            Owner.StateMachine.ChangeState(new UnstuckState(true));
        }
    }
}
