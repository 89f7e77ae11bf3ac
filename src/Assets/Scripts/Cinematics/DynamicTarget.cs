/*
 * Wraps a serialized GameObject reference. If that object carries an ObjectFinder, the wrapper
 * resolves to whatever the finder locates in the scene instead of to the object itself. The finder
 * is looked up once and remembered, but the resolved object is fetched again on every access.
 * Equality compares the resolved objects, and a null DynamicTarget equals one whose target
 * resolves to nothing.
 */
using System;
using UnityEngine;

namespace RenviRel.Cinematics
{
	[Serializable]
	public class DynamicTarget
	{
		[SerializeField]
		private GameObject target;
		
		/// <summary>
		/// Set after the first lookup so GetComponent is not repeated, even when no finder exists.
		/// </summary>
		private bool checkedForFinder;
		private ObjectFinder objectFinder;
		
		public GameObject GameObject {
			get {
				return GetGameObject();
			}
		}
		
		public Transform Transform {
			get {
				return GameObject != null ? GameObject.transform : null;
			}
		}
		
		private GameObject GetGameObject() {
			if (target == null) {
				return null;
			}
			
			if (!checkedForFinder) {
				objectFinder = target.GetComponent<ObjectFinder>();
				checkedForFinder = true;
			}
			
			if (objectFinder != null) {
				return objectFinder.FindTarget();
			} else {
				return target;
			}
		}
		
		public override bool Equals(object obj) {
			DynamicTarget dynamicObject = obj as DynamicTarget;
	        if (dynamicObject == null)
	            return false;
	        else
	            return this == dynamicObject;
		}
		
		public bool Equals(DynamicTarget p) {
	        return this == p;
	    }

	    /// <summary>
	    /// The hash follows the resolved object so it agrees with ==; it changes if the finder
	    /// resolves to a different object.
	    /// </summary>
	    public override int GetHashCode() {
	        return GameObject != null ? GameObject.GetHashCode() : 0;
	    }
		
		public T GetComponent<T>() where T : Component {
			if (GameObject == null) {
				return null;
			}
			
			return GameObject.GetComponent<T>();
		}
		
		public static bool operator ==(DynamicTarget a, DynamicTarget b) {
			// A missing side equals a wrapper that resolves to nothing, e.g. a DynamicTarget with
			// no target == null is true.
			if ((object)a != null && (object)b == null) {
				return a.GameObject == null;
			} else if ((object)b != null && (object)a == null) {
				return b.GameObject == null;
			} else if ((object)a == null && (object)b == null) {
				return true;
			} else {
				return a.GameObject == b.GameObject;
			}
		}
	    
	    public static bool operator !=(DynamicTarget a, DynamicTarget b) {
			return !(a == b);
		}
	}
}
