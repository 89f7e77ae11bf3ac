/// <summary>
/// An integration that does nothing: it reports no support and no showable ad, ignores cache and
/// show requests, never raises an event, and returns an empty name.
/// </summary>
public class SfLibAdIntegrationEmpty : SfLibAdIntegration
{
    //--
	public SfLibAdIntegrationEmpty ()   {}

	public override string getName() { return string.Empty; }
	public override bool checkSupport(SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount) { return false; }
	public override void cacheAd(string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount) { }
	public override void showAd (string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount) {}
	public override bool canShowAd(string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount) { return false; }
}
