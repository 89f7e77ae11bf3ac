/*
 * Loads the ad settings from PlayerPrefs, clones the three interstitial ad prefabs under an "Ads"
 * child and creates the three rewarded FuseAd placements. Show requests for the main-menu and
 * game-over ads first hide the GUI and menu managers through a timed coroutine. They then either
 * show the ad or, if it can't show yet, start caching it. UpdateManager acts as a watchdog that
 * turns the UI back on when that coroutine overruns its deadline. StartAdCooldowns stamps the
 * last-impression time on every provider of the main-menu and game-over placements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui;
using RenviRel.Management.Statistics;
using RenviRel.Shop;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RenviRel.Ads
{
    public class AdManager : Manager<AdManager>
    {
        public delegate void AdActivityEventHandler();
        /// <summary>
        /// Declared here but raised nowhere in this class.
        /// </summary>
        public event AdActivityEventHandler OnAdActivated;
        public event AdActivityEventHandler OnAdDeactivated;

        private const int gameOverAdInterval = 4;

        /// <summary>
        /// PlayerPrefs key holding the UI-hide duration as a string, parsed in InitializeSettings.
        /// </summary>
        private const string ppKeyUIHideTime = "sf_uihidetime";
        /// <summary>
        /// Stored as 1 for removed and 0 otherwise; see SetAdsRemoved.
        /// </summary>
        private const string ppKeyAdsRemoved = "ADS_REMOVED";

        public SfAd AdMainMenu;
        public SfAd AdGameOver;
        public SfAd AdMoreGames;

        /// <summary>
        /// Scene clones of the prefabs above, made in InstantiateAds; the Show methods act on
        /// these, not on the prefabs.
        /// </summary>
        public SfAd adInstMainMenu;
        public SfAd adInstGameOver;
        public SfAd adInstMoreGames;
        /// <summary>
        /// Every clone made by InstantiateAd, so DestroyAds can remove them all.
        /// </summary>
        private List<SfAd> adInstances;

        public FuseAd FreeVCAd;
        public FuseAd FreeCoinsAd;
        public FuseAd FreeBoostAd;

        private static bool mainMenuAdShown;
        private static int gameOverCount;
        private static bool isInitialized;

        private bool isInterstitialPending;
        
        private Transform AdsRoot;
        private bool prevIsAdActive;

        /// <summary>
        /// Time.time by which the current UI hide should be over; UpdateManager compares against
        /// it.
        /// </summary>
        private float uiHideStopTime;
        /// <summary>
        /// Seconds the UI stays hidden per ad; 0 turns hiding off in HideUIForAd.
        /// </summary>
        private float uiHideTime = 0.5f;
        private Coroutine hideUICoroutine;
        private bool isHidingUI;

        public static bool IsAdPending { get; set; }

        public bool AdsRemoved
        {
            // A missing key reads as 0, so ads count as not removed until SetAdsRemoved(true)
            // runs.
            get { return PlayerPrefs.GetInt(ppKeyAdsRemoved) == 1; }
            set { SetAdsRemoved(value); }
        }

        public bool CrossPromotionsEnabled { get; private set; }

        public bool AdsEnabledForPlatform { get; set; }

        public bool AdsEnabled
        {
            // Both the platform flag and the purchase flag gate interstitials; cross promotions
            // use their own flag.
            get { return AdsEnabledForPlatform && !AdsRemoved; }
        }

        protected override void AwakeManager()
        {
            // Runs before the log below so that AdsEnabled reflects the platform flag and the
            // stored removal state.
            InitializeSettings();

            Debug.Log("Ads " + (AdsEnabled ? "enabled" : "disabled") + ".");

            InstantiateAds();
        }

        /// <summary>
        /// Watchdog for the UI hide: it re-enables the UI when hiding is still on more than 1 s
        /// past uiHideStopTime. For example, a 0.5 s hide started at t = 10 sets the stop time to
        /// 10.5, so the watchdog fires after t = 11.5.
        /// </summary>
        protected override void UpdateManager()
        {
            // Something went wrong.
            if (Time.time > uiHideStopTime + 1 && isHidingUI)
            {
                Debug.LogWarning("The UI-hiding coroutine didn't respond. Activating UI...");
                SetUIEnabled(true);
                if (hideUICoroutine != null)
                {
                    StopCoroutine(hideUICoroutine);
                    hideUICoroutine = null;
                }
            }
        }

        // Caches an ad from a prefab for all available ad providers or for the currently defined one.
        public void CacheAd(SfAd adPrefab, bool cacheForAllProviders)
        {
            // Placement lookup is by the prefab's placement name; a missing placement only logs a
            // warning.
            var ad = SfLibAdPlacementManager.getAdPlacement(adPrefab.placement);

            if (ad == null)
            {
                Debug.LogWarning(
                    string.Format(
                        "Couldn't cache ad \"{0}\" because its placement could not be found. ", adPrefab.name));
                return;
            }

            // Either asks every provider listed on the placement to cache through its own
            // integration, skipping providers with no integration, or uses only the placement's
            // current integration.
            if (cacheForAllProviders)
            {
                var providers = ad.GetAdProviders();
                for (int j = 0; j < providers.Length; j++)
                {
                    var adProvider = providers[j];
                    var providerIntegration = SfLibAdPlacementManager.getAdIntegrationProvider(adProvider.getProviderName());
                    if (providerIntegration != null)
                    {
                        providerIntegration.cacheAd(adPrefab.placement, adPrefab.adType, adPrefab.rewards, adPrefab.customRewards, string.Empty, 0);
                    }
                }
            }
            else
            {
                var integration = ad.getCurrentIntegrationProvider();
                if (integration != null)
                {
                    integration.cacheAd(adPrefab.placement, adPrefab.adType, adPrefab.rewards, adPrefab.customRewards, string.Empty, 0);
                }
            }
        }

        private void InstantiateAds()
        {
            // Clones are parented under this child so they live alongside the manager.
            AdsRoot      = VerifyTransformChild(transform, "Ads");
            adInstances  = new List<SfAd>();
            adInstMainMenu    = InstantiateAd(AdMainMenu);
            adInstGameOver    = InstantiateAd(AdGameOver);
            adInstMoreGames = InstantiateAd(AdMoreGames);

            CreateRewardedAds();
        }

        private void CreateRewardedAds()
        {
            // Each FuseAd constructor already tries to cache its ad, so these start loading right
            // away.
            FreeVCAd = new FuseAd("earn_diamonds", true);
            FreeCoinsAd = new FuseAd("earn_coins", true);
            FreeBoostAd = new FuseAd("earn_boost", true);
        }

        private SfAd InstantiateAd(SfAd ad)
        {
            // Each clone is recorded in adInstances before it is returned.
            var instance = Instantiate(ad) as SfAd;
            instance.transform.parent = AdsRoot;
            adInstances.Add(instance);
            return instance;
        }

        private void DestroyAds()
        {
            if (adInstances == null)
                return;

            for (int i = 0; i < adInstances.Count; i++)
            {
                var adInstance = adInstances[i];
                if (adInstance != null)
                {
                    Destroy(adInstance.gameObject);
                }
            }
            // Nulling the list makes a second call return early.
            adInstances = null;
        }

        /// <summary>
        /// The UI is hidden before the init check, so it goes dark for uiHideTime even if the ad
        /// ends up only being cached.
        /// </summary>
        private void ShowAdWhenInitialized(SfAd ad)
        {
            HideUIForAd();
            if (ad.HasInitialized)
            {
                OnAdInitialized(ad);
                return;
            }

            // Removing before adding keeps one handler attached when this runs several times
            // before init completes.
            ad.OnInit -= WaitForAdInitialization;
            ad.OnInit += WaitForAdInitialization;
        }

        private void WaitForAdInitialization(SfAd ad)
        {
            // One-shot: the handler detaches itself so a later OnInit doesn't show the ad again.
            ad.OnInit -= WaitForAdInitialization;
            OnAdInitialized(ad);
        }

        /// <summary>
        /// If the ad can't be shown yet, this call only caches it, so a later show request is
        /// needed to display it.
        /// </summary>
        private void OnAdInitialized(SfAd ad)
        {
            if (ad.CanShowAd())
            {
                Debug.Log(string.Format("Showing ad \"{0}\"...", ad.placement));
                ad.ShowAd();
            }
            else
            {
                Debug.Log(string.Format("Caching ad \"{0}\"...", ad.placement));
                ad.CacheAd();
            }
        }

        public void ShowMainMenuAd()
        {
            if(!AdsEnabled || adInstMainMenu==null)
                return;

            ShowAdWhenInitialized(adInstMainMenu);
        }

        /// <summary>
        /// Gated only by CrossPromotionsEnabled, not by AdsEnabled, and it shows without the UI
        /// hide or the init wait.
        /// </summary>
        public void ShowMoreGames()
        {
            if (!CrossPromotionsEnabled)
                return;

            adInstMoreGames.ShowAd();
        }

        public void ShowGameOverAd()
        {
            if(!AdsEnabled || adInstGameOver==null)
                return;

            ShowAdWhenInitialized(adInstGameOver);
        }

        [ContextMenu("Test hide UI")]
        private void HideUIForAd()
        {
            // uiHideTime is 0 when the stored setting failed to parse, so this also skips hiding
            // in that case.
            if (uiHideTime == 0)
                return;

            // A hide already running is replaced; the new coroutine disables the UI again and
            // moves the deadline, so the hide lasts a full period from now.
            if (hideUICoroutine != null)
            {
                Debug.Log("Stopping old UI-hide coroutine...");
                StopCoroutine(hideUICoroutine);
            }
            hideUICoroutine = StartCoroutine(UpdateHideUI(uiHideTime));
        }

        private IEnumerator UpdateHideUI(float duration)
        {
            // The deadline is set before disabling so the UpdateManager watchdog always has a
            // current value while isHidingUI is true.
            uiHideStopTime = Time.time + duration;
            SetUIEnabled(false);

            yield return new WaitForSeconds(duration);
            SetUIEnabled(true);
            hideUICoroutine = null;
        }

        /// <summary>
        /// Toggles both the GuiManager component and its IsGuiEnabled flag, plus the MenuManager
        /// component; isHidingUI mirrors the state for the watchdog.
        /// </summary>
        private void SetUIEnabled(bool enabled)
        {
            GuiManager guiManager = GuiManager.Instance;
            guiManager.enabled = enabled;
            guiManager.IsGuiEnabled = enabled;

            AwesomeEngine.Gui.Menu.MenuManager menuManager = AwesomeEngine.Gui.Menu.MenuManager.Instance;
            menuManager.enabled = enabled;

            isHidingUI = !enabled;
        }

        /// <summary>
        /// Covers only the main-menu and game-over placements, looked up by their prefabs'
        /// placement names.
        /// </summary>
        public void StartAdCooldowns()
        {
            Debug.Log("Ad cooldowns started.");
            StartAdCooldown(AdMainMenu);
            StartAdCooldown(AdGameOver);
        }

        public void StartAdCooldown(SfAd adPrefab)
        {
            try
            {
                var ad = SfLibAdPlacementManager.getAdPlacement(adPrefab.placement);
                var providers = ad.GetAdProviders();
                foreach (var provider in providers)
                {
                    if(provider==null)
                        continue;

                    // Seconds since startup, truncated to a whole number, become each provider's
                    // last impression time.
                    provider._last_impression_time = (long)Time.realtimeSinceStartup;
                }
                Debug.Log(string.Format("Global ad cooldowns for placement \"{0}\" have been started.", adPrefab.placement));
            }
            catch (Exception e)
            {
                Debug.LogError(
                    string.Format("There was an exception of type \"{0}\" when trying to start ad cooldowns.", e.GetType().Name));
            }
        }

        public void SetAdsRemoved(bool removed)
        {
            PlayerPrefs.SetInt(ppKeyAdsRemoved, removed ? 1 : 0);
            // Saved immediately so the purchase state persists even if the app stops soon after.
            PlayerPrefs.Save();
        }

        private void InitializeSettings()
        {
            // Both flags are always set to true here; nothing else in this class changes
            // CrossPromotionsEnabled.
            AdsEnabledForPlatform = true;
            CrossPromotionsEnabled = true;

            if (PlayerPrefs.HasKey(ppKeyUIHideTime))
            {
                var s = PlayerPrefs.GetString(ppKeyUIHideTime);
                // On a parse failure, TryParse writes 0 to uiHideTime, which turns UI hiding off.
                float.TryParse(s, out uiHideTime);
            }
        }
    }
}
