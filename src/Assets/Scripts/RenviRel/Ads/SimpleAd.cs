/*
 * Base ad wrapper that sequences caching and showing around abstract SDK calls and enforces a
 * minimum interval between shows. Show requires the provider to be ready and the ad to be cached,
 * and starts caching instead if it isn't. Cache is guarded by IsCaching until a subclass reports
 * the result through OnCachedFinished. Readiness is measured against Time.realtimeSinceStartup
 * minus LastShowTime.
 */
using System;
using Object = UnityEngine.Object;
using Random = System.Random;

namespace RenviRel.Ads
{
    using RenviRel.Shop;
    using UnityEngine;

    public abstract class SimpleAd
    {
        private string placementID;
        private float interval;

        public delegate void RewardEventHandler(CurrencyType currencyType, int rewardedAmount);
        public event RewardEventHandler OnRewarded;

        public string PlacementID { get { return placementID; } set { SetPlacementID(value);}}

        public float LastShowTime { get; private set; }
        public float Interval { get { return interval; } set { SetInterval(value); }}
        public bool IsCaching { get; protected set; }

        public abstract bool IsProviderReady();

        protected abstract void SDK_ShowAd();
        protected abstract bool SDK_IsAdCached();
        protected abstract void SDK_CacheAd();

        /// <summary>
        /// PlacementID goes through the virtual SetPlacementID, so a subclass override runs here
        /// before the subclass constructor body.
        /// </summary>
        public SimpleAd(string placementID)
        {
            SetInterval(0);
            PlacementID = placementID;
            Cache();
        }

        /// <summary>
        /// When the ad isn't cached, this call starts caching and shows nothing; the caller has to
        /// call Show again later.
        /// </summary>
        public virtual void Show()
        {
            if(!IsProviderReady())
                return;

            if (!IsCached())
            {
                Cache();
                return;
            }

            if (IsReady())
            {
                // The time is stamped before the SDK call, so the interval counts from the show
                // request.
                LastShowTime = Time.realtimeSinceStartup;
                SDK_ShowAd();
            }
            else
            {
                Debug.Log("Show called for ad placement \"" + PlacementID +
                          "\" but the ad is not available yet. Time till available: " +
                          GetTimeTillAvailable());
            }
        }

        public void Cache()
        {
            // Skips work when the provider is down, a cache is already in flight or the ad is
            // already cached, so repeated calls start at most one request.
            if(!IsProviderReady() || IsCaching || IsCached())
                return;

            IsCaching = true;
            SDK_CacheAd();
        }

        public bool IsCached()
        {
            if(!IsProviderReady())
                return false;

            return SDK_IsAdCached();
        }

        protected void OnCachedFinished(bool isAvailable)
        {
            IsCaching = false;
            if (!isAvailable)
            {
                Debug.LogWarning(string.Format("Ad cache failed for ad \"{0}\".", PlacementID));
            }
            else
            {
                Debug.Log(string.Format("Finished caching ad \"{0}\".", PlacementID));
            }
        }

        protected virtual void SetPlacementID(string placementID)
        {
            this.placementID = placementID;
        }

        protected void FireRewarded(CurrencyType currencyType, int rewardedAmount)
        {
            if(OnRewarded!=null)
                OnRewarded(currencyType, rewardedAmount);
        }

        public bool IsReady()
        {
            // Both the interval and the cache must be satisfied; for example, with a 60 s interval
            // and 45 s since the last show it is false even if the ad is cached.
            return GetTimeSinceLastShow() >= Interval && IsCached();
        }

        public float GetTimeSinceLastShow()
        {
            return Time.realtimeSinceStartup - LastShowTime;
        }

        public float GetTimeTillAvailable()
        {
            // Remaining wait, kept between 0 and the interval; 60 s interval and 45 s elapsed
            // gives 15.
            return Mathf.Clamp(interval - GetTimeSinceLastShow(), 0, interval);
        }

        /// <summary>
        /// Subtracting the new interval from LastShowTime makes the ad available at once after the
        /// interval changes; calling this twice subtracts twice.
        /// </summary>
        public void SetInterval(float interval)
        {
            this.interval = interval;
            LastShowTime -= this.interval;
        }
    }
}
