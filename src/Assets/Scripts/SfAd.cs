/*
 * Drives one ad placement through a state machine polled in Update. ShowAd, CacheAd and the
 * provider callbacks only set flags, and every transition happens on a later Update. Init looks up
 * the Sparrow instance, the placement and a provider that supports the configured ad type and
 * rewards. When a provider fails or has no ad, nextProvider walks the placement's provider list,
 * and when none remain the component turns invalid. An invalid component waits in
 * STATE_INVALIDATED until a new show or cache request restarts it from limbo. A finished show
 * bumps a static impression counter and invalidates, so the next request re-initializes.
 */
using UnityEngine;
using System;

public class SfAd : MonoBehaviour {
    /// <summary>
    /// NotSet and Discretionary share Off's value, so they compare equal to Off everywhere below.
    /// </summary>
    public enum Rewards
    {
        Off,
        Optional,
        Required,
        NotSet = Off,
        Discretionary = Off
    }

    /// <summary>
    /// NotSet and Difference are aliases of Off, the same as in Rewards.
    /// </summary>
    public enum CustomRewards
    {
        Off,
        Optional,
        Required,
        NotSet = Off,
        Difference = Off
    }

    /// <summary>
    /// ScreenAd and Fullscreen equal Interstitial. Show reports every other type as "moregames"
    /// when it tracks the impression.
    /// </summary>
    public enum AdType
    {
        Interstitial,
        MoreApps,
        ScreenAd = Interstitial,
        Fullscreen = Interstitial
    }

    public enum AdShowMode
    {
        Manual,     // user must call show/do not show
        Start,      // cache and show at unity start
        OnClick,     // preload ad, show on click-message
        AppResume
    }

    /// <summary>
    /// Returned by Show. Update moves to STATE_SHOWING on SUCCESS and to STATE_FINDING_PROVIDER on
    /// PROVIDER_HAS_NO_AD. Any other result moves to STATE_INVALIDATED.
    /// </summary>
    private enum enSHOW_RESULTS
    {
        SUCCESS,
        INVALIDATED,
        NO_SPARROW,
        PROVIDER_HAS_NO_AD,
        NO_AD_PLACEMENT_ENABLED
    }
    
    /// <summary>
    /// Shared by all SfAd instances. It is incremented only in onShowDoneIntegration, when a show
    /// for this placement finishes.
    /// </summary>
    public static int impressionCount = 0;

    public delegate void AdEvent(SfAd ad);
    /// <summary>
    /// Raised at most once per component, on the first successful Init. _hasSendInitEvent stays
    /// true, so a later re-init from limbo does not raise it again.
    /// </summary>
    public event AdEvent OnInit;
    /// <summary>
    /// Raised from Update in the caching state, one frame or more after the provider's callback,
    /// never from inside the callback.
    /// </summary>
    public event AdEvent OnCache;
    /// <summary>
    /// Raised by Cache when the component is already invalid. It is also raised in the caching
    /// state when providers run out, or when caching is aborted or invalid.
    /// </summary>
    public event AdEvent OnCacheFailed;


    public AdType adType;
    /// <summary>
    /// Start makes the first successful Init cache and then show at once. OnClick only changes what
    /// OnClick does.
    /// </summary>
    public AdShowMode adShowMode = AdShowMode.Start;
    public string placement = "main";
    /// <summary>
    /// Read only when adShowMode is not Start. It makes the first Init cache without showing
    /// afterwards.
    /// </summary>
    public bool cacheOnStart = false;

    public Rewards rewards;
    public CustomRewards customRewards;
    public string customRewardItem;
    public int customRewardQuantity;

    private Sparrow sf;
    private SfLibAdPlacement _adPlacement;
    private SfLibAdIntegration _currentProvider;
    /// <summary>
    /// Set by failed Init checks, by an exhausted provider list and by a finished show. It is
    /// cleared only in STATE_INVALIDATED, when a new request triggers a re-init.
    /// </summary>
    public bool invalid = false;

    /// <summary>
    /// Copied from customRewardItem in Init. It is reset to null, with quantity 0, when the item
    /// lookup fails, and providers then receive those values.
    /// </summary>
    private String uidVG;
    private int quantityVG;

    /// <summary>
    /// Holds the quota result from the last Init that found the placement. The disabled-placement
    /// return leaves the old value.
    /// </summary>
    private Boolean hadQuotaLimit;
    private Boolean _hasSendInitEvent = false;

