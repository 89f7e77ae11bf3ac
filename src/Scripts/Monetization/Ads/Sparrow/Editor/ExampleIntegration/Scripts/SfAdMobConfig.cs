using System;
using UnityEngine;

/// <summary>
/// Test Integration code
/// </summary>
public class SfAdMobConfig : MonoBehaviour
{

	/// <summary>
    /// secret code for test integration, in editor. FOR INTERNAL USE ONLY!
    /// </summary>
    [HideInInspector]
    public static bool _cacheSuccess = false;

    /// <summary>
    /// secret code for test integration, in editor. FOR INTERNAL USE ONLY!
    /// </summary>
    [HideInInspector]
    public static bool _cacheFailed = false;

	/// <summary>
    /// secret code for test integration, in editor. FOR INTERNAL USE ONLY!
    /// </summary>
    [HideInInspector]
    public static bool _testMode = false;


	private string gameId;
	private string interstitialId;
    public static string _interstitialId;

    public static bool pendingDisplay = false;

    public static bool pendingCache = false;

	/// <summary>
    /// Custom flag to disable the integration
    /// </summary>
    public bool switchedOn = true;

	private string _integrationName = "admob";


	/// <summary>
    /// called on awake
    /// </summary>
	private void SfStart()
	{
		gameId						= SfLibUserData.GetConfig("sf_admob_appid", string.Empty);
		interstitialId				= SfLibUserData.GetConfig("sf_admob_secret", string.Empty);
		// Missing keys fall back to the empty string, so an absent app id or interstitial id, or
		// switchedOn set false, destroys this object and registers nothing.
		if (!switchedOn || gameId.Length == 0 || interstitialId.Length == 0)
        {
			Destroy(gameObject);
			return;
		}
        // Copied to the static field because SfLibAdIntegrationAdmob reads the interstitial id
        // from there when it requests an ad.
        _interstitialId = interstitialId;
        AdMob.init(gameId, String.Empty);
        SfLibAdPlacementManager.addAdIntegration(_integrationName, new SfLibAdIntegrationAdmob());

    }
}
