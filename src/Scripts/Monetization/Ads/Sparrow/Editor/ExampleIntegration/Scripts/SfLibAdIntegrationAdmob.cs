using System;
using UnityEngine;



/// <summary>
/// Corresponding AdMob integrator
/// </summary>
public class SfLibAdIntegrationAdmob : SfLibAdIntegration
{
	bool requested = false;
    bool _hasCached = false;
    private string plc = String.Empty;

	/// <summary>
    /// constructor to set up lib delegates
    /// </summary>
    public SfLibAdIntegrationAdmob()
	{
		// Subscribes to static AdMob events, so every constructed instance adds its own pair of
		// handlers.
		AdMob.interstitialReceivedAdEvent += onAdLoaded;
        AdMob.interstitialFailedToReceiveAdEvent += onFailedToLoad;

    }


    /// <summary>
    /// return name of integrator
    /// </summary>
    /// <returns></returns>
    public override string getName()
    {
        return "admob";
    }


    /// <summary>
    /// check supported ad types & features
    /// </summary>
    /// <param name="tp"></param>
    /// <param name="rw"></param>
    /// <param name="customRw"></param>
    /// <param name="vgUid"></param>
    /// <param name="vgAmount"></param>
    /// <returns></returns>
    public override bool checkSupport(SfAd.AdType tp, SfAd.Rewards rw,
        SfAd.CustomRewards customRw, String vgUid, int vgAmount)
    {
        // Only unrewarded ads that are not MoreApps are supported; any Required reward rules this
        // integration out.
        if (rw == SfAd.Rewards.Required)
            return false;
        if (customRw == SfAd.CustomRewards.Required)
            return false;
        if ( tp == SfAd.AdType.MoreApps )
            return false;

        return true;
    }

    /// <summary>
    /// Cache a specific ad display
    /// </summary>
    /// <param name="placement"></param>
    /// <param name="tp"></param>
    /// <param name="rw"></param>
    /// <param name="customRw"></param>
    /// <param name="vgUid"></param>
    /// <param name="vgAmount"></param>
    public override void cacheAd(string placement, SfAd.AdType tp, SfAd.Rewards rw,
        SfAd.CustomRewards customRw, String vgUid, int vgAmount)
    {
        // Status flags are reset on every cache call and set again by onAdLoaded or
        // onFailedToLoad.
        SfAdMobConfig._cacheFailed = false;
        SfAdMobConfig._cacheSuccess = false;

        Debug.Log("@@@@ADMOB - cache");


        if ( !AdMob.isInterstitalReady() )
        {
            // While a request is pending, later calls neither request again nor replace plc, so
            // the load result is reported for the placement that made the request.
            if ( !requested )
            {
                plc = placement;
                AdMob.requestInterstital(SfAdMobConfig._interstitialId, SfAdMobConfig._interstitialId);
                requested = true;
            }
        }
        else
        {
            Debug.Log("    - we have cached version already....");
            // An interstitial is already loaded, so caching completes at once for this placement
            // without a new request.
            plc = placement;
            requested = false;
            fireCache(plc);
        }

    }

	/// <summary>
    /// Show a specific ad display
    /// </summary>
    /// <param name="placement"></param>
    /// <param name="tp"></param>
    /// <param name="rw"></param>
    /// <param name="customRw"></param>
    /// <param name="vgUid"></param>
    /// <param name="vgAmount"></param>
    public override void showAd(string placement,SfAd.AdType tp, SfAd.Rewards rw,
                            SfAd.CustomRewards customRw, String vgUid, int vgAmount)
	{

        Debug.Log("@@@@ADMOB - show");
        AdMob.displayInterstital();
	    // Cleared before fireShowDone, with requested reset after it, so the next cacheAd issues a
	    // fresh request.
	    _hasCached = false;

        fireShowDone(placement);

        requested = false;
	}


	/// <summary>
    /// check if ad can be shown
    /// </summary>
    /// <param name="placement"></param>
    /// <param name="tp"></param>
    /// <param name="rw"></param>
    /// <param name="customRw"></param>
    /// <param name="vgUid"></param>
    /// <param name="vgAmount"></param>
    /// <returns></returns>
    public override bool canShowAd(string placement, SfAd.AdType tp, SfAd.Rewards rw,
                                   SfAd.CustomRewards customRw, String vgUid, int vgAmount)
    {
        // Readiness comes from AdMob alone; placement and reward arguments are ignored.
        bool canShow = AdMob.isInterstitalReady();
        Debug.Log("@@@@ADMOB - canShow: " + canShow);
        return canShow;
    }


	void onAdLoaded()
	{
        Debug.Log("@@@@ADMOB - loaded (" + plc + ")");
        // Load and failure both report to the stored placement, then clear requested so a later
        // cacheAd can request again.
        fireCache(plc);
        requested = false;
        _hasCached = true;
        SfAdMobConfig._cacheSuccess = true;
	}

    void onFailedToLoad(string s)
	{
        Debug.Log("@@@@ADMOB - failed msg: " + s);
        fireCacheFailed(plc);

        requested = false;
        SfAdMobConfig._cacheFailed = true;
	}


}