    /// <summary>
    /// Stays true after the first successful initialization, even if the component later becomes
    /// invalid.
    /// </summary>
    public Boolean HasInitialized
    {
        get { return _hasSendInitEvent; }
    }

    static public Boolean IsAdActive()
    {
        return SfTeldanexAdsConfig.IsAdActive();
    }

    private void Start () 
    {
    }

    /// <summary>
    /// Each failure sets invalid and clears the pending show and cache flags. Clearing them keeps
    /// STATE_INVALIDATED from sending the component straight back to limbo on the next frame.
    /// </summary>
    void Init()
    {
        this.sf = Sparrow.GetInstance();

        if (this.sf == null) 
        {
            Debug.LogWarning ("No Sparrow instance available!");
            this.invalid = true;
        } 
        else 
        {
			if(sf.IsAdPlacementEnabled(placement) == false) {
				this.invalid = true;
				this._cacheAd = false;
				this._showAd = false;
				Debug.LogWarning("Ad Placement disabled or Empty.");
				return;
			}
            _adPlacement = SfLibAdPlacementManager.getAdPlacement(this.placement);
            if(_adPlacement != null) 
            {
                _adPlacement.resetFirstProvider ();
                this.hadQuotaLimit = _adPlacement.appliedQuotaLimit();
                if(!this.hadQuotaLimit) 
                {
                    this._currentProvider = _adPlacement.getCurrentIntegrationProvider();
                    if(this._currentProvider != null) 
                    {
                        // The provider is hooked before the reward checks, so any later exit still
                        // leaves a provider that releaseCurrentProvider can unhook.
                        this.hookCurrentProvider();
                        this.uidVG = this.customRewardItem;
                        this.quantityVG = this.customRewardQuantity;
                        // Only a warning: an empty item with Optional or Required continues into
                        // the support check.
                        if(this.customRewards != CustomRewards.Off) {
                            if(this.uidVG == null || this.uidVG.Length == 0) 
                            {
                                Debug.LogWarning ("Custom reward item not set!");
                            }
                        }

                        if(this.uidVG != null && this.uidVG.Length > 0)
                        {
                            // An unknown item drops the custom reward. With Required, the ad
                            // cannot be served, so init fails. Otherwise it goes on without the
                            // item.
                            if(this.sf.VgGetItem(this.uidVG) == null) 
                            {
                                Debug.LogWarning ("Virtual Good item doesn't exist.");
                                this.uidVG = null;
                                this.quantityVG = 0;
                                if(this.customRewards == CustomRewards.Required) {

                                    this._cacheAd = false;
                                    this._showAd = false;
                                    this.invalid = true;
                                    return;
                                }
                            }
                        }

                        // nextProvider itself skips further unsupported providers, and it sets
                        // invalid when the list is exhausted.
                        if(!this._currentProvider.checkSupport(adType, rewards, customRewards, uidVG, quantityVG)) 
                        {
                            Debug.LogWarning("Not Supported - reward:" + rewards + " - customRewards:" + customRewards);
                            nextProvider ();
                            
                            if(this._currentProvider == null)
                            {
                                Debug.LogWarning ("Out of ad providers");
                                this._cacheAd = false;
                                this._showAd = false;
                                this.invalid = true;
                            }
                        } 
                    } 
                    else 
                    {
                        Debug.LogWarning("No ad provider found for placement: " + placement);
                        this._cacheAd = false;
                        this._showAd = false;
                        this.invalid = true;
                    }
                } 
                else 
                {
                    Debug.Log("Ad quota limit reached");
                    this._cacheAd = false;
                    this._showAd = false;
                    this.invalid = true;
                }
            } 
            else 
            {
                Debug.LogWarning("Unknown ad placement: " + placement);
                this._cacheAd = false;
                this._showAd = false;
                this.invalid = true;
            }
        }
    }


    private enum enSTATES
    {
        STATE_LIMBO,
        STATE_INITIALIZED,
        STATE_CACHING,
        STATE_CACHED,
        STATE_TRYING_TO_SHOW,
        STATE_FINDING_PROVIDER,
        STATE_SHOWING,
        STATE_INVALIDATED
    }

