using AwesomeEngine.Tools.StateMachine;
using RenviRel.AI.Agents.Derby.Base;
using RenviRel.AI.Agents.Derby.Base.States;
using RenviRel.AI.Agents.Derby.Destruction;
using RenviRel.AI.Agents.Derby.Destruction.BehaviourStates;
using UnityEngine;

namespace RenviRel.AI.Agents.Derby.Destruction.BehaviourStates {
    using AwesomeEngine.Props.Vehicles.BaseVehicle;
    using AwesomeEngine.Props.Vehicles.BaseVehicle.Components;
    using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
    using RenviRel.AI.Agents.Derby.Base.States;
    using RenviRel.AI.Profiles;
    using RenviRel.Cars.DerbyCar.Components;

    /// <summary>
    /// Approach state that reacts to collisions. It backs off after hitting its own target, and may
    /// flee when another car hits it at critical health.
    /// </summary>
    public class AttackState : ApproachState {
        private DestructionDerbyCarAI ddOwner;

        public override void Enter() {
            base.Enter();

            // This explicit cast throws if the owner is not a DestructionDerbyCarAI.
            ddOwner = (DestructionDerbyCarAI)Owner;
            // Both handlers are removed in Exit. Every Enter must be matched by an Exit, or the
            // handlers run more than once.
            Owner.OnTargetHit += OnTargetHit;
            Owner.Car.VehicleDamage.OnDamagedByVehicle += OnHitByCar;
        }

        public override void Exit() {
            base.Exit();

            Owner.OnTargetHit -= OnTargetHit;
            Owner.Car.VehicleDamage.OnDamagedByVehicle -= OnHitByCar;
        }

        private void OnTargetHit(Car target) {
            // make sure it's our current target that was hit
            Car ourTarget = ddOwner.TargetRelationship.Target;

            if (target == ourTarget) {
                // back off from the target for a bit
                Owner.StateMachine.ChangeState(new UnstuckState(true, 10));
            }
        }

        private void OnHitByCar(DamageInformation dmgInfo) {
            Vehicle inflicter = dmgInfo.Inflicter;

            // we're being hit by other car, and our health is critical, check if we should flee
            if (inflicter.transform != Owner.Target
                && IsAtCriticalHealth()
                && !(Owner.StateMachine.CurrentState is FleeState)) {
                Owner.StateMachine.ChangeState(new FleeState(10));
            }
        }

        private bool IsAtCriticalHealth() {
            DerbyCarDamage carDamage = Owner.Car.VehicleDamage;

            // This is the remaining health fraction, e.g. 40 / 100 = 0.4.
            float progress = carDamage.Health / carDamage.MaxHealth;
            AggressivenessLevel aggroLevel = Owner.DriverProfile.Aggressiveness;

            // see if we should flee based on our aggro and remaining health
            return (progress < 0.8f && aggroLevel == AggressivenessLevel.Mild)
                   || (progress < 0.5f && aggroLevel == AggressivenessLevel.Normal);
        }
    }
}
