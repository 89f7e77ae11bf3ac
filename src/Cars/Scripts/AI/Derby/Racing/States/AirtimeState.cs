/*
 * Keeps steering at zero while the racing car is airborne and still advances path nodes. It
 * returns to the previous state once grounded time adds up to 0.05 seconds. That time accumulates
 * across grounded frames and is not cleared when the car leaves the ground again.
 */
using AwesomeEngine.Tools.StateMachine;
using UnityEngine;

namespace RenviRel.AI.Agents.Derby.Racing.States {
    public class AirtimeState : State<Base.DerbyCarAI> {
        private const float steerIgnoreTime = 0.05f;
        private float currentSteerIgnoreTime;

        private DerbyRacingCarAI drOwner;

        public override void Enter() {
            // This state assumes a DerbyRacingCarAI owner; for any other owner drOwner is null.
            drOwner = Owner as DerbyRacingCarAI;
        }

        public override void Update() {
            drOwner.Car.SteerInput = 0;
            drOwner.UpdateNode();

            if (drOwner.Car.IsGrounded) {
                currentSteerIgnoreTime += Time.deltaTime;

                if (currentSteerIgnoreTime >= steerIgnoreTime) {
                    Owner.StateMachine.ChangeToPreviousState();
                }
            }
        }
    }
}
