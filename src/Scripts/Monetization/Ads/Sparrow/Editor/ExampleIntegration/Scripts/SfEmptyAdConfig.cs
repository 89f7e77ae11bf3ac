using UnityEngine;

/// <summary>
/// Test Integration code
/// </summary>
public class SfEmptyAdConfig : MonoBehaviour
{

	private string _integrationName = "empty";


	/// <summary>
    /// called on awake
    /// </summary>
	private void SfStart()
    {
        // Registered with no switchedOn or config check.
        SfLibAdPlacementManager.addAdIntegration(_integrationName, new SfLibAdIntegrationEmptyAd());
    }
}
