/*
 * Sets its collider as a trigger and raises OnTriggerEntered when a qualifying collider enters.
 * With RestrictToPlayer on, only the main player's controllable rigidbody qualifies. After firing,
 * all subscribers are removed, and with AutoDestroy on the object is destroyed. Subclasses can
 * extend Awake and OnTriggered.
 */
using UnityEngine;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.World;

namespace RenviRel.Gameplay.Components
{
	[RequireComponent (typeof(BoxCollider))]
	/// <summary>
	/// Generic trigger which is called when one of its colliders trigger it.
	/// </summary>
	public class Trigger : MonoBehaviour
	{
		public delegate void TriggeredHandler(Trigger trigger);
		
		public bool AutoDestroy = true;
		public bool RestrictToPlayer = true;
		
		public event TriggeredHandler OnTriggerEntered;
		
		protected virtual void Awake() {
			collider.isTrigger = true;
		}
		
		void OnTriggerEnter(Collider collider) {
			if (RestrictToPlayer) {
				WorldManager worldManager = Manager<WorldManager>.Instance;
				Player player = worldManager.MainPlayer;
				// Colliders are matched by their attached rigidbody, so any collider on the
				// player's vehicle counts; with no player, controllable or rigidbody, nothing
				// fires.
				if (player == null || player.Controllable == null || player.Controllable.rigidbody == null || collider.attachedRigidbody != player.Controllable.rigidbody) {
					return;	
				}
			}
			
			OnTriggered(collider);
		}
		
		protected virtual void OnTriggered(Collider collider) {
			if (OnTriggerEntered != null) {
				OnTriggerEntered(this);
			}
			
			// Without AutoDestroy the trigger can fire again on later entries, but no handler
			// subscribed before this point is called.
			OnTriggerEntered = null;
			
			if (AutoDestroy) {
				Destroy(gameObject);
			}
		}
	}
}