    /// <summary>
    /// Trace for adShowMode Start: LIMBO runs Init and moves to CACHING, which calls Cache. The
    /// provider's callback sets _cached, and the next frame raises OnCache and moves to
    /// TRYING_TO_SHOW. A successful Show moves to SHOWING. onShowDone sets invalid, giving
    /// INVALIDATED, which waits for ShowAd or CacheAd to return to LIMBO.
    /// </summary>
    void Update()
    {
        switch(_state)
        {
            case enSTATES.STATE_LIMBO:
                this.Init();
                if(!this.invalid)
                {
                    if(!this._hasSendInitEvent){
                        _hasSendInitEvent = true;
                        Debug.Log("SfAd " + base.gameObject.name + " - initialized");
                        if(OnInit != null)
                            OnInit(this);
                    }
                
                    // Clearing _cacheAd here drops any cache request made before init, because a
                    // cache is starting anyway.
                    if(this.adShowMode == AdShowMode.Start)
                    {
                        this._showAfterCache = true;
                        this._cacheAd = false;
                        ChangeState(enSTATES.STATE_CACHING);
                    }
                    else if(this.cacheOnStart)
                    {
                        this._showAfterCache = false;
                        this._cacheAd = false;
                        ChangeState(enSTATES.STATE_CACHING);
                    }
                    else
                    {
                        ChangeState(enSTATES.STATE_INITIALIZED);
                    }
                }
                else
                {
                    Debug.Log(base.gameObject.name + " - Invalidated");
                    ChangeState(enSTATES.STATE_INVALIDATED);
                }
                break;
            case enSTATES.STATE_INVALIDATED:
                // The request flags stay set through the re-init. The state reached after limbo
                // then consumes them, for example STATE_INITIALIZED turning _showAd into
                // cache-then-show.
                if(this._showAd || this._cacheAd)
                {
                    this.invalid = false;
                    this.releaseCurrentProvider();
                    ChangeState(enSTATES.STATE_LIMBO);
                }
                break;
            case enSTATES.STATE_INITIALIZED:
                // A show request takes priority over a cache request, and a show always caches
                // first.
                if(this._showAd)
                {
                    this._showAd = false;
                    this._showAfterCache = true;
                    ChangeState(enSTATES.STATE_CACHING);
                }
                else
                if(this._cacheAd)
                {
                    this._cacheAd = false;
                    this._showAfterCache = false;
                    ChangeState(enSTATES.STATE_CACHING);
                }
                break;
            case enSTATES.STATE_TRYING_TO_SHOW:
                enSHOW_RESULTS showResult = this.Show();
                if(showResult == enSHOW_RESULTS.SUCCESS)
                    ChangeState(enSTATES.STATE_SHOWING);
                else if(showResult == enSHOW_RESULTS.PROVIDER_HAS_NO_AD)
                    ChangeState(enSTATES.STATE_FINDING_PROVIDER);
                else
                    ChangeState(enSTATES.STATE_INVALIDATED);
                break;
            // The next provider is asked to show directly, without a new cache call.
            case enSTATES.STATE_FINDING_PROVIDER:
                this.nextProvider();
                if(this._currentProvider != null)
                {
                    ChangeState(enSTATES.STATE_TRYING_TO_SHOW);
                }
                else
                {
                    ChangeState(enSTATES.STATE_INVALIDATED);
                }
                break;
            case enSTATES.STATE_CACHING:
                // The first ShowAd during caching is folded in as show-after-cache. A second one
                // sets _abortCache and leaves _showAd set, so the invalidated state restarts from
                // limbo with that request.
                if(this._showAd)
                {
                    if(!this._nextShowAdWhileCachingShouldReset)
                    {
                        this._showAd = false;
                        this._showAfterCache = true;
                        this._nextShowAdWhileCachingShouldReset = true;
                    }
                    else
                        this._abortCache = true;
                }
                
                // Completion is checked before provider failure and abort, so a cache that
                // finished in the same frame as an abort still counts.
                if(this._cached)
                {
                    this._cached = false;
                    if(OnCache != null)
                        OnCache(this);
                    if(this._showAfterCache)
                    {
                        this._showAfterCache = false;
                        ChangeState(enSTATES.STATE_TRYING_TO_SHOW);
                    }
                    else
                        ChangeState(enSTATES.STATE_CACHED);
                }
                else if(this._nextCacheProvider)
                {
                    // The flag is cleared before nextProvider, so only a fresh failure callback
                    // from the new provider triggers another step.
                    this._nextCacheProvider = false;
                    this.nextProvider();
                    if(this._currentProvider != null) {
                        Cache();
                    } else {
                        if(OnCacheFailed != null)
                            OnCacheFailed(this);
                        ChangeState(enSTATES.STATE_INVALIDATED);
                    }
                }
                else if(this.invalid || this._abortCache)
                {
                    //abort cache
                    this._abortCache = false;
                    if(OnCacheFailed != null)
                        OnCacheFailed(this);
                    ChangeState(enSTATES.STATE_INVALIDATED);
                }
                break;
                
            case enSTATES.STATE_CACHED:
                if(this._showAd)
                {
                    this._showAd = false;
                    ChangeState(enSTATES.STATE_TRYING_TO_SHOW);
                }
                else if(this._cacheAd)
                {
                    releaseCurrentProvider();
                    ChangeState(enSTATES.STATE_LIMBO);//reset state, also check in Update
                }
                break;
            
            case enSTATES.STATE_SHOWING:
                // onShowDoneIntegration sets invalid when the show ends, which lands here. A
                // request that arrives before that restarts directly.
                if(this.invalid)
                {
                    ChangeState(enSTATES.STATE_INVALIDATED);
                }
                else if(this._showAd || this._cacheAd)
                {
                    this.releaseCurrentProvider();
                    ChangeState(enSTATES.STATE_LIMBO);
                }
                break;
        }
    }
    
