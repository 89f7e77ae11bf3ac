using System.Collections.Generic;
using UnityEngine;
using AwesomeEngine.Audio;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Gameplay.Mission;
using AwesomeEngine.Gui.Hud;
using AwesomeEngine.Props.Vehicles.BaseVehicle;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Components;
using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using RenviRel.Cars.DerbyCar;
using RenviRel.Gameplay.GameModes.Derby;
using RenviRel.Gameplay.Missions;
using RenviRel.Gui.Hud.Parts;
using RenviRel.Management;
using RenviRel.World;

namespace RenviRel.Gameplay.GameModes
{
	public abstract class OcGameMode : GameMode
	{
        protected abstract string GetKeyPrefix();
		private const float PropDisposalTime = 1f;
		private HashSet<GameObject> disposingProps = new HashSet<GameObject>();
		private Dictionary<GameObject, float> propDisposalTimes = new Dictionary<GameObject, float>();
		private float targetDamageBarProgress;
		protected int propLayer;
		protected int vehicleLayer;

		protected MessageHudPart hudMsg;
		protected ArrowHudPart hudArrow;
		protected CarHudPart hudCar;


		/// <summary>
		/// The player car used in this game mode.
		/// </summary>
		public DerbyCar PlayerCar { get; protected set; }

		public string PlayerPrefsKeyBest
		{
			get
			{
				// For example "DERBY_RACE" with medium difficulty gives
				// "DERBY_RACEMediumDifficultyBest".
				return GetKeyPrefix() + GetDifficultyKey() + "Best";
			}
		}

		public string PlayerPrefsKeyLast
		{
			get
			{
				return GetKeyPrefix() + GetDifficultyKey() + "Last";
			}
		}

        protected override void AwakeGameMode()
		{
			base.AwakeGameMode();

			// NameToLayer returns -1 for a missing layer, which no object has, so no props would
			// be cleaned up.
			this.propLayer = LayerMask.NameToLayer("Props");
			this.vehicleLayer = LayerMask.NameToLayer("Vehicles");

			HudManager.Instance.SetHudEnabled(false);

			this.hudMsg = HudManager.GetHudPart<MessageHudPart>();
			this.hudArrow = HudManager.GetHudPart<ArrowHudPart>();
			this.hudCar = HudManager.GetHudPart<CarHudPart>();
		}

		protected OcPlayer SpawnPlayer()
		{
			return SpawnPlayer(false);
		}

		protected virtual OcPlayer SpawnPlayer(bool spawnCar)
		{
			var unityWorld = WorldManager.Instance;
			var player = unityWorld.AddPlayer<OcPlayer>();

            if(spawnCar)
			    SpawnPlayerCar();
			return player;
		}

        protected virtual AdvancedCar SpawnPlayerCar()
		{
			// Spawn garage car
			var garageManager = Manager<GarageManager>.Instance;
			var car = garageManager.SpawnPlayerCar(GetAndClaimFreeSpawnPoint());
			// PlayerCar is null unless the garage car is a DerbyCar, and the next line requires
			// it.
			PlayerCar = car as DerbyCar;

			// Activate camera
			PlayerCar.CarCameras.ActivateCamera();

			// Assign player controller to car
			var worldManager = WorldManager.Instance;
			worldManager.MainPlayer.Controllable = car;

			// Apply FOV to car
			var cam = Camera.main;
			var fovTuner = cam.GetComponent<FovTuner>();
			fovTuner.target = car.transform;

			// Listen for collisions
			car.OnCollision += CleanupProp;
			return car;
		}

		private void CleanupProp(Vehicle vehicle, Collision collision)
		{
			if (collision.contacts.Length == 0)
				return;

			for (byte i = 0; i < collision.contacts.Length; i++)
			{
				var contact = collision.contacts[i];
				var obj = contact.otherCollider.gameObject;

				// A prop that is already scheduled gets no second timer or sound, even when it is
				// hit again or through several contacts.
				if (disposingProps.Contains(obj))
					continue;

				if (obj.layer == propLayer)
				{
					// Clean up prop
					this.disposingProps.Add(obj);
					// The prop is destroyed once its timer reaches PropDisposalTime, one second of
					// accumulated frame time.
					this.propDisposalTimes[obj] = 0f;

					// Play random sound
					var effectManager = Manager<EffectManager>.Instance;
					var audioManager = Manager<AudioManager>.Instance;
					
					var source = audioManager.PlayAudioOnChannel(effectManager.PropHitSound);
					// The pitch is varied between 0.8 and 1.1 so repeated hits don't sound
					// identical.
					source.pitch = UnityEngine.Random.Range(.8f, 1.1f);
				}
			}
		}


		protected override void UpdateGameMode()
		{
			this.UpdateCleanupProps();
			this.UpdateWaypoint();
		}

