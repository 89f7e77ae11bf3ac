/*
 * Adapts FuseSDK to the SfLibAdIntegration contract. cacheAd preloads an ad for the zone mapped to
 * a placement. showAd does one of three things: it shows that ad directly, asks the player first
 * through a yes/no dialog, or opens the more-games view. SDK events then drive the cache result,
 * audio restore and reward payout. A placement's zone is read from SfLibUserData key sf_fuse_zone_
 * plus the placement; the no_zone sentinel becomes an empty zone ID. Reward amount and item live
 * in statics set by showAd and paid once per show by OnReward.
 */
using UnityEngine;

using FuseMisc;

public class SfLibAdIntegrationFuseboxx : SfLibAdIntegration
{
	// for reward
	private static int _rewardVC = 0;
	private static int _rewardVG = 0;
	private static string _rewardVGItem = null;
	/// <summary>
	/// Cleared by showAd and set by OnReward, so at most one payout happens per show even if the
	/// SDK reports completion more than once.
	/// </summary>
	public static bool _hasBeenRewarded = false;
	
	// for multiple bookmark
	private string plc = string.Empty;
	private string showPlc = string.Empty;
	
	private string _noZone = "no_zone";
	
	/// <summary>
	/// Listener volume saved by ShowAd before muting and restored by onAdWillClose.
	/// </summary>
	private static float previousVolume = 1f;
	
	public SfLibAdIntegrationFuseboxx()
	{
		FuseSDK.AdAvailabilityResponse += onAdAvailabilityResponse;
		FuseSDK.AdWillClose += onAdWillClose;
		// Subscriptions are made per instance, so every constructed integration adds its own set
		// of handlers to the static SDK events.
		FuseSDK.RewardedAdCompletedWithObject += OnReward;
	}

	
	public override string getName()
	{
		return "fuse";
	}
	
	
	public override bool checkSupport(SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		// dont have limitations
		return true;
	}
	
	// cache a combination of placement and h5/fullscreen
	public override void cacheAd(string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		if(tp == SfAd.AdType.ScreenAd)
		{
			plc = placement;
			string zn = SfLibUserData.GetString("sf_fuse_zone_" + placement, _noZone);
			if(zn.Equals(_noZone)) FuseSDK.PreloadAdForZoneID(string.Empty); else FuseSDK.PreloadAdForZoneID(zn);
		}
		else // moregames dont have callbacks
		{
			fireCache(placement);
		}
	}
	
