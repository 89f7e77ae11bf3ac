using System;
using UnityEngine;

/// <summary>
/// Corresponding Test Integrator
/// </summary>
public class SfLibAdIntegrationEmptyAd : SfLibAdIntegration
{


    /// <summary>
    /// return name of integrator
    /// </summary>
    /// <returns></returns>
    public override string getName()
    {
        Debug.Log("Sparrow: Empty Ad - getName");
        return "empty";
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
        Debug.Log("Sparrow: Empty Ad - checkSupport");
        // Supports every ad type and reward, and canShowAd always returns true, so this
        // integration accepts any placement.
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
        Debug.Log("Sparrow: Empty Ad - Cache");

        // Cache and show both report success at once without displaying anything; every call logs.
        this.fireCache(placement);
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
    public override void showAd(string placement, SfAd.AdType tp, SfAd.Rewards rw,
                                SfAd.CustomRewards customRw, String vgUid, int vgAmount)
    {
        Debug.Log("Sparrow: Empty Ad - Show");

        // Show finishes immediately and grants no reward.
        this.fireShowDone(placement);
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
        Debug.Log("Sparrow: Empty Ad - canShowAd");
        return true;

    }


}