		private void UpdateCleanupProps()
		{
			if (this.disposingProps.Count == 0)
				return;

			// Removal waits until after the loop, because changing a HashSet while enumerating it
			// throws.
			List<GameObject> cleanedUp = null;
			foreach (var prop in this.disposingProps)
			{
				this.propDisposalTimes[prop] += Time.deltaTime;
				var time = this.propDisposalTimes[prop];

				if (time >= PropDisposalTime)
				{
					// Dispose
					if (cleanedUp == null)
						cleanedUp = new List<GameObject>();

					cleanedUp.Add(prop);
				}
			}

			if (cleanedUp != null)
			{
				for (byte i = 0; i < cleanedUp.Count; i++)
				{
					var prop = cleanedUp[i];
					this.disposingProps.Remove(prop);
					this.propDisposalTimes.Remove(prop);

					// Create effect
					var effectManager = Manager<EffectManager>.Instance;
					// The effect is parented to the game mode, so it does not depend on the prop
					// being destroyed below.
					var effect = (ParticleSystem)Instantiate(effectManager.WoodBreakEffect, prop.transform.position, Quaternion.identity);
					effect.transform.parent = this.transform;
					Destroy(prop);

					// Play random sound
					var audioManager = Manager<AudioManager>.Instance;
					// The integer Range excludes its upper bound, so any index from 0 to Count - 1
					// can be picked.
					var idx = UnityEngine.Random.Range(0, effectManager.WoodBreakingSounds.Count);
					var sound = effectManager.WoodBreakingSounds[idx];
					audioManager.Play(sound);
				}
			}
		}

        // HACK: Some game modes have a suffix depending on the used difficulty,
        // sometimes the mission has a suffix, sometimes it is a missing key.
        string GetDifficultyKey () {
            var m = MissionManager.Mission;
            var diff = m.Difficulty;

            // Any difficulty outside the three handled cases yields this value in the key.
            var s = "UnknownDifficulty";

            switch (diff) {
            case Difficulty.Easy:
                s = "LowDifficulty";
                break;
            case Difficulty.Medium:
                s = "MediumDifficulty";
                break;
            case Difficulty.Hard:
                s = "HardDifficulty";
                break;
            }

            return s;

        }

        /* ==================================
         * === WAYPOINT RELATED LOGIC START
         * ================================== */

        /// <summary>
        /// The root of the transforms containing the waypoints.
        /// </summary>
        protected Transform waypoints;

        /// <summary>
        /// The max distance the player must be from a waypoint
        /// in order for the hud arrow to switch to the next one.
        /// </summary>
        protected float waypointDistance = 30;

        /// <summary>
        /// When the player reaches this distance of a waypoint,
        /// the game mode will start pointing at the next waypoint.
        /// </summary>
        protected float waypointPointNextDistance = 70;

        protected int currentWaypointIndex;

        protected Transform CurrentWaypoint { get { return GetWaypoint(currentWaypointIndex); } }
        protected Transform NextWaypoint { get { return GetWaypoint(currentWaypointIndex + 1); } }
		/// <summary>
		/// Whether the game mode has reached the last waypoints in the linked list of waypoints.
		/// </summary>
		public bool HasReachedLastWaypoint { get { return this.currentWaypointIndex == this.waypoints.childCount - 1; } }



        /// <summary>
        /// Sets the waypoints root transform.
        /// </summary>
        /// <param name="waypointsRoot">The root waypoint transform.</param>
        protected void SetWaypoints(Transform waypointsRoot)
        {
            waypoints = waypointsRoot;
            // Restarts at the first child and announces it if the root has any children.
            currentWaypointIndex = 0;

            if (CurrentWaypoint != null)
                OnNewWaypoint(CurrentWaypoint);
        }

        private void UpdateWaypoint()
        {
            // Check if waypoints are defined
            if (waypoints == null || CurrentWaypoint == null) return;

            var distance = Vector3.Distance(PlayerCar.transform.position, CurrentWaypoint.position);

            // Point to other
            if (distance < waypointPointNextDistance)
                PointToNextWaypoint();
            // Point current
            else
                PointToCurrentWaypoint();

            // Check if player past waypoint
            if (distance < waypointDistance)
            {
                // Next
                if ((currentWaypointIndex += 1) < waypoints.childCount)
                    OnNewWaypoint(CurrentWaypoint);
                // Depleted
                else
                    OnWaypointsDepleted();
            }
        }

        /// <summary>
        /// Points the pointer to the specified waypoint.
        /// </summary>
        /// <param name="waypoint">The waypoint.</param>
        protected virtual void PointToWaypoint(Transform waypoint)
        {
            hudArrow.Pointer.target = waypoint;
        }

        /// <summary>
        /// Points the pointer to the nextwaypoint.
        /// </summary>
        protected virtual void PointToNextWaypoint()
        {
            // On the last waypoint there is no next one, so the arrow keeps its previous target.
            if (NextWaypoint != null)
                PointToWaypoint(NextWaypoint);
        }
        /// <summary>
        /// Points the pointer to the current waypoint.
        /// </summary>
        protected virtual void PointToCurrentWaypoint()
        {
            PointToWaypoint(CurrentWaypoint);
        }

        public Transform GetWaypoint(int index)
        {
            // No waypoints defined
            if (waypoints == null) return null;

            // An index past the last child gives null, which callers treat as no waypoint.
            return index <= waypoints.childCount - 1 ? waypoints.GetChild(index) : null;
        }


        /// <summary>
        /// Called when a new waypoint is reached.
        /// </summary>
        protected virtual void OnNewWaypoint(Transform waypoint)
        {
        }

        /// <summary>
        /// Called when all waypoints of the waypoint tree depleted.
        /// </summary>
        protected virtual void OnWaypointsDepleted()
        {
        }
    }
}
