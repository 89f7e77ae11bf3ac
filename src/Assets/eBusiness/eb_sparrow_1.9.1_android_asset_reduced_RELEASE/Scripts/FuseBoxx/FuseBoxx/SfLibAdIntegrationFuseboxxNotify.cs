/*
 * Exposes FuseSDK notification display as the fuse-notify ad integration. Caching always succeeds
 * at once, canShowAd always returns true, and showing calls DisplayNotifications and reports the
 * show done.
 */
using UnityEngine;

using FuseMisc;

public class SfLibAdIntegrationFuseboxxNotify : SfLibAdIntegration
{
	public SfLibAdIntegrationFuseboxxNotify()
	{
		// Subscribed per instance; the handler only writes a log line.
		FuseSDK.NotificationAction += onNotificationAction;
	}

	
	public override string getName()
	{
		return "fuse-notify";
	}
	
	
	public override bool checkSupport(SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		// dont have limitations
		return true;
	}
	
	// cache a combination of placement and h5/fullscreen
	public override void cacheAd(string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		// always cached
		fireCache(placement);
	}
	
	// show cached ad
	public override void showAd(string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		FuseSDK.DisplayNotifications();
		fireShowDone(placement);
	}
	
	public override bool canShowAd(string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		return true;
	}
	
	// callback
	void onNotificationAction(string val)
	{
		Debug.Log("onNotificationAction");
	}
	
}
