using System.Collections;
using UnityEngine;

namespace RenviRel.Cinematics.Actions
{
	/// <summary>
	/// One thing a cutscene step does, e.g. moving the camera. The step plays its actions one after another.
	/// </summary>
	public abstract class Action : MonoBehaviour
	{
		public Step Step { get; set; }
		
		public abstract IEnumerator Play();
		
		public abstract void Skip();
		
		public virtual void Stop() {
		}
	}
}
