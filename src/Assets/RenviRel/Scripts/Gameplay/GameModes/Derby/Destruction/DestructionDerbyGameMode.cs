/*
 * Runs a destruction derby in which cars drop out as they break and the final ranking is the
 * reverse of the order they broke in. Every car spawned through the overridden spawn methods gets
 * a contact-timer entry. The timer grows by frame time each update and goes back to zero when the
 * car is hit by an unbroken vehicle, and AI code reads it through GetContactTime. OnCarBroke
 * records each break, refreshes the HUD count and finishes the match when one car is left or the
 * player is wrecked.
 */
namespace RenviRel.Gameplay.GameModes.Derby.Destruction
{
    using System.Collections.Generic;

    using UnityEngine;

    using AwesomeEngine;
    using AwesomeEngine.Core.Managers;
    using AwesomeEngine.Gui.Hud;

    using AwesomeEngine.Props.Vehicles.BaseVehicle.Components;
    using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
    using AwesomeEngine.Props.Vehicles.Cars.BaseCar;

    using RenviRel.AI.Agents.Derby.Destruction;
    using RenviRel.AI.Profiles;

    using RenviRel.Gui.Hud;
    using RenviRel.Gui.Hud.Parts;

    public class DestructionDerbyGameMode : DerbyGameMode
    {
        /// <summary>
        /// Per-car record. ContactTimer holds the seconds of scaled game time since the last
        /// contact that counted.
        /// </summary>
        public class CarTrackingInfo
        {
            public Car Car;
            public float ContactTimer;
        }

        /// <summary>
        /// Entries are added in SpawnPlayerCar and SpawnAICar and removed in RemoveCar. The lookups
        /// use the dictionary indexer, so asking about a car with no entry throws
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<Car, CarTrackingInfo> ContactTimers { get; private set; }
        public List<DestructionDerbyCarAI> AICars { get; private set; }
        /// <summary>
        /// Cars in the order they broke. UpdateRankings adds the survivors and reverses the list.
        /// </summary>
        protected List<AdvancedCar> brokenCarsOrdered { get; set; }

        /// <summary>
        /// A subclass sets this to false before calling base.AwakeGameMode to skip SpawnCars.
        /// </summary>
        protected bool autoSpawnCars = true;

        protected override void AwakeGameMode()
        {
            // The collections must exist before SpawnCars, because the spawn overrides add to
            // ContactTimers and AttachAI adds to AICars.
            ContactTimers = new Dictionary<Car, CarTrackingInfo>();
            brokenCarsOrdered = new List<AdvancedCar>();
            AICars = new List<DestructionDerbyCarAI>();

            base.AwakeGameMode();

            if (autoSpawnCars)
                SpawnCars();

            hudDerby.SetDisplayMode(DerbyHudPart.DisplayMode.Destruction);
        }

        public override void StartGameMode()
        {
            base.StartGameMode();

            var hudManager = HudManager.Instance;
            hudManager.SetHudEnabled(true);

            UpdatePositionInfo();

            // Relationships are set up only at start, once every AI car has been spawned and
            // recorded in AICars.
            for(var i=0; i<AICars.Count; i++)
            {
                var aiCar = AICars[i];
                aiCar.SetupRelationships();
            }
        }

        protected override void UpdateGameMode()
        {
            base.UpdateGameMode();

            UpdateContactTimers();
        }

        void UpdateContactTimers()
        {
            if (SpawnedCars == null)
                return;

            for(var i=0; i<SpawnedCars.Count; i++)
            {
                var trackingCar = SpawnedCars[i];
                // Uses the indexer, so every car in SpawnedCars needs an entry in ContactTimers.
                var timerInfo = ContactTimers[trackingCar];

                timerInfo.ContactTimer += Time.deltaTime;
            }
        }

        protected override void RemoveCar(AdvancedCar car)
        {
            base.RemoveCar(car);

            if(ContactTimers.ContainsKey(car))
            {
                ContactTimers.Remove(car);
            }
        }

