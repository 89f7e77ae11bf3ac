/*
 * Sends eventName to the Sparrow instance when the object starts, unless manuelTrack defers it to
 * an explicit Track call.
 */
using UnityEngine;

public class SfTrackEvent : MonoBehaviour
{
	public string eventName;
	public bool manuelTrack;

	void Start()
	{
		if (!manuelTrack)
		{
			Track();
		}
    }

	public void Track()
	{
		// Empty names are skipped, and so is the call when no Sparrow instance exists.
		if (eventName != null && eventName.Length > 0)
		{
			Sparrow sf = Sparrow.GetInstance();
			if (sf != null)
			{
				sf.TrackEvent(eventName);
			}
		}
	}
}
