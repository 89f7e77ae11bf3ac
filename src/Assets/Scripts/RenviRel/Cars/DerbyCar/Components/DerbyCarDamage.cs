/*
 * Sets up breakable car parts and joins the derby damage rules onto the advanced car damage.
 * ConfigureParts registers doors, exhausts, bumpers, hood, boot and the roof number plate as
 * parts, and gives one randomly picked door a hinge and a lock joint. SetHealth lets Armor absorb
 * damage before health drops. A broken car breaks all its parts, and broken or detached parts move
 * to the "VehicleIgnore" layer. When both wheels of the pair 0/1 or the pair 2/3 are broken, their
 * colliders shrink.
 */
using System;
using System.Collections.Generic;
using AwesomeEngine.Props.Vehicles.BaseVehicle;
using AwesomeEngine.Props.Vehicles.BaseVehicle.Components;
using AwesomeEngine.Props.Vehicles.BaseVehicle.Parts;
using AwesomeEngine.Props.Vehicles.Cars;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Components;
using UnityEngine;

namespace RenviRel.Cars.DerbyCar.Components
{
    public class DerbyCarDamage : AdvancedCarDamage
    {
        public List<Transform> Doors;
        public List<Transform> Exhausts;
        public Transform BumperFront;
        public Transform BumperRear;
        public Transform Hood;
        public Transform Boot;

        /// <summary>
        /// Break limits for the random hinged door's HingeJoint; the lock's force limit follows.
        /// </summary>
        public float DoorHingeBreakForce = 800;
        public float DoorHingeBreakTorque = 10;
        public float DoorLockBreakForce = 10;

        public float BumperHealth = 10;
        public float HoodBreakForce = 20;
        public float HoodHealth = 20;
        public float BootHealth = 20;
        public float ExhaustHealth = 5;
        public float RoofNumberPlateHealth = 20;

        /// <summary>
        /// Armor is drained first by damage in SetHealth; nothing here refills it.
        /// </summary>
        public float MaxArmor { get; set; }
        public float Armor { get; set; }

        private int vehicleIgnoreLayer;

        private DerbyCar derbyCar;

        protected override void OnVehicleSet()
        {
            // The cast gives null unless the vehicle is a DerbyCar, and ConfigureRoofNumberPlates
            // then fails on it.
            derbyCar = Vehicle as DerbyCar;
            base.OnVehicleSet();
            // A broken car sheds every part at once.
            OnBroken += (damageInformation) =>
            {
                BreakAllParts();
            };
            vehicleIgnoreLayer = LayerMask.NameToLayer("VehicleIgnore");
        }

        [ContextMenu("Configure parts")]
        public override void ConfigureParts()
        {
            base.ConfigureParts();
            
            ConfigureDoors();
            ConfigureExhausts();
            ConfigureBumper(BumperFront);
            ConfigureBumper(BumperRear);
            ConfigureHood();
            ConfigureBoot();
            ConfigureRoofNumberPlates();
            
            // The center of mass is reset after all parts and joints are added.
            Vehicle.ResetCenterOfMass();
        }

        private void ConfigureBumper(Transform bumper)
        {
            if (bumper == null)
            {
                Debug.Log("Bumper not set for car " + name + ".");
                return;
            }
            AddPart(bumper, BumperHealth, false, true);
        }

        private void ConfigureExhausts()
        {
            // Null entries aren't skipped here, unlike the bumper and boot checks.
            for (int i = 0; i < Exhausts.Count; ++ i)
            {
                var exhaust = Exhausts[i];
                AddPart(exhaust, ExhaustHealth, false, false);
            }
        }

