/*
 * Ad integration that shows an ad by opening _linkURL, which SfLunaGMGConfig sets. It reports a
 * cache at once and counts as available only while the link is non-empty.
 */
using UnityEngine;

public class SfAdIntegrationLunaGMG : SfLibAdIntegration
{
	public string _linkURL = string.Empty;
	
	void Start () {
	
	}
	
	void Update () {
	
	}
	
	public override bool checkSupport(SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		return true;
	}
	
	public override void cacheAd(string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		fireCache(placement);
	}
	
	public override void showAd(string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		// With an empty link nothing opens and no show-done event fires.
		if(!_linkURL.Equals(string.Empty))
		{
			Application.OpenURL(_linkURL);
			fireShowDone(placement);
		}
	}
	
	public override bool canShowAd(string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		return !_linkURL.Equals(string.Empty);
	}
	
	public override string getName()
	{
		return SfLunaGMGConfig.IntegrationName;
	}

}