	// show cached ad
	public override void showAd(string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		int newAmount;
		string ccurr = "Coins";
		string IGitem = "Item";
		string confirmVCTitle, confirmVCDescription;
		string zn = SfLibUserData.GetString("sf_fuse_zone_"+placement , _noZone);
		// Reset before any branch so a payout from a previous show cannot block the next one.
		_hasBeenRewarded = false;
		showPlc = placement;
		
		Sparrow session = Sparrow.GetInstance();
		
		if(tp == SfAd.AdType.ScreenAd)
		{
			if(rw == SfAd.Rewards.Discretionary)
			{
				// no reward used fullscreen as well. Must use booth in applicationmanager because reward is async
				if(zn.Equals(_noZone)) ShowAd(string.Empty); else ShowAd(zn);
			}
			else
			{
				confirmVCTitle = SfFuseboxxConfig._confirmVCTitle;
				confirmVCDescription = SfFuseboxxConfig._confirmVCDescription;
				newAmount = SfFuseboxxConfig._vcReward;
				
				// Difference pays the configured currency amount. With _vcReward 10 and vcName
				// Gems, the description template becomes 'Would you like to watch a short video to
				// earn 10 Gems?'.
				if(customRw == SfAd.CustomRewards.Difference)
				{
					if(session != null)
					{
						_rewardVC = newAmount;
						_rewardVG = 0;
						_rewardVGItem = null;
						
						ccurr = session.vcName;
						confirmVCTitle = confirmVCTitle.Replace("##vc-name##", ccurr);
						confirmVCDescription = confirmVCDescription.Replace("##vc-name##", ccurr);
						confirmVCTitle = confirmVCTitle.Replace("##amount##", ""+newAmount);
						confirmVCDescription = confirmVCDescription.Replace("##amount##", ""+newAmount);

						
						if(SfFuseboxxConfig._customPrompt)
							SfStandardDialog.QuickShowDialogYesNo(confirmVCTitle, confirmVCDescription, SfFuseboxxConfig._confirmYes, SfFuseboxxConfig._confirmNo, OnConfirm, null);
						else if(zn.Equals(_noZone)) ShowAd(string.Empty); else ShowAd(zn);
					}
				}
				else if(customRw == SfAd.CustomRewards.Required)
				{
					
					// Required pays vgAmount of item vgUid. Nothing is shown when the session is
					// missing, vgUid is empty or the item is unknown, though the reward statics
					// are already set by then.
					newAmount = vgAmount;
					confirmVCTitle = SfFuseboxxConfig._confirmVGTitle;
					confirmVCDescription = SfFuseboxxConfig._confirmVGDescription;
					
					_rewardVC = 0;
					_rewardVG = vgAmount;
					_rewardVGItem = vgUid;
					
					if(session != null && vgUid != null && vgUid.Length > 0)
					{
						SfVirtualGood vg = session.VgGetItem(vgUid);
						if(vg != null)
						{
							if(SfFuseboxxConfig._customPrompt)
							{
								IGitem = vg.title;
								ccurr = session.vcName;
								
								confirmVCTitle = confirmVCTitle.Replace("##vc-name##", ccurr);
								confirmVCDescription = confirmVCDescription.Replace("##vc-name##", ccurr);
								confirmVCTitle = confirmVCTitle.Replace("##amount##", ""+newAmount);
								confirmVCDescription = confirmVCDescription.Replace("##amount##", ""+newAmount);
								confirmVCTitle = confirmVCTitle.Replace("##vg-name##", IGitem);
								confirmVCDescription = confirmVCDescription.Replace("##vg-name##", IGitem);
								
								SfStandardDialog.QuickShowDialogYesNo(confirmVCTitle, confirmVCDescription, SfFuseboxxConfig._confirmYes, SfFuseboxxConfig._confirmNo, OnConfirm, null);
							}
							else if(zn.Equals(_noZone)) ShowAd(string.Empty); else ShowAd(zn);
						}
					}
				}
			}
		}
		else // moregames dont have callbacks
		{
			FuseSDK.DisplayMoreGames();
		}
		
		
		// Called on every path, including those where nothing was displayed.
		fireShowDone(placement);
	}
	
	public static void ShowAd(string zoneID)
	{
		previousVolume = AudioListener.volume;
		AudioListener.volume = 0F;
		Debug.Log("Muting audio for fuse ad...");
		FuseSDK.ShowAdForZoneID(zoneID);
	}
	
	public override bool canShowAd(string placement, SfAd.AdType tp, SfAd.Rewards rw, SfAd.CustomRewards customRw, string vgUid, int vgAmount)
	{
		// Availability is asked for the mapped zone, or for an empty zone ID when the placement
		// has no mapping.
		string zoneId = SfLibUserData.GetString("sf_fuse_zone_" + placement , string.Empty);
		return FuseSDK.IsAdAvailableForZoneID(zoneId);
	}
	
	// callback
	// fires when ad available/not
	void onAdAvailabilityResponse(bool available, FuseError errorNr)
	{
		if(available)
		{
			fireCache(plc);
		}
		else
		{
			fireCacheFailed(plc);
		}
	}
	
	void onAdWillClose()
	{
		AudioListener.volume = previousVolume;
		Debug.Log("Resetting audio because Fuse ad just closed.");
	}
	
	void OnConfirm()
	{
		Debug.Log("Show Fuse Advert");
		// Uses the placement stored by showAd, since the dialog callback receives no arguments.
		string zn = SfLibUserData.GetString("sf_fuse_zone_"+showPlc , _noZone);
		if(zn.Equals(_noZone)) ShowAd(string.Empty); else ShowAd(zn);
	}
	
	void OnReward(RewardedInfo info)
	{
		Sparrow session = Sparrow.GetInstance();
		if(session != null && !_hasBeenRewarded)
		{
			_hasBeenRewarded = true;
			// A non-empty item ID selects an item reward; otherwise the currency amount is paid,
			// both tagged with source ad/fuse.
			if(_rewardVGItem != null && _rewardVGItem.Length > 0)
				session.VgReward(_rewardVGItem, _rewardVG, "ad/fuse");
			else
				session.VcReward(_rewardVC, "ad/fuse");
		}
	}
	
	
}