        /// <summary>
        /// Requires at least one entry in Doors: Random.Range(0, Count) picks an index from 0 to
        /// Count - 1. The chosen door needs a HingePlaceholder for its anchor, axis and limits.
        /// </summary>
        private void ConfigureDoors()
        {
            var doorWithHinges = Doors[UnityEngine.Random.Range(0, Doors.Count)];

            for (int i = 0; i < Doors.Count; ++ i)
            {
                var door = Doors[i];
                if (door != doorWithHinges)
                {
                    AddPart(door, false, true);
                }
                else
                {
                    var joint = door.gameObject.AddComponent<HingeJoint>();
                    var doorLock = door.gameObject.AddComponent<FixedJoint>();

                    var hingePlaceholder = door.GetComponent<HingePlaceholder>();

                    joint.breakForce  = DoorHingeBreakForce;
                    joint.breakTorque = DoorHingeBreakTorque;
                    joint.anchor      = hingePlaceholder.Anchor;
                    joint.axis        = hingePlaceholder.Axis;

                    // The lock gives way at a small force but never to torque, so the door can
                    // swing on its hinge, which holds up to DoorHingeBreakForce.
                    doorLock.breakForce = DoorLockBreakForce;
                    doorLock.breakTorque = float.PositiveInfinity;

                    joint.limits      = hingePlaceholder.Limits.ToJointLimits();
                    joint.useLimits   = hingePlaceholder.UseLimits;
                    
                    joint.connectedBody = rigidbody;
                    doorLock.connectedBody = rigidbody;
                    
                    AddPart(door, true, true);
                }
            }
        }

        private void ConfigureRoofNumberPlates()
        {
            var derbyCarVisuals = derbyCar.VehicleVisuals;
            if (derbyCarVisuals == null || derbyCarVisuals.RoofNumberPlateRoot == null)
                return;

            AddPart(derbyCarVisuals.RoofNumberPlateRoot, RoofNumberPlateHealth, false, false);
        }

        /// <summary>
        /// Only a drop in health is filtered through Armor. For example, with Armor 5 and Health
        /// 100, a new value of 92 is 8 damage, leaves Armor 0 and sets Health to 97. With Armor 10
        /// the same hit leaves Armor at 2 and Health at 100.
        /// </summary>
        public override void SetHealth(float health)
        {
            float damageReceived = Health - health;

            if (damageReceived > 0)
            {
                var armorLeft = Armor-damageReceived;
                Armor = Mathf.Clamp(Armor-damageReceived, 0, Armor);

                if (armorLeft < 0)
                {
                    base.SetHealth(Health - Mathf.Abs(armorLeft));
                }
            }
            else
            {
                // Healing, or an equal value, passes straight through.
                base.SetHealth(health);
            }
        }

        private void ConfigureHood()
        {
            AddPart(Hood, false, true);
        }

        private void ConfigureBoot()
        {
            if (Boot == null)
            {
                Debug.LogWarning("Boot not set for car " + name + ".");
                return;
            }
            AddPart(Boot, BootHealth, false, true);
        }

        public override void OnPartBroke(VehiclePart part, bool autoDestroy)
        {
            base.OnPartBroke(part, autoDestroy);
            // Detached parts, with no parent, and auto-destroyed parts stop colliding with
            // vehicles through this layer.
            if (part.transform.parent == null || autoDestroy)
            {
                part.gameObject.layer = vehicleIgnoreLayer;
            }
        }

        protected override void OnWheelBroke(WheelData wd)
        {
            base.OnWheelBroke(wd);

            var scale = new Vector3(0.01f, 0.01f, 0.01f);

            // Wheels are paired by index, 0 with 1 and 2 with 3; only when both of a pair are
            // broken are both colliders scaled to 0.01. For example, if wheel 3 breaks while wheel
            // 2 is already broken, both shrink.
            if (wd.Index == 0 || wd.Index == 1)
            {
                var wd2 = car.WheelData[wd.Index == 0 ? 1 : 0];

                if (wd2.IsBroken)
                {
                    wd.Collider.transform.localScale = scale;
                    wd2.Collider.transform.localScale = scale;
                }
            }
            else if (wd.Index == 2 || wd.Index == 3)
            {
                var wd2 = car.WheelData[wd.Index == 2 ? 3 : 2];

                if (wd2.IsBroken)
                {
                    wd.Collider.transform.localScale = scale;
                    wd2.Collider.transform.localScale = scale;
                }
            }
        }
    }
}
