// Stand-in for AwesomeEngine's base vehicle: its damage (health, parts, wreck) and visuals components; a collision
// the host delivers (OnCollisionEnter) turns into damage from the impact speed.
using System;
using System.Collections.Generic;
using AwesomeEngine.Gameplay;
using AwesomeEngine.Props.Vehicles.BaseVehicle.Components;
using AwesomeEngine.Props.Vehicles.BaseVehicle.Parts;
using AwesomeEngine.Tools.BoxColliderSplitter;
using UnityEngine;

namespace AwesomeEngine.Props.Vehicles.BaseVehicle
{
    public class Vehicle : Controllable
    {
        public string ID;
        /// <summary>The centre of mass, also what cameras look at.</summary>
        public Transform COM;

        public event Action<Vehicle, Collision> OnCollision;

        public VehicleDamage VehicleDamage { get; private set; }
        public VehicleVisuals VehicleVisuals { get; private set; }
        public VehicleAudio VehicleAudio { get; private set; }

        protected virtual void Awake()
        {
            VehicleAudio = new VehicleAudio(this);
            AssignVehicleComponents();
            ResetCenterOfMass();
            if (VehicleDamage != null)
                VehicleDamage.SetVehicle(this);
            if (VehicleVisuals != null)
                VehicleVisuals.SetVehicle(this);
        }

        protected virtual void AssignVehicleComponents()
        {
            VehicleDamage = GetComponentInChildren<VehicleDamage>();
            VehicleVisuals = GetComponentInChildren<VehicleVisuals>();
        }

        protected virtual void Start() { }

        public void ResetCenterOfMass()
        {
            if (COM != null && rigidbody != null)
                rigidbody.centerOfMass = COM.localPosition;
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (OnCollision != null)
                OnCollision(this, collision);
            if (VehicleDamage != null)
                VehicleDamage.TakeCollision(collision);
        }
    }
}

namespace AwesomeEngine.Props.Vehicles.BaseVehicle.Components
{
    public class DamageInformation
    {
        public Vehicle Inflicter;
        public Vehicle Receiver;
        public float Damage;
        public Collision Collision;
        /// <summary>The receiver's collider section nearest the hit.</summary>
        public BoxColliderSection BoxColliderSection;
    }

    public abstract class VehicleComponent : MonoBehaviour
    {
        public Vehicle Vehicle { get; private set; }

        internal void SetVehicle(Vehicle vehicle)
        {
            Vehicle = vehicle;
            OnVehicleSet();
        }

        protected virtual void OnVehicleSet() { }
    }

    public class VehicleVisuals : VehicleComponent { }

    /// <summary>The vehicle's sounds: its AudioSources.</summary>
    public class VehicleAudio
    {
        private readonly Vehicle vehicle;

        public VehicleAudio(Vehicle vehicle)
        {
            this.vehicle = vehicle;
        }

        public void SetAudioEnabled(bool enabled)
        {
            foreach (AudioSource source in vehicle.GetComponentsInChildren<AudioSource>(true))
                source.enabled = enabled;
        }
    }

    /// <summary>Health, parts and wreck of a vehicle. A hit costs its impact speed (m/s) times the other vehicle's
    /// AttackDamageMultiplier; the part hit (a wheel, say) takes it too.</summary>
    public class VehicleDamage : VehicleComponent
    {
        public float MaxHealth = 100f;
        public float AttackDamageMultiplier = 1f;
        public bool IsInvincible;

        public event Action<DamageInformation> OnBroken;
        public event Action<DamageInformation> OnDamagedByVehicle;
        public event Action<DamageInformation> OnVehicleContact;

        protected readonly List<VehiclePart> parts = new List<VehiclePart>();
        private float health;
        private DamageInformation currentDamage;

        public float Health
        {
            get { return health; }
            set { SetHealth(value); }
        }

        public bool IsBroken { get; private set; }

        protected override void OnVehicleSet()
        {
            health = MaxHealth;
            parts.AddRange(GetComponentsInChildren<VehiclePart>(true));
        }

        private void Start()
        {
            ResetHealth();
        }

        public void ResetHealth()
        {
            IsBroken = false;
            health = MaxHealth;
        }

        public virtual void SetHealth(float health)
        {
            this.health = Mathf.Clamp(health, 0f, MaxHealth);
            if (this.health <= 0f)
                Break(currentDamage ?? new DamageInformation { Receiver = Vehicle });
        }

        public void Break()
        {
            Break(new DamageInformation { Receiver = Vehicle });
        }

