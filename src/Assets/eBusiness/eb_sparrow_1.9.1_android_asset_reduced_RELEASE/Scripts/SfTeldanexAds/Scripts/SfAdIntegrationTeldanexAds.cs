using UnityEngine;

public class SfAdIntegrationTeldanexAds : SfLibAdIntegration
{
	private bool highPrio = false;
	
	// zone management variables
	private SfTeldanexAdsConfig _config = null;
	private bool hasAd = false;
	
	// init with prio
	public SfAdIntegrationTeldanexAds(bool hp)
	{
		highPrio = hp;
		// Captured once. If this is created before the config's SfStart, it stays null and
		// checkSupport rejects every request.
		_config = SfTeldanexAdsConfig._config;
	}
	
	public override bool checkSupport(SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		// limitations
		if(_config == null)
			return false;
		
		if(rw == SfAd.Rewards.Required) // no reward support, no notify adequate in HD
			return false;
		
		if(customRw == SfAd.CustomRewards.Required) // no reward support, no notify adequate in HD
			return false;
		
		
		// supports MoreGames
		return true;
	}
	
	// cache a combination of placement and h5/fullscreen
	public override void cacheAd(string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		hasAd = false;
		_config.loadAd(placement, tp, highPrio, this);
	}
	
	// show cached ad
	public override void showAd(string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		_config.ShowAd(placement);
		// The config drops its cached entry on show, so a new cacheAd is needed before the next
		// show.
		hasAd = false;
		fireShowDone(placement);
	}
	
	public override bool canShowAd(string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		return hasAd;
	}
	
	public override string getName()
	{
		// Gives "lsf" or "ls", matching the keys registered in SfTeldanexAdsConfig.
		return "ls" + (highPrio ? "f" : string.Empty);	
	}
	
	// data pass from config
	public void onCacheDone(string pl)
	{
		hasAd = true;
		fireCache(pl);
	}
	
	public void onCacheFail(string pl)
	{
		fireCacheFailed(pl);
	}
}
