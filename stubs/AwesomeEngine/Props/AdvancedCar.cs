// Stand-in for AwesomeEngine's advanced car: its damage (wheels that break off and are repaired), its visuals
// (skins, driver, hood camera; nothing is drawn) and its configurator (upgrade levels that scale its stats).
using System;
using AwesomeEngine.Props.Vehicles.BaseVehicle.Components;
using AwesomeEngine.Props.Vehicles.BaseVehicle.Parts;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Components;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating;
using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using UnityEngine;

namespace AwesomeEngine.Props.Vehicles.Cars.AdvancedCar
{
    public class AdvancedCar : Car
    {
        public new AdvancedCarDamage VehicleDamage { get { return base.VehicleDamage as AdvancedCarDamage; } }
        public new AdvancedCarVisuals VehicleVisuals { get { return base.VehicleVisuals as AdvancedCarVisuals; } }

        public CarConfigurator Configurator { get; private set; }

        protected override void AssignVehicleComponents()
        {
            base.AssignVehicleComponents();
            Configurator = GetComponent<CarConfigurator>();
        }
    }
}

namespace AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Components
{
    public class AdvancedCarDamage : VehicleDamage
    {
        public float WheelHealth = 25f;
        public bool AreWheelsInvulnerable;

        public event Action<WheelPart, AdvancedCar> OnWheelBroken;

        protected AdvancedCar car;

        protected override void OnVehicleSet()
        {
            car = Vehicle as AdvancedCar;
            base.OnVehicleSet();
            foreach (WheelData wheel in car.WheelData)
            {
                wheel.Part = wheel.Collider.GetComponent<WheelPart>() ?? wheel.Collider.gameObject.AddComponent<WheelPart>();
                wheel.Part.Wheel = wheel;
                wheel.Part.Health = WheelHealth;
                if (!parts.Contains(wheel.Part))
                    parts.Add(wheel.Part);
            }
        }

        protected override void BreakPart(VehiclePart part)
        {
            WheelPart wheelPart = part as WheelPart;
            if (wheelPart == null)
            {
                base.BreakPart(part);
                return;
            }
            if (AreWheelsInvulnerable)
            {
                part.Health = WheelHealth;
                return;
            }
            part.IsBroken = true;
            OnWheelBroke(wheelPart.Wheel);
        }

        /// <summary>The wheel came off: its collider no longer touches the ground.</summary>
        protected virtual void OnWheelBroke(WheelData wheelData)
        {
            wheelData.Collider.enabled = false;
            if (OnWheelBroken != null)
                OnWheelBroken(wheelData.Part, car);
        }

        public void RepairWheels()
        {
            foreach (WheelData wheel in car.WheelData)
            {
                wheel.Part.IsBroken = false;
                wheel.Part.Health = WheelHealth;
                wheel.Collider.enabled = true;
                wheel.Collider.transform.localScale = Vector3.one;
            }
        }
    }

    public class AdvancedCarVisuals : VehicleVisuals
    {
        public Transform HoodCameraTransform;
        public bool AnimateWheelRoll = true;
        public bool AnimateSuspension = true;
        public bool UseShadowBlob = true;

        public Material BodySkin { get; private set; }
        public Material WheelSkin { get; private set; }
        public Material DriverSkin { get; private set; }
        public bool IsDriverEnabled { get; private set; }

        protected override void OnVehicleSet()
        {
            if (HoodCameraTransform == null)
                HoodCameraTransform = transform;
            IsDriverEnabled = true;
            ConfigureDefaultSkin();
        }

        protected virtual void ConfigureDefaultSkin() { }

        public void SetBodySkin(Material skin) { BodySkin = skin; }

        public void SetWheelSkin(Material skin) { WheelSkin = skin; }

        public void SetDriverSkin(Material skin) { DriverSkin = skin; }

        public void SetDriverEnabled(bool enabled) { IsDriverEnabled = enabled; }
    }
}

namespace AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating
{
    [Serializable]
    public struct UpgradeLevels
    {
        public int Engine;
        public int Handling;
        public int Brakes;
        public int Armor;

        public static UpgradeLevels operator +(UpgradeLevels a, UpgradeLevels b)
        {
            return new UpgradeLevels { Engine = a.Engine + b.Engine, Handling = a.Handling + b.Handling, Brakes = a.Brakes + b.Brakes, Armor = a.Armor + b.Armor };
        }

        public static UpgradeLevels operator -(UpgradeLevels a, UpgradeLevels b)
        {
            return new UpgradeLevels { Engine = a.Engine - b.Engine, Handling = a.Handling - b.Handling, Brakes = a.Brakes - b.Brakes, Armor = a.Armor - b.Armor };
        }
    }

    /// <summary>Each upgrade level adds 10% to the car's own stats: Engine to motor torque and top speed, Handling
    /// to the steering angle, Brakes to the brake torque, Armor to the maximum health.</summary>
    public class CarConfigurator : MonoBehaviour
    {
        public UpgradeLevels UpgradeLevels;

        private bool hasBaseStats;
        private float baseMotorTorque, baseSpeed, baseSteeringAngle, baseBrakeTorque, baseHealth;

        public void ApplyUpgrades()
        {
            AdvancedCar car = GetComponent<AdvancedCar>();
            if (!hasBaseStats)
            {
                hasBaseStats = true;
                baseMotorTorque = car.MaxMotorTorque;
                baseSpeed = car.MaxSpeedKmh;
                baseSteeringAngle = car.MaxSteeringAngle;
                baseBrakeTorque = car.MaxBrakeTorque;
                baseHealth = car.VehicleDamage.MaxHealth;
            }

            car.MaxMotorTorque = baseMotorTorque * Factor(UpgradeLevels.Engine);
            car.MaxSpeedKmh = baseSpeed * Factor(UpgradeLevels.Engine);
            car.MaxSteeringAngle = baseSteeringAngle * Factor(UpgradeLevels.Handling);
            car.MaxBrakeTorque = baseBrakeTorque * Factor(UpgradeLevels.Brakes);
            car.VehicleDamage.MaxHealth = baseHealth * Factor(UpgradeLevels.Armor);
            car.VehicleDamage.ResetHealth();
        }

        private static float Factor(int level)
        {
            return 1f + 0.1f * level;
        }
    }
}
