using System;
using UnityEngine;



/// <summary>
/// Corresponding editor test integrator
/// </summary>
public class SfLibAdIntegrationEditor : SfLibAdIntegration
{
	private SfEditorTestAds _ed;

	/// <summary>
	/// constructor to set up lib delegates
	/// </summary>
	public SfLibAdIntegrationEditor(SfEditorTestAds ed)
	{
		this._ed = ed;
	}

	/// <summary>
	/// return name of integrator
	/// </summary>
	/// <returns></returns>
	public override string getName()
	{
		return "editor";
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
		// Accepts every ad type and reward combination.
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
		// Caching completes at once; no ad content is loaded.
		fireCache(placement);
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

		// Only fullscreen ads get the test overlay; the other branch opens a web page and does not
		// call fireShowDone.
		if ( tp == SfAd.AdType.Fullscreen )
		{
			Transform t = GameObject.Instantiate(_ed.prefabTestAd) as Transform;
			// The prefab must carry a TestAdUnit, which calls forwardShowDone when it is
			// destroyed.
			TestAdUnit tu = t.gameObject.GetComponent<TestAdUnit>();	

            tu.integrator = this;
            tu.placement = placement;

			// A reward without a custom reward pays _ed.vcReward currency (10 by default); with a
			// custom reward, vgAmount of vgUid is granted instead. With no reward set the unit
			// offers only Skip.
			if ( rw != SfAd.Rewards.NotSet && customRw == SfAd.CustomRewards.NotSet )
				tu.virtualCurrency = _ed.vcReward;

			else if ( rw != SfAd.Rewards.NotSet && customRw != SfAd.CustomRewards.NotSet )
			{
				tu.integrator = this;
				tu.uidVirtualGood = vgUid;
				tu.amount = vgAmount;
			}

		}
		else
		{
			Application.OpenURL("http://www.garvafen.com");
		}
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
		return true;
	}

	/// <summary>
	/// pass through
	/// </summary>
	/// <param name="placement"></param>
	public void forwardShowDone(string placement)
	{
		// Lets TestAdUnit raise the show-done event through this integration.
		fireShowDone(placement);
	}

}
