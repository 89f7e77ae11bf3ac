using UnityEngine;

public class SfLunaPromoConfig : MonoBehaviour
{
	// to be set in Inspector
	public bool switchedOn = true;
	
	private const string _integrationName = "lunapromo";
	
	private SfAdIntegrationLunaPromo _integration;
	
	public static string IntegrationName
	{
		get { return _integrationName; }
	}
	
	/// <summary>
	/// Registers the promo integration unless it is switched off in the Inspector.
	/// </summary>
	private void SfStart()
	{
		// integration not actived or no mapping
		if(!switchedOn)
		{
			Destroy(this.gameObject);
		}
		else
		{
			_integration = new SfAdIntegrationLunaPromo();
			SfLibAdPlacementManager.addAdIntegration(_integrationName, _integration);
		}
	}
}
