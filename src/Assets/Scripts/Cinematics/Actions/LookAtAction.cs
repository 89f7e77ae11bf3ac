using System.Collections;
using UnityEngine;

namespace RenviRel.Cinematics.Actions
{
	/// <summary>
	/// A camera shot: for a while the main camera looks at the target from an offset in the target's space.
	/// </summary>
	public class LookAtAction : Action
	{
		public DynamicTarget Target;
		
		public Vector3 Offset = new Vector3(0f, 3f, 8f);
		
		public float Duration = 1.5f;
		
		public override IEnumerator Play() {
			for (float time = 0f; time < Duration; time += Time.deltaTime) {
				Transform target = Target.Transform;
				if (target != null) {
					Camera.main.transform.position = target.TransformPoint(Offset);
					Camera.main.transform.LookAt(target);
				}
				
				yield return null;
			}
		}
		
		public override void Skip() {
		}
	}
}
