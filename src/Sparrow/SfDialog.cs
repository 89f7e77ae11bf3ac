/*
 * Freezes game time while a dialog object exists and restores it when the object is destroyed.
 * Confirm and cancel broadcast a message to every scene hierarchy and then destroy the dialog, and
 * destroying it triggers the restore.
 */
using UnityEngine;

public class SfDialog : MonoBehaviour
{
	public bool freezeTime = true;
	private float currentTimescale;

	void Awake()
	{
		currentTimescale = Time.timeScale;
    }

	void OnDestroy()
	{
		if( freezeTime )
		{
			Time.timeScale = currentTimescale;
		}
	}

	void Update()
	{
		// Reapplied every frame so that other code cannot unfreeze time. Any nonzero scale set in
		// the meantime becomes the value restored later.
		if( freezeTime )
		{
			if( Time.timeScale != 0 )
			{
				currentTimescale = Time.timeScale;
			}
			Time.timeScale = 0;
		}
	}

	/// <summary>
	/// Hides the inherited BroadcastMessage and reaches each root object, which in turn reaches all
	/// of its descendants.
	/// </summary>
	void BroadcastMessage( string msg )
	{
		GameObject[] allGameObjects = (GameObject[]) FindObjectsOfType(typeof(GameObject));
		foreach (GameObject g in allGameObjects)
		{
			// The null test skips objects destroyed earlier, and the parent test stops children
			// from being messaged twice.
			if ( g && g.transform.parent == null)
			{
				g.gameObject.BroadcastMessage(msg, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public virtual void triggerOnSfDialogConfirm() 
	{
		Debug.Log("triggerOnSfDialogConfirm");
		BroadcastMessage("OnSfDialogConfirm");
		Destroy(gameObject);
	}
	
    public virtual void triggerOnSfDialogCancel()
	{
		Debug.Log("triggerOnSfDialogCancel");
		BroadcastMessage("OnSfDialogCancel");
		Destroy(gameObject);
	}
}