        protected override void OnCarBroke(DamageInformation dmgInfo)
        {
            var car = dmgInfo.Receiver as AdvancedCar;

            // Ignores a car that is not in remainingCars, such as one that already broke, so a
            // repeated break event changes nothing.
            if (!remainingCars.Contains(car))
                return;

            base.OnCarBroke(dmgInfo);

            brokenCarsOrdered.Add(car);
            UpdatePositionInfo();

            Debug.Log("Remaining cars: " + remainingCars.Count);

            // This is true for the player's own car, and also for any later break once the player
            // is already broken.
            bool isPlayerCar = PlayerCar.VehicleDamage.IsBroken || car == PlayerCar;

            // A cause that was already recorded is kept, not overwritten.
            if (isPlayerCar && GameOverCause == GameOverCause.Unknown)
                GameOverCause = GameOverCause.PlayerWrecked;

            if (HasFinished == false)
            {
                // Example: with four cars, the third break leaves a count of 1 and ends the match.
                if (remainingCars.Count <= 1 || isPlayerCar)
                    Finish();
            }
        }

        void UpdatePositionInfo()
        {
            hudDerby.TextDestructionPosition.text = remainingCars.Count.ToString();
        }

        protected override void OnCarContact(DamageInformation damageInfo)
        {
            base.OnCarContact(damageInfo);

            var crashedWith = damageInfo.Collision.rigidbody;

            // Only a hit from a body on the vehicle layer counts. Walls and other scenery leave
            // the timer running, and so do hits from a wrecked inflicter.
            if (crashedWith != null && crashedWith.gameObject.layer == vehicleLayer)
            {
                if (!damageInfo.Inflicter.VehicleDamage.IsBroken)
                {
                    ResetContactTimer(damageInfo.Receiver as Car);
                }
            }
        }

        protected override AdvancedCar SpawnPlayerCar()
        {
            base.SpawnPlayerCar();

            ContactTimers.Add(PlayerCar, new CarTrackingInfo() { Car = PlayerCar });

            return PlayerCar;
        }

        protected override AdvancedCar SpawnAICar(AdvancedCar prefab, Transform spawnpoint,
            AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating.UpgradeLevels levels)
        {
            var car = base.SpawnAICar(prefab, spawnpoint, levels);

            ContactTimers.Add(car, new CarTrackingInfo() { Car = car });

            return car;
        }

        protected override void AttachAI(AdvancedCar car)
        {
            // Recording the component in AICars lets StartGameMode set up its relationships.
            var comp = car.gameObject.AddComponent<DestructionDerbyCarAI>();
            AICars.Add(comp);
        }

        public float GetContactTime(Car car)
        {
            var info = ContactTimers[car];
            return info.ContactTimer;
        }

        public void ResetContactTimer(Car car)
        {
            var info = ContactTimers[car];
            info.ContactTimer = 0f;
        }

        protected override string GetKeyPrefix()
        {
            return "DERBY_DESTRUCTION";
        }

        protected override void UpdateRankings()
        {
            // Example: A broke before B and C survives. The list becomes [A, B, C] and then [C, B,
            // A], winner first.
            brokenCarsOrdered.AddRange(remainingCars);
            brokenCarsOrdered.Reverse();

            Rankings = new List<AdvancedCar>(brokenCarsOrdered);
        }

        protected override void StartCountdown()
        {
            base.StartCountdown();

            // During the countdown the minimap is hidden and the "smash all" notice is fully
            // visible. ShowCountdownGo fades the notice and restores the minimap.
            hudDerby.Minimap.gameObject.SetActive(false);
            hudDerby.NotificationSmashAll.SetAlpha(1.0f);
        }

        protected override void ShowCountdownGo()
        {
            base.ShowCountdownGo();

            hudDerby.FadeSmashAllCars();
            hudDerby.Minimap.gameObject.SetActive(true);
        }

        private void OnDrawGizmos()
        {
            // Editor-only aid that draws a translucent green sphere of radius 0.3 at each spawn
            // point.
            Gizmos.color = new Color(0f, 1f, 0f, 0.5f);

            for(var i=0; i<SpawnPoints.Length; i++)
            {
                Gizmos.DrawSphere(SpawnPoints[i].position, 0.3f);
            }
        }
    }
}
