/*
 * Backs the car away from whatever it is stuck on for up to reverseTime seconds, then returns to
 * the previous state. The two-argument constructor also allows an early return once the target is
 * at least desiredTargetDistance away. Reversing either negates the entry motor input and steers
 * with the negated target angle, or goes straight back at full reverse.
 */
using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using AwesomeEngine.Tools.StateMachine;
using RenviRel.AI.Agents.Derby.Base.States;
using UnityEngine;

namespace RenviRel.AI.Agents.Derby.Base.States {
    public class UnstuckState : State<DerbyCarAI> {
        private float reverseTime = 3;

        private float currentTime;

        private bool ignoreTargetDistance;
        private bool steerTowardsTarget;

        public float desiredTargetDistance = 10;

        private float startingMotorInput;

        public UnstuckState(bool steerTowardsTarget) {
            ignoreTargetDistance = true;
            this.steerTowardsTarget = steerTowardsTarget;
        }

        public UnstuckState(bool steerTowardsTarget, float desiredTargetDistance) {
            ignoreTargetDistance = false;
            this.desiredTargetDistance = desiredTargetDistance;
            this.steerTowardsTarget = steerTowardsTarget;
        }

        public override void Enter() {
            // Update negates this value, so a forward input of 0.6 reverses at -0.6, and the zero
            // fallback reverses at -1. A negative entry input makes the car drive forward instead.
            startingMotorInput = Owner.Car.MotorInput;
            // in case this state was accidentally entered as stationary, just set some sort of motor input
            if (startingMotorInput == 0) {
                startingMotorInput = 1;
            }

            Owner.Car.BrakeInput = 0;
        }

        public override void Update() {
            // currentTime is never reset, so each instance runs once. The callers shown create a
            // new UnstuckState each time.
            if ((currentTime += Time.deltaTime) >= reverseTime
                || (!ignoreTargetDistance && Owner.DistanceToTarget >= desiredTargetDistance)) {
                Owner.StateMachine.ChangeToPreviousState();
                return;
            }

            Owner.Car.ResetInput();

            if (Owner.Target != null && steerTowardsTarget) {
                Owner.Car.MotorInput = -startingMotorInput;
                Owner.Car.SteerInput = -Owner.AcuteAngleTowardsTarget;
            }
            else {
                Owner.Car.MotorInput = -1;
                Owner.Car.SteerInput = 0;
            }
        }
    }
}
