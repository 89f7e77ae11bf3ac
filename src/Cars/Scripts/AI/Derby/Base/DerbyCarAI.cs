/*
 * Derby AI base: Awake finds the AdvancedCar and creates a state machine owned by this AI, Start
 * hooks the car's damage and collision events, and each FixedUpdate runs UpdateAI, which steps the
 * state machine. Target is the shared state: the distance, behind and angle properties,
 * DriveToTarget's steering, the obstacle rays (which skip it) and OnTargetHit all read it, and
 * each treats a null Target as nothing to do. turnAction carries the chosen way of turning round
 * from one DriveToTarget call to the next.
 */
using System;
using System.Linq;
using AwesomeEngine.Props.Vehicles.BaseVehicle;
using AwesomeEngine.Props.Vehicles.BaseVehicle.Components;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using AwesomeEngine.Tools.StateMachine;
using RenviRel.AI.Agents.Base;
using RenviRel.AI.Profiles;
using RenviRel.Cars.DerbyCar;
using UnityEngine;

namespace RenviRel.AI.Agents.Derby.Base {
    /// <summary>
    /// Base of the derby AIs: drives its car towards Target through a state machine that runs each fixed step.
    /// </summary>
    public class DerbyCarAI : MonoBehaviour {
        /// <summary>
        /// Length of each obstacle ray, in world units.
        /// </summary>
        private const float avoidanceDistance = 10;
        /// <summary>
        /// Sideways offset of the two outer rays from the centre ray when useAvoidanceCapsule is
        /// set.
        /// </summary>
        private const float avoidanceCapsuleRadius = 1;

        protected AdvancedCar advancedCar;
        protected bool useAvoidanceCapsule = true;
        /// <summary>
        /// Kept between DriveToTarget calls so that a turn, once chosen, is not redrawn each step
        /// while the target stays behind.
        /// </summary>
        protected ReverseTurnAction turnAction;

        public event Action<Car> OnTargetHit;

        public DerbyCar Car { get; private set; }
        public DriverProfile DriverProfile { get; private set; }
        public StateMachine<DerbyCarAI> StateMachine { get; private set; }
        public Transform Target { get; set; }

        public float DistanceToTarget {
            // Zero when there is no target.
            get { return Target != null ? Vector3.Distance(transform.position, Target.position) : 0; }
        }

        public bool IsTargetBehind {
            // A negative local z means the target lies behind the plane through the car's position
            // facing its forward axis.
            get { return Target != null && transform.InverseTransformPoint(Target.position).z < 0; }
        }

        public float AcuteAngleTowardsTarget {
            get {
                if (Target == null) {
                    return 0;
                }

                Vector3 local = transform.InverseTransformPoint(Target.position);
                // Degrees from the car's forward axis: local (1, 0, -1) gives 135, which the
                // return folds to 180 - 135 = 45.
                float angle = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;

                // positive to the right; a target behind is measured from the rear
                return Mathf.Abs(angle) > 90 ? Mathf.Sign(angle) * (180 - Mathf.Abs(angle)) : angle;
            }
        }

        protected virtual void Awake() {
            advancedCar = GetComponent<AdvancedCar>();
            // Null when the AdvancedCar is not a DerbyCar.
            Car = advancedCar as DerbyCar;
            StateMachine = new StateMachine<DerbyCarAI>(this);
        }

        protected virtual void Start() {
            advancedCar.VehicleDamage.OnDamagedByVehicle += OnDamagedByVehicle;
            advancedCar.OnCollision += OnCarCollision;
        }

        private void FixedUpdate() {
            UpdateAI();
        }

        /// <summary>
        /// Overrides that add work per fixed step call this base to keep the state machine running.
        /// </summary>
        protected virtual void UpdateAI() {
            StateMachine.Update();
        }

        /// <summary>The car takes its driver's name (the rankings show the cars' names).</summary>
        public void SetDriverProfile(DriverProfile profile) {
            DriverProfile = profile;
            name = profile.Name;

            var visuals = advancedCar.VehicleVisuals;
            if (profile.SkinBody != null) {
                visuals.SetBodySkin(profile.SkinBody);
            }
            if (profile.SkinWheels != null) {
                visuals.SetWheelSkin(profile.SkinWheels);
            }
            if (profile.SkinDriver != null) {
                visuals.SetDriverSkin(profile.SkinDriver);
            }
        }

        public virtual void SetDifficulty(float normalizedDifficulty) {
        }

        public virtual void DriveToTarget() {
            if (Target == null) {
                return;
            }

            float motorInput = 1;
            float steerAngle = AcuteAngleTowardsTarget;

            if (IsTargetBehind) {
                if (turnAction == ReverseTurnAction.None) {
                    // Range(0, 2) on ints yields 0 or 1, so each way of turning is picked half the
                    // time.
                    turnAction = UnityEngine.Random.Range(0, 2) == 0 ? ReverseTurnAction.WideTurn : ReverseTurnAction.Turn180;
                }

                if (turnAction == ReverseTurnAction.Turn180) {
                    // Backs up with the steering mirrored: a target behind on the right (angle 45)
                    // gives a steer of -45.
                    motorInput = -1;
                    steerAngle *= -1;
                }
                else {
                    // Drives forward at full lock towards the target's side; Mathf.Sign(0) is 1,
                    // so a target dead behind turns the car right.
                    steerAngle = Car.MaxSteeringAngle * Mathf.Sign(steerAngle);
                }
            }
            else {
                // Clearing the choice makes the next time the target falls behind draw a fresh
                // one.
                turnAction = ReverseTurnAction.None;
            }

            Car.MotorInput = motorInput;
            Car.BrakeInput = 0;
            Car.SteerInputAngle = steerAngle;
        }

        public bool IsObjectInWay() {
            RaycastHit hit;
            return IsObjectInWay(out hit);
        }

        public bool IsObjectInWay(out RaycastHit hit) {
            hit = new RaycastHit();
            bool found = false;
            // Three parallel rays with the capsule (offsets of -1, 0 and +1 radius), otherwise the
            // centre ray alone.
            int sideRays = useAvoidanceCapsule ? 1 : 0;

            for (int i = -sideRays; i <= sideRays; i++) {
                Vector3 origin = transform.position + Vector3.up * 0.5f + transform.right * (i * avoidanceCapsuleRadius);
                // RaycastAll returns hits in no set order, so they are sorted to make the first
                // accepted hit the nearest on this ray.
                foreach (RaycastHit rayHit in Physics.RaycastAll(origin, transform.forward, avoidanceDistance).OrderBy(h => h.distance)) {
                    // The car's own colliders and the target's are not counted as obstacles.
                    if (rayHit.transform.IsChildOf(transform) || (Target != null && rayHit.transform.IsChildOf(Target))) {
                        continue;
                    }

                    // found guards the first take, because the empty hit's distance is 0; later
                    // rays only replace it with a nearer hit.
                    if (!found || rayHit.distance < hit.distance) {
                        hit = rayHit;
                        found = true;
                    }
                    break;
                }
            }

            return found;
        }

        protected virtual void OnDamagedByVehicle(DamageInformation damageInformation) {
        }

        private void OnCarCollision(Vehicle vehicle, Collision collision) {
            // Fires only when the collided transform is Target itself, not one of its children;
            // the argument is null if Target carries no Car.
            if (OnTargetHit != null && Target != null && collision.transform == Target) {
                OnTargetHit(collision.transform.GetComponent<Car>());
            }
        }
    }
}
