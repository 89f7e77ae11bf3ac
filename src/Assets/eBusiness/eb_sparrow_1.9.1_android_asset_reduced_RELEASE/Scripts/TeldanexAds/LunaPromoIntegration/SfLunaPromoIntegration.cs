/*
 * Ad integration that passes a show on to promo handling through fireRequestPromo. It always
 * reports a cache at once, and both availability and showing depend on the Sparrow session
 * reporting an internet connection.
 */
using UnityEngine;

public class SfAdIntegrationLunaPromo : SfLibAdIntegration
{

	void Start () {}
	
	void Update () {}
	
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
		Sparrow session = Sparrow.GetInstance();
		
		// Without a session or a connection the call returns without reporting the show done.
		if(session != null && session.IsInternetConnected())
		{
			fireRequestPromo();
			fireShowDone(placement);
		}
	}
	
	public override bool canShowAd(string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		bool isAvailable = false;
		
		if(Sparrow.GetInstance() != null)
		{
			isAvailable = Sparrow.GetInstance().IsInternetConnected();
		}
		
		return isAvailable;
	}
	
	public override string getName()
	{
		return SfLunaPromoConfig.IntegrationName;
	}
}
