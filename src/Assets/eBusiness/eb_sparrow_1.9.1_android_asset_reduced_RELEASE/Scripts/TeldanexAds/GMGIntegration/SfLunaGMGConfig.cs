/*
 * Registers an SfAdIntegrationLunaGMG named gmg with the link from config key sf_gmg_link. If
 * switched off or the link is empty, it destroys its object instead.
 */
using UnityEngine;

public class SfLunaGMGConfig : MonoBehaviour
{
	// to be set in Inspector
	public bool switchedOn = true;
	
	private const string _integrationName = "gmg";
	
	private SfAdIntegrationLunaGMG _integration;
	
	public static string IntegrationName
	{
		get { return _integrationName; }
	}
	
	private void SfStart()
	{
		string URL = SfLibUserData.GetConfig("sf_gmg_link", string.Empty);
		
		// integration not actived or no mapping
		if(!switchedOn || URL.Equals(string.Empty))
		{
			Destroy(this.gameObject);
		}
		else
		{
			_integration = new SfAdIntegrationLunaGMG();
			_integration._linkURL = URL;
			SfLibAdPlacementManager.addAdIntegration(_integrationName, _integration);
		}
	}
}
