/*
 * Full-screen test ad that pauses the game while it is shown and reports when it is done.
 * SfLibAdIntegrationEditor.showAd instantiates it and sets placement, integrator and the reward
 * fields. Start freezes Time.timeScale and Update keeps it frozen. OnGUI offers collect and skip
 * buttons that destroy the object, and OnDestroy then restores the time scale and calls
 * integrator.forwardShowDone.
 */
using UnityEngine;

/// <summary>
/// Test Integration ad display code
/// </summary>
public class TestAdUnit : MonoBehaviour
{
	public int virtualCurrency;
	public string uidVirtualGood;
	public int amount;
	public string placement;
	public SfLibAdIntegrationEditor integrator;

	/// <summary>
	/// The time scale that was in effect before the ad froze the game; OnDestroy puts it back.
	/// </summary>
	private float timeScaleSaved;

	/// <summary>
	/// called on start
	/// </summary>
	void Start()
	{
		DontDestroyOnLoad(gameObject);
		this.timeScaleSaved = UnityEngine.Time.timeScale;
		UnityEngine.Time.timeScale = 0.0f;
	}

	/// <summary>
	/// check if reward is given
	/// </summary>
	/// <returns></returns>
	bool isAwarded()
	{
		if (virtualCurrency > 0)
			return true;
		if (uidVirtualGood != null && amount > 0)
			return true;
		return false; 
	}


	/// <summary>
	/// called on destroy. restore everything
	/// </summary>
	void OnDestroy()
	{
		UnityEngine.Time.timeScale = timeScaleSaved;


		// integrator must be set before the object is destroyed, or this call throws.
		integrator.forwardShowDone(placement);
	}


	/// <summary>
	/// reset time scale of unity
	/// </summary>
	void Update()
	{
		if ( UnityEngine.Time.timeScale != 0)
		{
			// If other code changes the time scale while the ad is up, that new value becomes the
			// one restored later, and the game is frozen again.
			this.timeScaleSaved = UnityEngine.Time.timeScale;
			UnityEngine.Time.timeScale = 0.0f;
		}
	}

	/// <summary>
	/// draw and render 
	/// </summary>
	void OnGUI()
	{
		GUI.Box(new Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height), "Test Ad" + (isAwarded() ? " (Rewarded)" : string.Empty));
		// Each button is 200x200. On a 1920x1080 screen h is 440 and w is 860, which centres the
		// lone skip button; w1 is 760 and w2 is 960, which put the two buttons side by side around
		// the centre.
		int h = UnityEngine.Screen.height / 2 - 100;
		int w = UnityEngine.Screen.width / 2 - 100;
		int w1 = UnityEngine.Screen.width / 2 - 200;
		int w2 = UnityEngine.Screen.width / 2;
		
		if (isAwarded())
		{
			if (GUI.Button(new Rect(w1, h, 200, 200),"Collect reward"))
			{
				Debug.Log("TS: "+UnityEngine.Time.timeScale);

		        this.giveReward();
				UnityEngine.Object.Destroy(gameObject);
			}
			if (GUI.Button(new Rect(w2, h, 200, 200),"Skip Ad"))
			{
				Debug.Log("TS: "+UnityEngine.Time.timeScale);
				UnityEngine.Object.Destroy(gameObject);				
			}
		}
		else
		{
			if (GUI.Button(new Rect(w, h, 200, 200),"Skip Ad"))
			{
				UnityEngine.Object.Destroy(gameObject);				
			}
		}
	}

	void giveReward()
	{
		// When both a virtual good and virtual currency are set, only the virtual good is given.
		if ( uidVirtualGood != null && amount > 0 )
		{
			giveVGReward(uidVirtualGood,amount);
		}
		else if ( virtualCurrency > 0 )
		{
			giveVCReward(virtualCurrency);
		}
	}
	private void giveVCReward(int amount)
	{
		Sparrow sparrow = Sparrow.GetInstance ();

		if (sparrow != null) {
			sparrow.VcReward (amount, "ad/editor");
		}
	}

	private void giveVGReward(string uid, int amount)
	{
		Debug.Log("Giving award "+uid+", "+amount);
		Sparrow sparrow = Sparrow.GetInstance ();
		
		if (sparrow != null) {
			sparrow.VgReward (uid, amount, "ad/editor");
		}
	}
}
