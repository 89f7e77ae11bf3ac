/*
 * Narrows destruction-derby targeting to the player car in endless mode. Aggro refreshes and
 * damage reactions involving any other car are skipped, so only the player's relationship ever
 * reaches PrioritizeRelationship. Other cars also start at 0 aggro. It turns off the avoidance
 * capsule and supplies the endless variant of the attack state.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Props.Vehicles.BaseVehicle.Components;
using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using RenviRel.AI.Agents.Derby.Base.States;
using RenviRel.AI.Agents.Derby.Destruction;
using RenviRel.AI.Agents.Derby.Destruction.BehaviourStates;
using RenviRel.AI.Agents.Derby.Endless.States;
using RenviRel.Gameplay.GameModes.Derby.Destruction;
using RenviRel.Gameplay.GameModes.Derby.Endless;

namespace RenviRel.AI.Agents.Derby.Endless {
    using AttackState = RenviRel.AI.Agents.Derby.Endless.States.AttackState;

    public class DerbyEndlessCarAI : DestructionDerbyCarAI {
        private EndlessGameMode gameMode;

        protected override void Awake() {
            base.Awake();

            useAvoidanceCapsule = false;

            GameModeManager gameModeManager = Manager<GameModeManager>.Instance;
            // Cached once here for the damage and relationship overrides. Inside UpdateAggro, the
            // parameter named gameMode hides this field, so PlayerCar there comes from the
            // DestructionDerbyGameMode passed in.
            gameMode = gameModeManager.GetGameMode<EndlessGameMode>();
        }

        protected override void UpdateAggro(Car otherCar, DestructionDerbyGameMode gameMode) {
            // we only care about the player!
            if (otherCar != gameMode.PlayerCar) {
                return;
            }

            base.UpdateAggro(otherCar, gameMode);
        }

        protected override void OnDamagedByVehicle(DamageInformation damageInformation) {
            // ignore if it's not the player who damaged us
            if (damageInformation.Inflicter == null || damageInformation.Inflicter != gameMode.PlayerCar) {
                return;
            }

            base.OnDamagedByVehicle(damageInformation);
        }

        protected override void AddCarRelationship(Car car, float startingAggro) {
            if (car != gameMode.PlayerCar) {
                // Replaces the random starting aggro from SetupRelationships with 0 for every car
                // except the player.
                startingAggro = 0;
            }

            base.AddCarRelationship(car, startingAggro);
        }

        /// <summary>
        /// AttackState here is the endless alias, while the return type is the destruction base
        /// class.
        /// </summary>
        protected override Destruction.BehaviourStates.AttackState GetAttackState() {
            return new AttackState();
        }
    }
}
