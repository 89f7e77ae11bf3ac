/*
 * Rewarded video ad backed by the Fuse SDK: the placement ID maps to a Fuse zone through user
 * data, and the show interval comes from the first provider of the matching ad placement, or 60 s
 * by default. Showing a rewarded ad subscribes one-shot handlers for reward completion and ad
 * close. The reward handler credits dollars or VC, raises OnRewarded, can show a dialog and
 * restarts the global interstitial cooldowns. Caching subscribes a one-shot availability handler
 * that reports back through OnCachedFinished.
 */
using System;
using Object = UnityEngine.Object;
using RenviRel.Management.Statistics;
using RenviRel.Shop;
using UnityEngine;

namespace RenviRel.Ads
{
    public class FuseAd : SimpleAd
    {
        private const string emptyZoneID = "";
        private const float defaultInterval = 60f;

        private bool showRewardReceivedDialog;

        public string ZoneID { get; private set; }
        public bool HasReward { get; private set; }

        /// <summary>
        /// The base constructor runs first: it sets the placement, which fills ZoneID through the
        /// override below, and it tries to cache before HasReward and the interval are set here.
        /// </summary>
        public FuseAd(string placementID, bool hasReward)
            : base(placementID)
        {
            HasReward = hasReward;

            float interval;
            if (TryGetInterval(out interval))
            {
                Debug.Log(string.Format("FuseAd \"{0}\" interval found in Sparrow: {1}", PlacementID, interval));
                // SetInterval also pulls LastShowTime back by the interval, so the ad is available
                // straight away; with the default 60 s, LastShowTime becomes -60.
                SetInterval(interval);
            }
            else
            {
                Debug.LogWarning(
                    string.Format("Couldn't find interval in Sparrow for ad \"{0}\". Reverting to default interval of {1}.",
                        PlacementID, defaultInterval));
                SetInterval(defaultInterval);
            }
        }
        
        /// <summary>
        /// Reads the minimum time interval of the placement's first provider; a missing placement,
        /// an empty provider list or an exception all give 0 and false.
        /// </summary>
        private bool TryGetInterval(out float interval)
        {
            try
            {
                var ad = SfLibAdPlacementManager.getAdPlacement(PlacementID);
                if (ad != null)
                {
                    var providers = ad.GetAdProviders();

                    if (providers.Length > 0)
                    {
                        interval = providers[0]._min_time_interval;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            interval = 0;
            return false;
        }

        /// <summary>
        /// The flag stays set until a reward actually shows the dialog, where ShowRewardedDialog
        /// clears it.
        /// </summary>
        public void Show(bool showRewardReceivedDialog)
        {
            this.showRewardReceivedDialog = showRewardReceivedDialog;
            Show();
        }

        public void AddReward(FuseMisc.RewardedInfo info)
        {
            // Unsubscribes at once so one completed video credits its reward only once.
            FuseSDK.RewardedAdCompletedWithObject -= AddReward;
            var sparrow = Sparrow.GetInstance();
            var playerProfile = PlayerProfile.Instance;

            var rewardCurrency = GetCurrencyType(info.RewardItem); 
            int rewardValue = info.RewardAmount;

            Debug.Log(string.Format("Adding video reward. CurrencyType: {0}, amount: {1}", rewardCurrency, rewardValue));
            switch (rewardCurrency)
            {
                case CurrencyType.Dollars:
                    // Dollars are added to the player profile directly, while VC goes through
                    // Sparrow.
                    playerProfile.Dollars += rewardValue;
                    break;
                case CurrencyType.VC:
                    sparrow.VcAddAmount(rewardValue);
                    break;
            }

            FireRewarded(rewardCurrency, rewardValue);

            if (showRewardReceivedDialog)
            {
                ShowRewardedDialog(rewardCurrency, rewardValue);
            }

            // A reward also resets the last-impression time of the main-menu and game-over
            // placements, delaying the next interstitial.
            AdManager.Instance.StartAdCooldowns();
        }

        /// <summary>
        /// Maps "Coin" to Dollars and "Diamond" to VC; any other string falls back to Dollars.
        /// </summary>
        private CurrencyType GetCurrencyType(string fuseCurrencyString)
        {
            if (fuseCurrencyString.Equals("Coin"))
                return CurrencyType.Dollars;
            if (fuseCurrencyString.Equals("Diamond"))
                return CurrencyType.VC;
            return CurrencyType.Dollars;
        }

        private void ShowRewardedDialog(CurrencyType currencyType, int rewardedAmount)
        {
            showRewardReceivedDialog = false;
            RenviRel.Gui.MessageBox.MessageBox.ShowRewardReceived(currencyType, rewardedAmount);
        }
        
        private void AdAvailabilityResponse(bool isAvailable, FuseMisc.FuseError error)
        {
            FuseSDK.AdAvailabilityResponse -= AdAvailabilityResponse;
            OnCachedFinished(isAvailable);
        }

        /// <summary>
        /// Closing the ad drops the reward handler too, so a completion reported after close
        /// credits nothing.
        /// </summary>
        private void AdWillClose()
        {
            FuseSDK.AdWillClose -= AdWillClose;
            FuseSDK.RewardedAdCompletedWithObject -= AddReward;
        }

        protected override void SetPlacementID(string placementID)
        {
            base.SetPlacementID(placementID);
            // The zone comes from user data under "sf_fuse_zone_" plus the placement ID, with an
            // empty string as the default.
            ZoneID = SfLibUserData.GetString("sf_fuse_zone_" + placementID, string.Empty);
            Debug.Log(string.Format("Zone for FuseAd \"{0}\": {1}", PlacementID, ZoneID));
        }

        /// <summary>
        /// Fuse is treated as unavailable on the Amazon Android store and until Sparrow reports
        /// that a Fuse session has started.
        /// </summary>
        public override bool IsProviderReady()
        {
            var sparrow = Sparrow.GetInstance();
            if (sparrow == null)
                return false;

            if (sparrow.androidStore == Sparrow.AndroidStore.Amazon)
                return false;

            return sparrow.HasFuseSessionStarted;
        }

        /// <summary>
        /// Reward and close handlers are attached only for rewarded ads, just before the SDK call.
        /// </summary>
        protected override void SDK_ShowAd()
        {
            if (HasReward)
            {
                FuseSDK.RewardedAdCompletedWithObject += AddReward;
                FuseSDK.AdWillClose += AdWillClose;
            }
            SfLibAdIntegrationFuseboxx.ShowAd(ZoneID);
        }

        protected override void SDK_CacheAd()
        {
            // The response handler detaches itself and clears IsCaching through OnCachedFinished.
            FuseSDK.AdAvailabilityResponse += AdAvailabilityResponse;
            FuseSDK.PreloadAdForZoneID(ZoneID);
        }

        protected override bool SDK_IsAdCached()
        {
            return FuseSDK.IsAdAvailableForZoneID(ZoneID);
        }
    }
}
