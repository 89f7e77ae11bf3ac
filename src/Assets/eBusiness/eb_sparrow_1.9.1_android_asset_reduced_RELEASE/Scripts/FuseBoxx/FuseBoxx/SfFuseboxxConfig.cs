/*
 * At start-up, reads remote config to decide whether the Fuse integrations are used. If they are,
 * config values replace the Inspector values for reward size, dialog texts and prompt mode. The
 * results are copied into public statics that SfLibAdIntegrationFuseboxx reads when it shows ads.
 * It then registers two integrations with SfLibAdPlacementManager and sets isFuseAPIReady.
 * Otherwise it destroys its own game object. The statics are only filled on the enabled path, so
 * until then readers see their initial values.
 */
using UnityEngine;

public class SfFuseboxxConfig : MonoBehaviour
{
	// public prefab variables
	public const string DefaultZone = "";
	
	// to be set in Inspector
	public int vcReward = 10;
	public string confirmVCTitle = "Earn ##vc-name##?";
	public string confirmVCDescription = "Would you like to watch a short video to earn ##amount## ##vc-name##?";
	public string confirmVGTitle = "Earn a reward?";
	public string confirmVGDescription = "Would you like to watch a short video to earn ##amount## ##vg-name##(s)?";
	public string confirmYes = "Yes";
	public string confirmNo = "No";
	public bool CustomPrompt = false;
	
	// private prefab variables
	private string _integrationName = "fuse";
	private string _integrationNamePrompt = "fuse-notify";
	
	// static variables
	public static int _vcReward = 10;
	public static string _confirmVCTitle;
	public static string _confirmVCDescription;
	public static string _confirmVGTitle;
	public static string _confirmVGDescription;
	public static string _confirmYes;
	public static string _confirmNo;
	public static bool _customPrompt = false;
	private static bool initSettingsDone = false;
	
	public static bool isFuseAPIReady = false;
	
	//					fuse specfic
	public FuseSDK FuseApi;
	
	private void SfStart()
	{
		// no initSettingsDone here because this can be added to other scene as well without class being destroyed
		// and CF can switch off fuse while play later
		bool dontUseFuseboxx = false;
		
		// Any non-empty value of sf-fuse-enabled switches the feature on; the empty default keeps
		// it off.
		if(!dontUseFuseboxx && SfLibUserData.GetConfig("sf-fuse-enabled", string.Empty).Length > 0)
		{
			vcReward = SfLibUserData.GetConfigInt("sf-fuse-reward", vcReward);
			confirmVCTitle = SfLibUserData.GetConfig("sf-fuse-vctitle", confirmVCTitle);
			confirmVCDescription = SfLibUserData.GetConfig("sf-fuse-vcdescr", confirmVCDescription);
			confirmVGTitle = SfLibUserData.GetConfig("sf-fuse-vgtitle", confirmVGTitle);
			confirmVGDescription = SfLibUserData.GetConfig("sf-fuse-vgdescr", confirmVGDescription);
			
			confirmYes = SfLibUserData.GetConfig("sf-fuse-confirm", confirmYes);
			confirmNo = SfLibUserData.GetConfig("sf-fuse-cancel", confirmNo);
			
			// Config value 1 turns the custom prompt on and any other number turns it off. The
			// default comes from the Inspector flag, so without a config entry the Inspector
			// setting stands.
			CustomPrompt = SfLibUserData.GetConfigInt("sf_fuse_prompt", (CustomPrompt?1:0)) == 1;
			
			// Copied to statics so code without a reference to this component, such as the Fuse ad
			// integration, can read the resolved values.
			_vcReward = vcReward;
			_confirmVCTitle = confirmVCTitle;
			_confirmVCDescription = confirmVCDescription;
			_confirmVGTitle = confirmVGTitle;
			_confirmVGDescription = confirmVGDescription;
			_confirmYes = confirmYes;
			_confirmNo = confirmNo;
			_customPrompt = CustomPrompt;
			
			// add integrations
			SfLibAdPlacementManager.addAdIntegration(_integrationName, new SfLibAdIntegrationFuseboxx());
			SfLibAdPlacementManager.addAdIntegration(_integrationNamePrompt, new SfLibAdIntegrationFuseboxxNotify());
			
			isFuseAPIReady = true;
		}
		
		if(dontUseFuseboxx || !isFuseAPIReady)
		{
			Debug.Log("Fuse boxx - dont use:"+dontUseFuseboxx);
			Debug.Log("Fuse boxx - api ready:"+isFuseAPIReady);
			Destroy(this.gameObject);
		}
	}

	

}
