using UnityEngine;

/// <summary>
/// Test Integration code
/// </summary>
public class SfEditorTestAds : MonoBehaviour
{
	/// <summary>
    /// Custom flag to disable the integration
    /// </summary>
    public bool switchedOn = true;

	private const string _integrationName = "editor";

	/// <summary>
    /// Virtual Currency Reward amount
    /// </summary>
	public int vcReward = 10;
	
	/// <summary>
    /// Prefab with the test ad view
    /// </summary>
	public Transform prefabTestAd;


	/// <summary>
    /// called on awake
    /// </summary>
	private void SfStart()
	{
		bool isDebuggingActive = false;

		// Registers only when a Sparrow instance exists and is in development mode; with no
		// instance the flag stays false and the object is destroyed.
		if ( Sparrow.GetInstance () != null)
		{
			isDebuggingActive = Sparrow.GetInstance().developmentMode;
		}

		if ( !switchedOn || !isDebuggingActive ) 
		{
			Destroy(gameObject);
			return;
		}
		SfLibAdPlacementManager.addAdIntegration(_integrationName, new SfLibAdIntegrationEditor(this));
	}

}
