/*
 * Chooses a destruction-derby car's target by keeping an aggro score for every other vehicle and
 * following the highest one. Scores are refreshed every RelationshipUpdateInterval seconds from
 * contact time and the other car's lost health, and they also change when this car takes vehicle
 * damage. PrioritizeRelationship is the only place TargetRelationship and Target are set.
 * SetupRelationships must have added every spawned car before UpdateRelationships runs, because
 * UpdateAggro reads the dictionary by indexer, which throws KeyNotFoundException for a missing
 * car.
 */
using System.Collections.Generic;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Props.Vehicles.BaseVehicle;
using AwesomeEngine.Props.Vehicles.BaseVehicle.Components;
using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Tools.StateMachine;
using RenviRel.AI.Agents.Derby.Base;
using RenviRel.AI.Agents.Derby.Base.States;
using RenviRel.AI.Agents.Derby.Destruction.BehaviourStates;
using RenviRel.AI.Profiles;
using RenviRel.Cars.DerbyCar.Components;
using RenviRel.Gameplay.GameModes.Derby.Destruction;
using UnityEngine;

namespace RenviRel.AI.Agents.Derby.Destruction {
    public class DestructionDerbyCarAI : DerbyCarAI {
        /// <summary>
        /// Multiplies the fraction of max health lost in one hit: 20 damage on 100 max health adds
        /// 0.2 * 5 = 1 aggro.
        /// </summary>
        private const float aggroPerDamagePercentReceived = 5;
        /// <summary>
        /// Multiplies the fraction of health the other car has lost: a car at 25 of 100 health adds
        /// 0.75 * 2 = 1.5 aggro per refresh.
        /// </summary>
        private const float aggroPerTargetHealthPercentLeft = 2;
        /// <summary>
        /// Multiplies the contact time reported by the game mode: 1.5 seconds adds 3 aggro per
        /// refresh.
        /// </summary>
        private const float aggroPerContactTimeSecond = 2;

        private float currentTime;
        public float RelationshipUpdateInterval = 2;

        public bool DebugRelationships;

        /// <summary>
        /// Entries come from SetupRelationships, or are created lazily when an unknown car causes
        /// damage. AddCarRelationship overwrites any existing entry for the same car.
        /// </summary>
        protected Dictionary<Vehicle, Relationship> relationshipsByVehicle;
        public Relationship TargetRelationship { get; private set; }

        protected override void Awake() {
            base.Awake();

            relationshipsByVehicle = new Dictionary<Vehicle, Relationship>();
        }

        protected override void Start() {
            base.Start();

            // The attack state is entered first, then an immediate refresh picks an initial target
            // without waiting a full interval.
            StateMachine.ChangeState(GetAttackState());
            UpdateRelationships();
        }

        protected virtual void Update() {
            if ((currentTime += Time.deltaTime) >= RelationshipUpdateInterval) {
                // Resetting to zero rather than subtracting the interval drops any overshoot, so
                // the refreshes drift slightly later than the interval.
                currentTime = 0;

                UpdateRelationships();
            }
        }

        private void UpdateRelationships() {
            GameModeManager gameModeManager = Manager<GameModeManager>.Instance;
            DestructionDerbyGameMode gameMode = gameModeManager.GetGameMode<DestructionDerbyGameMode>();

            for (int i = 0; i < gameMode.SpawnedCars.Count; i++) {
                // get the destruction car AI
                AdvancedCar car = gameMode.SpawnedCars[i];

                if (car == Car) {
                    continue;
                }

                // update our damage aggro on that car
                UpdateAggro(car, gameMode);
            }
        }

        public void SetupRelationships() {
            DestructionDerbyGameMode gameMode = Manager<GameModeManager>.Instance.GameMode as DestructionDerbyGameMode;

            // setup relationships to other cars
            for (int i = 0; i < gameMode.SpawnedCars.Count; i++) {
                AdvancedCar car = gameMode.SpawnedCars[i];

                if (car == Car) {
                    continue;
                }

                // Each other car starts with a random aggro between 0 and 50, so cars begin with
                // differing preferences.
                AddCarRelationship(car, Random.Range(0f, 50f));
            }
        }