    /// <summary>
    /// Only entering CACHING has side effects. The per-cache flags are reset before Cache(), so a
    /// provider callback raised during that call sets a flag that is kept. _state is assigned last.
    /// </summary>
    void ChangeState(enSTATES newState)
    {
        switch(newState)
        {
            case enSTATES.STATE_CACHING:
                this._nextShowAdWhileCachingShouldReset = false;
                this._abortCache = false;
                this._cached = false;
                this._nextCacheProvider = false;
                Cache();
                break;
        }
        
        this._state = newState;
    }
    
    /// <summary>
    /// Starting in limbo makes the first Update run Init.
    /// </summary>
    private enSTATES _state = enSTATES.STATE_LIMBO;
    /// <summary>
    /// Request flags set by ShowAd and CacheAd, and consumed in Update.
    /// </summary>
    private Boolean _showAd = false;
    private Boolean _cacheAd = false;
    /// <summary>
    /// Set by the provider callbacks and read only in the caching state.
    /// </summary>
    private Boolean _nextCacheProvider = false;
    private Boolean _cached = false;
    private Boolean _showAfterCache = false;
    /// <summary>
    /// Marks that one show request has already been folded into the current cache, so the next one
    /// aborts it.
    /// </summary>
    private Boolean _nextShowAdWhileCachingShouldReset = false;
    private Boolean _abortCache = false;


    #region global functions

    /// <summary>
    /// Unhooks the provider callbacks so the provider no longer calls into this component.
    /// </summary>
    void OnDestroy()
    {
        this.releaseCurrentProvider();
    }

    public Boolean AppliedQuotaLimit() 
    {
        return this.hadQuotaLimit;
    }

    /// <summary>
    /// Returns false before a provider is chosen and after it is released, for example once a show
    /// has finished.
    /// </summary>
    public Boolean CanShowAd()
    {
        if(this._currentProvider == null)
        {
            return false;
        }
        else
        {
            return this._currentProvider.canShowAd(placement, adType, rewards, customRewards, uidVG, quantityVG);
        }
    }

    /// <summary>
    /// Only sets a flag. What it does depends on the state at the next Update: it starts a cache,
    /// restarts from limbo or is ignored.
    /// </summary>
    public void CacheAd()
    {
        Debug.Log(base.gameObject.name + " - Cache request!");
        this._cacheAd = true;
    }
    
    /// <summary>
    /// The result arrives later through onCacheIntegration or onCacheFailedIntegration. When
    /// invalid, failure is reported right away instead.
    /// </summary>
    void Cache()
    {
        if(this.invalid)
        {
            if(OnCacheFailed != null)
                OnCacheFailed(this);
        }
        else
            this._currentProvider.cacheAd(placement, adType, rewards, customRewards, uidVG, quantityVG);
    }


    public void ShowAd() 
    {
        Debug.Log("Show ad request");
        this._showAd = true;
    }

