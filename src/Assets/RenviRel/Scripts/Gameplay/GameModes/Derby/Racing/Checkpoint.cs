/*
 * A trigger that stays in place after firing and reacts to any car, not only the player's. It
 * raises OnCarEntered with the AdvancedCar found on the entering collider's attached rigidbody.
 */
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using RenviRel.Gameplay.Components;
using UnityEngine;

namespace RenviRel.Gameplay.GameModes.Derby.Racing
{
    public class Checkpoint : Trigger
    {
        public delegate void CarEnteredHandler(AdvancedCar car, Checkpoint checkpoint);
        public event CarEnteredHandler OnCarEntered;

        protected override void Awake()
        {
            base.Awake();
            AutoDestroy = false;
            RestrictToPlayer = false;
        }

        protected override void OnTriggered(Collider collider)
        {
            base.OnTriggered(collider);

            // Colliders without a rigidbody are skipped before the car lookup.
            if (collider.attachedRigidbody == null)
                return;
            
            var car = collider.attachedRigidbody.GetComponent<AdvancedCar>();
            if (car != null && OnCarEntered != null)
                OnCarEntered(car, this);
        }
    }
}
