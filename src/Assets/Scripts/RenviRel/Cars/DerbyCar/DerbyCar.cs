/*
 * Adds a nitro boost to the advanced car. NitroTime counts nitro used while NitroInput is held and
 * stops the boost at the boost's MaxNitroTime. Damage from a vehicle that isn't broken lowers
 * NitroTime again. Each FixedUpdate applies the extra torque to wheels 2 and 3 and switches the
 * exhaust effects on DerbyCarVisuals to match.
 */
using RenviRel.Cars.DerbyCar.Components;
using RenviRel.Gameplay.Boosts;
using UnityEngine;
using AwesomeEngine.Props.Vehicles.BaseVehicle.Components;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;

namespace RenviRel.Cars.DerbyCar
{
    public class DerbyCar : AdvancedCar
    {
        private DerbyCarVisuals derbyCarVisuals;
        private DerbyCarDamage derbyCarDamage;
        private NitroBoost nitroBoost;
        /// <summary>
        /// Kept to 0 or 1 through the NitroInput setter.
        /// </summary>
        private int nitroInput;

        /// <summary>
        /// Filled by AssignVehicleComponents; null when the components aren't the derby types.
        /// </summary>
        public DerbyCarVisuals VehicleVisuals { get { return derbyCarVisuals; } }
        public DerbyCarDamage VehicleDamage { get { return derbyCarDamage; } }

        public bool AutoConfigureNitroMotorTorque = true;
        public float NitroMotorTorque = 4000;

        public NitroBoost NitroBoost { get { return nitroBoost; } set { SetNitroBoost(value); } }
        public bool HasNitro { get; private set; }
        public float NitroTime { get; private set; }
        /// <summary>
        /// Any value above 1 becomes 1 and any value below 0 becomes 0.
        /// </summary>
        public int NitroInput { get { return nitroInput; } set { nitroInput = Mathf.Clamp(value, 0, 1); } }

        protected override void Start()
        {
            base.Start();

            VehicleDamage.OnDamagedByVehicle += OnDamagedByVehicle;

            if (AutoConfigureNitroMotorTorque)
            {
                // Overrides the inspector value, for example MaxMotorTorque 2000 gives 2400.
                NitroMotorTorque = MaxMotorTorque*1.2f;
            }
        }

        /// <summary>
        /// Being hit lowers NitroTime, which frees nitro. For example, damage 10 with a
        /// DamageToNitroRatio of 0.5 subtracts 5, with the result kept between 0 and MaxNitroTime.
        /// Hits from a missing or already broken inflicter, or while there is no boost, change
        /// nothing.
        /// </summary>
        protected virtual void OnDamagedByVehicle(DamageInformation damageInformation)
        {
            var vehicle = damageInformation.Inflicter;
            if(vehicle==null || vehicle.VehicleDamage.IsBroken || !HasNitro)
                return;

            var damage = damageInformation.Damage;
            var nitroTimeChange = -damage*nitroBoost.DamageToNitroRatio;
            NitroTime = Mathf.Clamp(NitroTime + nitroTimeChange, 0, nitroBoost.MaxNitroTime);
        }

        protected override void AssignVehicleComponents()
        {
            base.AssignVehicleComponents();
            derbyCarVisuals = base.VehicleVisuals as DerbyCarVisuals;
            derbyCarDamage = base.VehicleDamage as DerbyCarDamage;
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // Editor-only shortcut: holding B resets NitroTime to 0 each physics step.
            if (Application.isEditor && UnityEngine.Input.GetKey(KeyCode.B))
            {
                NitroTime = 0;
            }
            UpdateNitro();
        }

        private void UpdateNitro()
        {
            // Nitro input also forces throttle on, even when no boost is set.
            if (NitroInput == 1 && MotorInput == 0)
            {
                MotorInput = 1;
            }
            
            if(!HasNitro)
                return;

            if (NitroInput == 1)
            {
                // This counts time used, so NitroTime grows toward MaxNitroTime.
                NitroTime += Time.deltaTime;
            }

            // Effects stop when the button is released or the limit is reached, and the extra
            // torque is then skipped.
            if (NitroInput == 0 || NitroTime >= NitroBoost.MaxNitroTime)
            {
                if (VehicleVisuals.IsShowingNitroEffects)
                {
                    VehicleVisuals.SetNitroEffectsEnabled(false);
                }
                return;
            }

            if (!VehicleVisuals.IsShowingNitroEffects)
            {
                VehicleVisuals.SetNitroEffectsEnabled(true);
            }

            // Only wheels 2 and 3 get the boost, each receiving half of NitroMotorTorque, which is
            // set after the base FixedUpdate each step.
            for (int i = 2; i < 4; i++)
            {
                var wheelCollider = WheelData[i].Collider;
                wheelCollider.motorTorque = NitroMotorTorque/2;
            }
        }

        public void SetNitroBoost(NitroBoost newNitroBoost)
        {
            nitroBoost = newNitroBoost;
            // HasNitro follows whether a boost is set; NitroTime isn't reset here.
            HasNitro = newNitroBoost != null;
        }

        public override void ResetInput()
        {
            base.ResetInput();
            NitroInput = 0;
        }
    }
}