    /// <summary>
    /// On success, it records the impression with Sparrow, has the provider show the ad and starts
    /// the shared SfAdBlocker window.
    /// </summary>
    enSHOW_RESULTS Show() 
    {
        if (this.invalid)   
            return enSHOW_RESULTS.INVALIDATED;

        if (this.sf == null) 
        {
            return enSHOW_RESULTS.NO_SPARROW;
        }
        else 
        {
			// The placement is checked again because it may have been disabled after Init.
			if(sf.IsAdPlacementEnabled(placement)) {
				if(_currentProvider.canShowAd(placement, adType, rewards, customRewards, uidVG, quantityVG)) {
                    sf.TrackAdImpression (placement, this._currentProvider.getName(), (this.adType == AdType.Interstitial)?"interstitial":"moregames");
					_currentProvider.showAd(placement, adType, rewards, customRewards, uidVG, quantityVG);
                    
                    sf._adBlocker.Block();
                    return enSHOW_RESULTS.SUCCESS;
				}	
				else
				{
					return enSHOW_RESULTS.PROVIDER_HAS_NO_AD;
				}
			}
			else
			{
				return enSHOW_RESULTS.NO_AD_PLACEMENT_ENABLED;
			}
        }
        
    }

    #endregion
    private double getEncodedProvider(string prov)
    {
        double val = 0.0;
        for(int i=0; i<prov.Length; i++)
        {
            char c = prov[i];
            val += c << i;
        }
        return val;
    }

    private string rewardsString(Rewards rwd)
    {
        switch(rwd) {
            case Rewards.Off:
                return "off";
            case Rewards.Optional:
                return "optional";
            case Rewards.Required:
                return "required";
        }
        return "";
    }

    private string customRewardsString(CustomRewards rwd)
    {
        switch(rwd) {
            case CustomRewards.Off:
                return "off";
            case CustomRewards.Optional:
                return "optional";
            case CustomRewards.Required:
                return "required";
        }
        return "";
    }



    /// <summary>
    /// Removing with new delegate instances works because delegate equality compares the target and
    /// the method. It does nothing when no provider is held.
    /// </summary>
    private void releaseCurrentProvider()
    {
        if(this._currentProvider != null)
        {
            this._currentProvider.onCache -= new SfLibAdIntegration.IntegrationEvent(this.onCacheIntegration);
            this._currentProvider.onCacheFailed -= new SfLibAdIntegration.IntegrationEvent(this.onCacheFailedIntegration);
            this._currentProvider.onShowDone -= new SfLibAdIntegration.IntegrationEvent(this.onShowDoneIntegration);
            this._currentProvider = null;
        }
    }
    private void hookCurrentProvider() {
        _currentProvider.onCache += new SfLibAdIntegration.IntegrationEvent(this.onCacheIntegration);
        _currentProvider.onCacheFailed += new SfLibAdIntegration.IntegrationEvent(this.onCacheFailedIntegration);
        _currentProvider.onShowDone += new SfLibAdIntegration.IntegrationEvent(this.onShowDoneIntegration);
    }
    /// <summary>
    /// Each unsupported provider is skipped by a recursive call. Example with A current, B
    /// unsupported and C supported: release A and hook B, the check fails, recurse, release B and
    /// hook C, then stop.
    /// </summary>
    private void nextProvider()
    {
        this.releaseCurrentProvider();

        this._adPlacement.requestNextProvider();
        this._currentProvider = this._adPlacement.getCurrentIntegrationProvider();
        if(this._currentProvider != null)
        {
            this.hookCurrentProvider();

            if(!this._currentProvider.checkSupport(adType, rewards, customRewards, uidVG, quantityVG)) {
                this.nextProvider();
            }
        }
        else
        {
            Debug.Log ("Out of adz providers for placement: " + placement);
            this.invalid = true;
        }
    }

    /// <summary>
    /// Forwards to ShowAd only in OnClick mode. Other modes ignore the click.
    /// </summary>
    void OnClick()
    {
        if(this.adShowMode == AdShowMode.OnClick)
        {
            Debug.Log("Show ad click!");
            this.ShowAd();
        }
    }

    /// <summary>
    /// Callbacks carry a placement name, and events for other placements are ignored. It only sets
    /// a flag that the caching state reads.
    /// </summary>
    void onCacheIntegration(string epl) {
        if(this.invalid) return;
        if(this.placement.CompareTo(epl) != 0) return;
        this._cached = true;
    }
    
    void onCacheFailedIntegration(string epl) {
        if(this.invalid) return;
        if(this.placement.CompareTo(epl) != 0) return;
        this._nextCacheProvider = true;
    }
    
    /// <summary>
    /// Ends this component's use of the provider. Setting invalid moves STATE_SHOWING to
    /// STATE_INVALIDATED on the next Update.
    /// </summary>
    void onShowDoneIntegration(string epl) {
        if(!this.invalid && this.placement.CompareTo(epl) == 0) {
            SfAd.impressionCount ++;
            this.releaseCurrentProvider();
            this.invalid = true;
        }
    }

}
