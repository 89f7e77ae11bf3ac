/*
 * Widens the camera's field of view as the target's speed rises above kmhLowerLimit. It eases
 * toward the goal each frame and clamps the result between minimumFov and maximumFov.
 */
using UnityEngine;

public class FovTuner : MonoBehaviour {
	public Transform target;
	public float minimumFov = 60;
	public float maximumFov = 80;
	
	public float kmhLowerLimit = 75;
	public float fovPerKmh = 0.3f;
	
	public float lerpSpeed = 0.5f;
	
	void Update () {
		if (!target) {
			return;
		}
		
		float speed = GetSpeedKmh();
		float delta = speed - kmhLowerLimit;
		// At 125 km/h the goal is 60 + 50 * 0.3 = 75 degrees, approached by the fraction deltaTime
		// * lerpSpeed each frame; below 75 km/h the goal falls under minimumFov and the clamp
		// holds 60.
		float targetFov = Mathf.Lerp(camera.fieldOfView, minimumFov + delta * fovPerKmh, Time.deltaTime * lerpSpeed);
		camera.fieldOfView = Mathf.Clamp(targetFov, minimumFov, maximumFov);
	}
	
	private float GetSpeedMs() {
		// Only the forward and sideways components of the velocity count, so vertical motion is
		// ignored.
		Vector2 velocity = new Vector2(Vector3.Dot(target.rigidbody.velocity, target.transform.forward), Vector3.Dot(target.rigidbody.velocity, target.transform.right));
		return velocity.magnitude;
	}
	
	public float GetSpeedMph() {
		return GetSpeedMs() * 2.237f;
	}
	
	public float GetSpeedKmh() {
		return GetSpeedMs() * 3.6f;
	}
}