        protected virtual void AddCarRelationship(Car car, float startingAggro) {
            Relationship relationship = new Relationship {
                Target = car,
                Aggro = startingAggro
            };

            relationshipsByVehicle[car] = relationship;
        }

        protected virtual AttackState GetAttackState() {
            return new AttackState();
        }

        public override void SetDifficulty(float normalizedDifficulty) {
            base.SetDifficulty(normalizedDifficulty);

            // change max health
            advancedCar.VehicleDamage.MaxHealth = Mathf.Max(1, Mathf.Lerp(0, 200, normalizedDifficulty));
        }

        /// <summary>
        /// Aggro only grows here, because both terms are added on every refresh. A broken car is
        /// set to 0, but PrioritizeRelationship only moves to a strictly higher score, so a broken
        /// current target stays targeted until another car's aggro exceeds 0.
        /// </summary>
        protected virtual void UpdateAggro(Car otherCar, DestructionDerbyGameMode gameMode) {
            Relationship relationship = relationshipsByVehicle[otherCar];

            // gotta respect the dead
            if (otherCar.VehicleDamage.IsBroken) {
                relationship.Aggro = 0;
            }
            else {
                // increase aggro of other car for touching us
                float touchAggro = gameMode.GetContactTime(otherCar);
                touchAggro *= aggroPerContactTimeSecond;

                // increase aggro based on target's remaining health
                float remainingHealthAggro = (1 - (otherCar.VehicleDamage.Health / otherCar.VehicleDamage.MaxHealth))
                                             * aggroPerTargetHealthPercentLeft;

                // increase their aggro temporarily
                relationship.Aggro += touchAggro + remainingHealthAggro;
            }

            PrioritizeRelationship(relationship);
        }

        protected override void OnDamagedByVehicle(DamageInformation damageInformation) {
            // get the racing car that caused it
            Car inflicter = damageInformation.Inflicter as Car;

            if (inflicter == null) {
                return;
            }

            if (!relationshipsByVehicle.ContainsKey(inflicter)) {
                AddCarRelationship(inflicter, 0);
            }

            Relationship relationship = relationshipsByVehicle[inflicter];

            // percentage of max health damage received
            float percentageReceived = damageInformation.Damage / Car.VehicleDamage.MaxHealth;
            // Taking a hit from the car already targeted scales its aggro by 0.75, so 40 becomes
            // 30. Because it is already TargetRelationship, the lower score does not drop it as
            // the target.
            bool isTargetting = TargetRelationship != null && TargetRelationship.Target == inflicter;

            // increase their aggro if target if not already targetting, decrease otherwise
            if (isTargetting) {
                relationship.Aggro *= 0.75f;
            }
            else {
                relationship.Aggro += percentageReceived * aggroPerDamagePercentReceived;
            }

            PrioritizeRelationship(relationship);

            // Runs after the aggro change, so the base handler sees the updated target.
            base.OnDamagedByVehicle(damageInformation);
        }

        private void PrioritizeRelationship(Relationship relationship) {
            // Ties keep the current target. With no target yet, the first relationship evaluated
            // wins.
            if (TargetRelationship == null || relationship.Aggro > TargetRelationship.Aggro) {
                TargetRelationship = relationship;
                Target = relationship.Target.transform;
            }
        }

        [ContextMenu("Test flee")]
        public void TestFlee() {
            StateMachine.ChangeState(new FleeState(10));
        }

        /// <summary>
        /// A reference type, so the same instance sits in the dictionary and in TargetRelationship,
        /// and changing Aggro through either is seen by both.
        /// </summary>
        public class Relationship {
            public float Aggro;
            public Car Target;
        }
    }
}