        public void Break(DamageInformation damageInformation)
        {
            if (IsBroken)
                return;
            IsBroken = true;
            health = 0f;
            if (OnBroken != null)
                OnBroken(damageInformation);
        }

        internal void TakeCollision(Collision collision)
        {
            if (IsBroken)
                return;

            Vehicle other = collision.collider != null ? collision.collider.GetComponentInParent<Vehicle>() : null;
            Vector3 point = collision.contacts != null && collision.contacts.Length > 0 ? collision.contacts[0].point : transform.position;
            DamageInformation info = new DamageInformation
            {
                Inflicter = other,
                Receiver = Vehicle,
                Collision = collision,
                Damage = collision.relativeVelocity.magnitude * (other != null && other.VehicleDamage != null ? other.VehicleDamage.AttackDamageMultiplier : 1f),
                BoxColliderSection = Nearest(Vehicle.GetComponentsInChildren<BoxColliderSection>(), point)
            };

            if (other != null && OnVehicleContact != null)
                OnVehicleContact(info);
            if (IsInvincible || info.Damage <= 0f)
                return;

            Collider hit = collision.contacts != null && collision.contacts.Length > 0 ? collision.contacts[0].thisCollider : null;
            VehiclePart part = hit != null ? hit.GetComponentInParent<VehiclePart>() : null;
            if (part != null && !part.IsBroken && parts.Contains(part) && (part.Health -= info.Damage) <= 0f)
                BreakPart(part);

            currentDamage = info;
            SetHealth(health - info.Damage);
            currentDamage = null;

            if (other != null && OnDamagedByVehicle != null)
                OnDamagedByVehicle(info);
        }

        private static T Nearest<T>(T[] components, Vector3 point) where T : Component
        {
            T nearest = null;
            float nearestDistance = float.MaxValue;
            foreach (T c in components)
            {
                Collider col = c.GetComponent<Collider>();
                float distance = ((col != null ? col.bounds.center : c.transform.position) - point).sqrMagnitude;
                if (distance < nearestDistance)
                {
                    nearest = c;
                    nearestDistance = distance;
                }
            }
            return nearest;
        }

        /// <summary>Makes the vehicle's pieces parts (AddPart); the base vehicle has none.</summary>
        public virtual void ConfigureParts() { }

        public void AddPart(Transform part, bool jointed, bool detachOnBreak)
        {
            AddPart(part, 10f, jointed, detachOnBreak);
        }

        /// <summary>Makes the transform a part with that health; a broken part falls off (detachOnBreak) or is destroyed.</summary>
        public void AddPart(Transform part, float health, bool jointed, bool detachOnBreak)
        {
            if (part == null)
                return;
            VehiclePart vehiclePart = part.GetComponent<VehiclePart>() ?? part.gameObject.AddComponent<VehiclePart>();
            vehiclePart.Health = health;
            vehiclePart.DetachOnBreak = detachOnBreak;
            if (!parts.Contains(vehiclePart))
                parts.Add(vehiclePart);
        }

        protected virtual void BreakPart(VehiclePart part)
        {
            part.IsBroken = true;
            OnPartBroke(part, !part.DetachOnBreak);
        }

        public void BreakAllParts()
        {
            foreach (VehiclePart part in parts.ToArray())
            {
                if (part != null && !part.IsBroken && !(part is Cars.WheelPart))
                    BreakPart(part);
            }
        }

        public virtual void OnPartBroke(VehiclePart part, bool autoDestroy)
        {
            if (autoDestroy)
                Destroy(part.gameObject);
            else
                part.transform.parent = null;
        }
    }
}

namespace AwesomeEngine.Props.Vehicles.BaseVehicle.Parts
{
    /// <summary>A piece of a vehicle that breaks off when its health runs out.</summary>
    public class VehiclePart : MonoBehaviour
    {
        public float Health = 10f;
        public bool DetachOnBreak;

        public bool IsBroken { get; internal set; }
    }

    /// <summary>Where the hinge of a door part goes once the parts are configured.</summary>
    public class HingePlaceholder : MonoBehaviour
    {
        public Vector3 Anchor;
        public Vector3 Axis = Vector3.up;
        public HingeLimits Limits;
        public bool UseLimits;

        [Serializable]
        public struct HingeLimits
        {
            public float Min;
            public float Max;

            public JointLimits ToJointLimits()
            {
                JointLimits limits = new JointLimits();
                limits.min = Min;
                limits.max = Max;
                return limits;
            }
        }
    }
}
