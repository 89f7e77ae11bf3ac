/*
 * Boots the app from a single persistent component and then serves as its facade for currency,
 * goods, ads, levels, purchases and event tracking. Start is a coroutine that loads
 * SparrowConfigIO, counts the boot, creates the install date and user id, and applies the bundled
 * settings and then the fetched or cached online settings into SfLibUserData config. It then
 * optionally waits for a Fuse SDK session with a timeout, and sets up ad placements, currency,
 * goods and the biller. Update waits for the biller-complete flag, then raises OnOnlineSettings,
 * broadcasts SfStart, tracks start events and loads the start scene, once. Currency and goods
 * quantities live in PlayerPrefs, and every change raises a C# event and a tracking call that
 * reaches the Fuse SDK only while isFuseEnabled is set. Biller callbacks are tracked and then
 * routed either to the public purchase events or to the promo outcome, depending on
 * _promoPurchase.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Text;
using AppLift;

/// <summary>
/// Main script for Sparrow that can/has to be added to a scene.
/// </summary>
public class Sparrow : MonoBehaviour
{
	/// <summary>
	/// Android store/platform where the game is built for.
	/// </summary>
	public enum AndroidStore
	{
		/// <summary>
		/// Google Play store.
		/// </summary>
		GooglePlay,
		/// <summary>
		/// Amazon store.
		/// </summary>
		Amazon,
		/// <summary>
		/// Nokia store (formerly known as Ovi).
		/// </summary>
		NokiaStore,
		/// <summary>
		/// Unspecified custom store.
		/// </summary>
		AndroidOther
	}
	
	/// <summary>
	/// Reads the store that SparrowConfigIO holds; the setter is empty, so assignments have no
	/// effect. Start calls SparrowConfigIO.Load before the first read of this value in its own
	/// flow.
	/// </summary>
	public AndroidStore androidStore
	{
		get { return SparrowConfigIO._store; }
		private set {}
	}

	/// <summary>
	/// Online settings URL.
	/// NOTE: Only for internal use. DON'T CHANGE!
	/// </summary>
	public const string onlineSettingsUrl = "https://settings-host.example/";
	
	// PlayerPrefs keys
	private const string ppKeyStartupMessageConfirmCount = "STARTUP_MESSAGE_CONFIRM_COUNT";

	// PlayerPrefs key constants
	private const string C_VC_AMOUNT = "sf.vc.amount";
	/// <summary>
	/// The quantity key of a virtual good is this prefix plus the good's GameObject name, so
	/// renaming the object orphans its stored quantity.
	/// </summary>
	private const string C_VG_QPREFIX 	= "sf.vgq.";
	private const string C_INSTALLDATE 	= "sf.installdate";
	/// <summary>
	/// Holds the user id string that initUidAndInstallSettings creates once and that
	/// getOnlineSettingsUrl sends as "uid".
	/// </summary>
	private const string C_UID 			= "sf.uid";
	/// <summary>
	/// Start increments this once per launch before the settings URL is built.
	/// </summary>
	private const string C_BOOTCOUNT 	= "sf.bootcnt"; 

	public string teldanexId;

	/// <summary>
	/// When the store is Amazon and this is set, initBiller marks the biller complete at once
	/// instead of waiting for OnBillerReady.
	/// </summary>
	public bool _amazonTestBuild;

	/// <summary>
	/// Index i of this array pairs with config key "sf_ad_"+i; initAdPlacements syncs the two in
	/// either direction.
	/// </summary>
	public string[] adPlacements;

	/// <summary>
	/// Fallback start balance, used only when config lacks "sf-vc-start-amount" and no balance has
	/// been stored yet.
	/// </summary>
	public int vcInitialAmount;
	/// <summary>
	/// Loaded by Update after initialization; on a first start with startSceneFirstLaunch set, it
	/// is nulled so only the first-launch scene loads.
	/// </summary>
	public string startScene;
	public string startSceneFirstLaunch;

	/// <summary>
	/// Created in Awake when nothing was assigned in the inspector.
	/// </summary>
	[HideInInspector] public SfAdBlocker _adBlocker;

	/// <summary>
	/// Drives Update; it stays at LIMBO, the first enum value, until Start reaches its end and sets
	/// INITIALIZING_BILLER.
	/// </summary>
	private enSparrowState _state;			// internal state
	/// <summary>
	/// Set in Awake; if several instances wake, the last one wins.
	/// </summary>
	private static Sparrow instance = null;	// singleton-instance-var
	/// <summary>
	/// True only after a network response parsed with a "settings" root during this launch; cached
	/// settings never set it.
	/// </summary>
	private bool gotOnlineSettings = false;
	/// <summary>
	/// Held for OnOnlineSettings subscribers, who receive it once the biller completes.
	/// </summary>
	private XDocument onlineSettingsDoc = null;
	private bool isFirstTimeStart = false;
	private string userUID = null;
	[SerializeField]
	public bool _onlineSettings = true;

	/// <summary>
	/// Besides the warning, this makes initAdPlacements let inspector placements overwrite config
	/// and read them first.
	/// </summary>
	public bool developmentMode = true;
	public string vcName = "Coins";

	/// <summary>
	/// Set by InitiatePurchase; the biller callbacks use it to decide between the normal purchase
	/// events and the promo outcome.
	/// </summary>
	private bool _promoPurchase = false;
	/// <summary>
	/// Set by OnBillerReady or by the shortcut in initBiller, and consumed exactly once by Update.
	/// </summary>
	private bool _billerInitCompleted = false;

	private float _timeToQuit;

	/// <summary>This event is called whenever the virtual currency (VC)-amount is changed.</summary>
	/// <param name='oldAmount'>The old amount (before the change).</param>
	/// <param name='newAmount'>The new amount (after the change).</param>
	public event EventChangeVC OnChangeVC;
	public delegate void EventChangeVC(int oldAmount, int newAmount);

	/// <summary>This event is called whenever the user gets rewarded with virtual currency (VC).</summary>
	/// <param name="oldAmount">The old amount (before the change).</param>
	/// <param name="newAmount">The new amount (after the change).</param>
	/// <param name="source">The reward source.</param>
	public event EventRewardVC OnRewardVC;
	public delegate void EventRewardVC(int oldAmount, int newAmount, string source);

	/// <summary>This event is called whenever the a virtual-goods (VG) quantity is changed.</summary>
	/// <param name='vg'>The object of the VG.</param>
	/// <param name='oldQuantity'>The old quantity (before the change).</param>
	/// <param name='newQuantity'>The new quantity (after the change).</param>
	public event EventChangeVG OnChangeVG;
	public delegate void EventChangeVG(SfVirtualGood vg, int oldQuantity, int newQuantity);

	/// <summary>This event is called whenever the a virtual-goods (VG) quantity is changed by a reward.</summary>
	/// <param name='vg'>The object of the VG.</param>
	/// <param name='oldQuantity'>The old quantity (before the change).</param>
	/// <param name='newQuantity'>The new quantity (after the change).</param>
	/// <param name='source'>The source from where it was rewarded.</param>
	public event EventRewardVG OnRewardVG;
	public delegate void EventRewardVG(SfVirtualGood vg, int oldQuantity, int newQuantity, string source);

	/// <summary>This event is called whenever the increase or decrease of a virtual-good (VG) quantity was rejected (e.g max quantity reached).</summary>
	public event EventRewardVGRejected OnRewardVGRejected;
	public delegate void EventRewardVGRejected();

	/// <summary>This event is called when a status for a level is changed, that was defined in the config group.</summary>
	/// <param name='info'>The level state.</param>
	public event EventLevel OnLevelComplete;
	/// <summary>This event is called when a status for a level is changed, that was defined in the config group.</summary>
	/// <param name='info'>The level state.</param>
	public event EventLevel OnLevelFailed;
	/// <summary>This event is called when a status for a level is changed, that was defined in the config group.</summary>
	/// <param name='info'>The level state.</param>
	public event EventLevel OnLevelUnlock;
	public delegate void EventLevel(SfLibLevelUserState levelState);

	public event EventOnlineSettings OnOnlineSettings;
	public delegate void EventOnlineSettings(XDocument onlineSettings);

	public event System.Action<string> onPurchaseCancelled;
	public event System.Action<string> onPurchaseComplete;
	public event System.Action<string> onPurchaseFailed;
	public event System.Action<string> onPurchaseRefunded;
	public event System.Action<bool> onTransactionsRestored;
	public event System.Action onRequestPromo;
	public event System.Action onPromoPurchased;
	public event System.Action onPromoNotPurchased;

	/// <summary>
	/// Stored immediately on each set and sent as "ok" in the settings URL; it reads 0 until first
	/// set.
	/// </summary>
	public int StartupMessageConfirmCount {
		get { return PlayerPrefs.GetInt(ppKeyStartupMessageConfirmCount); }
		set { 
			PlayerPrefs.SetInt(ppKeyStartupMessageConfirmCount, value);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Renaming the GameObject to the type name "Sparrow" is what makes the
	/// "/Sparrow/virtualGoods/" and "/Sparrow/levels/" paths used by the lookup methods resolve.
	/// </summary>
	void Awake() {
		if(_adBlocker == null)
			_adBlocker = gameObject.AddComponent<SfAdBlocker>();

		name = this.GetType().ToString();

		// Keeps this object alive across the scene loads that Update itself triggers.
		DontDestroyOnLoad(this);
		instance = this;

		if(developmentMode) {
			UnityEngine.Debug.LogWarning("WARNING: App is running in development (debug) mode. Don't use this setting for a release build!");
		}
	}
	
	/// <summary>
	/// NOTE: FOR INTERNAL USE ONLY!
	/// </summary>
	/// <returns><c>true</c> if it is the first time that the app is started</returns>
	public bool IsFirtTimeStart()
	{
		return isFirstTimeStart;
	}

	/// <summary>
	/// Returns the current bootcount.
	/// </summary>
	/// <returns>The current bootcount</returns>
	public int GetBootCount()
	{
		// Start increments before anything reads this, so the first launch already returns 1.
		return PlayerPrefs.GetInt(C_BOOTCOUNT, 1);
	}
	
	/// <summary>
	/// Seeds the balance only when the key is missing, marked by the -1 sentinel; a stored 0 counts
	/// as present, so a spent-out player is not refilled.
	/// </summary>
	private void initVirtualCurrency()
	{
		vcName = SfLibUserData.GetConfig("sf-vc-name", vcName);

		if(PlayerPrefs.GetInt(C_VC_AMOUNT, -1) == -1)
		{
			PlayerPrefs.SetInt(C_VC_AMOUNT, SfLibUserData.GetConfigInt("sf-vc-start-amount", vcInitialAmount));
			PlayerPrefs.Save();
		}
	}

	public void OnApplicationPause(bool pause){
		Debug.Log("PAUSE -> " + pause);
	}

	/// <summary>
	/// On the GooglePlay store with showAd set, it shows an interstitial and quits after a delay so
	/// the ad can appear; in every other case it quits immediately.
	/// </summary>
	public void Quit(bool showAd = true) {
		if(androidStore == AndroidStore.GooglePlay && showAd == true) {
	
			AppBrain.GetAds().ShowInterstitial(true);

			StartCoroutine(DelayedQuit());

		}
		else
			Application.Quit();
	}

	/// <summary>
	/// Uses realtimeSinceStartup, so the 2 second wait holds even when Time.timeScale is 0.
	/// </summary>
	IEnumerator DelayedQuit() {
		_timeToQuit = Time.realtimeSinceStartup + 2.0f;
		while (Time.realtimeSinceStartup < _timeToQuit) {
			yield return null;
		}
		Application.Quit();
	}

	private void initVirtualGoods()
	{
		// Only goods that Unity finds as loaded, active objects are registered; initVirtualGood
		// always returns true, so every one found is added.
		SfVirtualGood[] vgs = FindObjectsOfType(typeof(SfVirtualGood)) as SfVirtualGood[];
		foreach(SfVirtualGood vg in vgs)
		{
			if(initVirtualGood(vg))
				virtualGoods.Add(vg);
		}
	}
	
	/// <summary>
	/// Writes initialQuantity only when no quantity is stored, so later launches keep the player's
	/// count.
	/// </summary>
	private bool initVirtualGood(SfVirtualGood vg)
	{
		string key = C_VG_QPREFIX + vg.gameObject.name;
		if (PlayerPrefs.GetInt(key, -1) == -1)
		{
			PlayerPrefs.SetInt(key, vg.initialQuantity);
			PlayerPrefs.Save();
		}
		return true;
	}

	/// <summary>
	/// Filled once by initVirtualGoods during Start and returned as-is by VgGetAllItems, so callers
	/// share this list.
	/// </summary>
	private List<SfVirtualGood> virtualGoods = new List<SfVirtualGood>();


	/// <summary>
	/// Disabled placements as lowercase names, each bracketed by semicolons, e.g. ";" then ";menu;"
	/// then ";menu;level;" after two disables.
	/// </summary>
	private string adPlacesDisabled = ";";
	/// <summary>
	/// Lets the first Fuse config pass without reloading placements, because Start calls
	/// initAdPlacements itself after the session wait.
	/// </summary>
	private bool skipFirst = true; 


	/// <summary>
	/// First pass: a non-empty inspector entry is written to "sf_ad_"+i when config has none or in
	/// development mode; otherwise the slot is replaced by the config value. Second pass:
	/// placements are registered from index 0 upward.
	/// </summary>
	private void initAdPlacements() {

		if(adPlacements != null) {
			for(int i = 0; i < adPlacements.Length; i++) {

				if(adPlacements[i] != null) {
					if(adPlacements[i].Length > 0 && (SfLibUserData.GetConfig("sf_ad_"+i, "").Length == 0 || developmentMode)) {
						SfLibUserData.SetConfig("sf_ad_"+i, this.adPlacements[i]);
					}
					else
						adPlacements[i] = SfLibUserData.GetConfig("sf_ad_"+i, "");
				}
			}
		}

		// Stops at the first missing or empty entry; with sf_ad_0="a", sf_ad_1="b" and sf_ad_2
		// empty, only a and b register, and anything after a gap is ignored.
		bool load = true;
		int ix = 0;
		while(load) {

			string pl;
			if(developmentMode && ix < adPlacements.Length)
				pl = adPlacements[ix];
			else
				pl = SfLibUserData.GetConfig("sf_ad_"+ix, "");

			if(pl != null && pl.Length > 0) {
				SfLibAdPlacementManager.addAdPlacement(pl);
			}
			else
			   load = false;
			ix += 1;
		}
		// Removing before adding keeps a single subscription when onFuseConfig calls this again.
		SfLibAdPlacementManager.onRequestPromo -= RequestPromo;
		SfLibAdPlacementManager.onRequestPromo += RequestPromo;
	}

	/// <summary>
	/// The check is case-insensitive, and the semicolon brackets stop "ad" from matching inside
	/// ";bad;". Null or empty names report disabled.
	/// </summary>
	public bool IsAdPlacementEnabled(string placement)
	{
		if(placement == null || placement.Length == 0)
			return false;
		
		placement = ";" + placement.ToLower() + ";";
		return adPlacesDisabled.IndexOf(placement) <= -1;
	}

	/// <summary>
	/// Enabling replaces the bracketed name with one ";", keeping the list well formed; the guards
	/// stop a name from being appended twice.
	/// </summary>
	public void EnableAdPlacement(string placement, bool enabled)
	{
		if(enabled) {
			if(!IsAdPlacementEnabled(placement))
			   this.adPlacesDisabled = this.adPlacesDisabled.Replace(";" + placement.ToLower() + ";", ";");
		}
		else {
			if(IsAdPlacementEnabled(placement))
				this.adPlacesDisabled += placement.ToLower() + ";";
		}
	}

	public void OpenFacebookPage () {
		SfFacebookConfig.OpenFacebookPage();
	}
	
	/// <summary>
	/// Returns null until some instance has run Awake.
	/// </summary>
	public static Sparrow GetInstance()
	{
		return instance;
	}

	public string GetAppVersion()
	{
		return SparrowConfigIO._version;
	}

	public string GetBundleID()
	{
		return SparrowConfigIO._bundleID;
	}

	/// <summary>
	/// Non-positive amounts are ignored. Tracking is sent before the write; e.g. a balance of 50
	/// plus 20 reports total 70, stores 70 and fires OnChangeVC(50, 70).
	/// </summary>
	public void VcAddAmount(int amount)
	{
		if (amount <= 0)
			return;
		
		int oldAmount = PlayerPrefs.GetInt(C_VC_AMOUNT, 0);
		
		TrackVcAdd(oldAmount, amount);
		
		int newAmount = oldAmount + amount;
		PlayerPrefs.SetInt(C_VC_AMOUNT, newAmount);
		PlayerPrefs.Save();
		
		if (OnChangeVC != null)
			OnChangeVC(oldAmount, newAmount);
	}

	public void TrackVcAdd(int current, int added)
	{		
		TrackEvent("sf-vc-add", "total", "" + (current + added), "added", added);

		if(this.isFuseEnabled) {
			FuseSDK.RegisterCurrency(1, current + added);
		}
	}

	public int VcGetAmount()
	{
		return PlayerPrefs.GetInt(C_VC_AMOUNT, 0);
	}

	/// <summary>
	/// An amount above the balance is a silent no-op with no event; e.g. a balance of 30 with a
	/// spend of 50 leaves 30.
	/// </summary>
	public void VcSpendAmount(int amount)
	{
		if (amount <= 0)
			return;
		
		int oldAmount = VcGetAmount();
		
		if (amount > 0 && amount <= oldAmount)
		{
			
			TrackVcSpend(oldAmount, amount);			

			PlayerPrefs.SetInt(C_VC_AMOUNT, oldAmount - amount);
			PlayerPrefs.Save();
			
			if (OnChangeVC != null)
				OnChangeVC(oldAmount, oldAmount - amount);
		}
	}

	public void TrackVcSpend(int current, int spend)
	{		
		TrackEvent("sf-vc-spend", "total", "" + (current - spend), "spent", spend);

		if(this.isFuseEnabled) {
			FuseSDK.RegisterCurrency(1, current - spend);
		}
	}

	/// <summary>
	/// Goes through VcAddAmount, so subscribers see OnChangeVC and an "sf-vc-add" event before the
	/// reward tracking and OnRewardVC.
	/// </summary>
	public void VcReward(int amount, string source)
	{
		if (amount <= 0)
			return;
		
		int oldAmount = VcGetAmount();
		this.VcAddAmount(amount);
		int newAmount = VcGetAmount();
		
		this.TrackVcReward(amount, source);
		
		if (OnRewardVC != null)
			OnRewardVC(oldAmount, newAmount, source);
	}
	
	/// <summary>
	/// The lifetime reward total is accumulated in PlayerPrefs only while Fuse is enabled, so
	/// rewards given while it is off are not counted.
	/// </summary>
	public void TrackVcReward(int amount, string source)
	{
		TrackEvent("sf-vc-reward", "source", source != null ? source : "<unknown>", "reward", amount);

		if(this.isFuseEnabled) {
			int totalRewarded = PlayerPrefs.GetInt("_fuse.total.rewareded", 0);
			totalRewarded += amount;
			
			PlayerPrefs.SetInt("_fuse.total.rewareded", totalRewarded);
			PlayerPrefs.Save();
			
			FuseSDK.RegisterCurrency(4, totalRewarded);
		}
	}


	public void VcReward(int amount)
	{
		this.VcReward(amount, null);
	}

	public bool VcCheckPurchase(string uid, int quantity)
	{
		return VcCheckPurchase(VgGetItem(uid), quantity);	
	}


	/// <summary>
	/// A maxQuantity of -1 means unlimited. For example, with max 5, owned 4 and a request for 2, 6
	/// exceeds 5 and the result is false; with unit price 10 and quantity 3, the balance must be at
	/// least 30.
	/// </summary>
	public bool VcCheckPurchase(SfVirtualGood vg, int quantity)
	{	
		if (vg != null && quantity > 0) 
		{
			if (vg.maxQuantity == -1 || vg.GetQuantity() + quantity <= vg.maxQuantity)
			{
				int totalPrice = vg.vcUnitPrice * quantity;
				
				if (totalPrice <= this.VcGetAmount())
				{
					return true;	
				}
			}
		}
		return false;	
	}

	/// <summary>
	/// Goods priced at 0 skip the spend and are simply granted; VgIncrease then stores the quantity
	/// and raises OnChangeVG.
	/// </summary>
	public bool VcPurchase(SfVirtualGood vg, int quantity)
	{
		if (VcCheckPurchase(vg, quantity))
		{
			if(!vg.disableTracking)
				TrackVcPurchase (vg.gameObject.name, quantity, vg.vcUnitPrice * quantity);
			int totalPrice = vg.vcUnitPrice * quantity;
		
			if(totalPrice > 0)
				this.VcSpendAmount(totalPrice);
	
			this.VgIncrease(vg, quantity);
			
			return true;
		}
		return false;
	}

	public void TrackVcPurchase(string item, int quantity, int totalPrice) 
	{
		TrackEvent("sf-vc-purchase", "item", item, "vc-price", totalPrice);
	}


	/// <summary>
	/// The uid is the good's GameObject name under the Sparrow object, the same name used in its
	/// PlayerPrefs key; it returns null if no such object exists.
	/// </summary>
	public SfVirtualGood VgGetItem(string uid)
	{
		GameObject go = GameObject.Find ("/Sparrow/virtualGoods/" + uid);
		if (go != null) {
			return go.GetComponent <SfVirtualGood>();
		}
		return null;
	}

	public List<SfVirtualGood> VgGetAllItems ()
	{
		return virtualGoods;
	}



	/// <summary>
	/// Clamps to maxQuantity and does nothing when nothing changes; e.g. max 5, owned 4, +3 stores
	/// 5, and at 5 a further increase neither saves nor fires.
	/// </summary>
	public void VgIncrease(SfVirtualGood vg, int quantity)
	{
		if (vg != null && quantity > 0)
		{
			int oldQuantity = vg.GetQuantity();
			int newQuantity = oldQuantity + quantity;
			if (vg.maxQuantity > -1 && newQuantity > vg.maxQuantity)
				newQuantity = vg.maxQuantity;
			
			if (oldQuantity != newQuantity)
			{
				string key = C_VG_QPREFIX + vg.gameObject.name;
				PlayerPrefs.SetInt(key, newQuantity);
				PlayerPrefs.Save();
				
				if(!vg.disableTracking)
					TrackEvent("sf-vg-increase", "item", vg.title, "total-amount", newQuantity);
				
				if (OnChangeVG != null)
					OnChangeVG(vg, oldQuantity, newQuantity);
			}				
		}
	}

	/// <summary>
	/// Clamps at zero, e.g. 2 minus 5 stores 0; at 0 a decrease saves nothing and fires no event.
	/// </summary>
	public void VgDecrease(SfVirtualGood vg, int quantity)
	{
		if (vg != null && quantity > 0)
		{
			int oldQuantity = vg.GetQuantity();
			int newQuantity =  oldQuantity - quantity;
			if (newQuantity < 0)
				newQuantity = 0;
			
			if (oldQuantity != newQuantity)
			{
				string key = C_VG_QPREFIX + vg.gameObject.name;
				PlayerPrefs.SetInt(key, newQuantity);
				PlayerPrefs.Save();
				
				if(!vg.disableTracking)
					TrackEvent("sf-vg-decrease", "item", vg.title, "total-amount", newQuantity);
				
				if (OnChangeVG != null)
					OnChangeVG(vg, oldQuantity, newQuantity);
			}				
		}
	}

	/// <summary>
	/// Unlike VgIncrease, this is all-or-nothing: max 5, owned 4 and a reward of 2 grants nothing,
	/// without raising OnRewardVGRejected. The caller must call VgRewardRejected itself.
	/// </summary>
	public void VgReward(SfVirtualGood vg, int quantity, string source)
	{
		if (vg != null && quantity > 0)
		{
			int oldQuantity = vg.GetQuantity();
			int newQuantity = oldQuantity + quantity;
			if(vg.maxQuantity == -1 || newQuantity <= vg.maxQuantity)
			{	
				this.VgIncrease(vg, quantity);
				TrackVgReward(vg.title, source, quantity, vg.vcUnitPrice * quantity);
				
				if (OnRewardVG != null)
					OnRewardVG(vg, oldQuantity, newQuantity, source);
			}
			
		}
	}

	public void VgRewardRejected()
	{
		if (OnRewardVGRejected != null)
			OnRewardVGRejected();
	}

	/// <summary>
	/// The item name is used as the parameter name of the quantity. A positive VC value adds to the
	/// same lifetime reward total that TrackVcReward keeps.
	/// </summary>
	public void TrackVgReward(string item, string source, int quantity, int totalVcValue)
	{
		
		TrackEvent("sf-vg-reward", "source", source != null ? source : "<unknown>", item, quantity);

		if( totalVcValue > 0 ) {
			
			if(this.isFuseEnabled) {
				int totalRewarded = PlayerPrefs.GetInt("_fuse.total.rewareded", 0);
				totalRewarded += totalVcValue;

				PlayerPrefs.SetInt("_fuse.total.rewareded", totalRewarded);
				PlayerPrefs.Save();

				FuseSDK.RegisterCurrency(4, totalRewarded);
			}

		}
			
	}



	public void VgReward(SfVirtualGood vg, int quantity)
	{
		this.VgReward(vg, quantity, null);
	}

	/// <summary>
	/// The string overloads resolve the uid with VgGetItem, so an unknown uid becomes null and is
	/// ignored by the guard of the target method.
	/// </summary>
	public void vgIncrease(string uid, int quantity)
	{
		VgIncrease(VgGetItem(uid), quantity);	
	}

	public void VgDecrease(string uid, int quantity)
	{
		VgDecrease(VgGetItem(uid), quantity);
	}

	public void VgReward(string uid, int quantity)
	{
		this.VgReward(uid, quantity, null);
	}

	public void VgReward(string uid, int quantity, string source)
	{
		this.VgReward(VgGetItem(uid), quantity, source);
	}

	public void VgRewardRejected(string uid)
	{
		this.VgRewardRejected();
	}

	/// <summary>
	/// Returns null without a bundle id, which makes Start skip the request. The store "s"
	/// parameter is sent only for GooglePlay; Amazon sends p=amazon and all other stores send
	/// p=android.
	/// </summary>
	private string getOnlineSettingsUrl()
	{
		string bundle = this.GetBundleID();
		
		if (string.IsNullOrEmpty(bundle))
			return null;
		
		StringBuilder sb = new StringBuilder(Sparrow.onlineSettingsUrl);
		
		sb.Append('?');
		sb.Append("app=");
		sb.Append(bundle);
		
		string platform = null;
		string store 		= null;
		
		
		
		switch(this.androidStore)
		{
		case AndroidStore.GooglePlay: 
			platform = "android";
			store = "google"; 
			break;
		case AndroidStore.Amazon: 
			platform = "amazon"; 
			break;
		default:
			platform = "android"; 
			break;
		}
		
		// These device values are URL-escaped because they may contain spaces or symbols; the
		// bundle, uid and version are appended raw.
		string deviceID 	= SystemInfo.deviceUniqueIdentifier;
		string deviceModel 	= SystemInfo.deviceModel;
		string deviceName= SystemInfo.deviceName;
		
		if (platform != null)
		{
			sb.Append("&p=");
			sb.Append(platform);
		}
		
		if (store != null)
		{
			sb.Append("&s=");
			sb.Append(store);
		}
		
		sb.Append("&uid=");
		sb.Append(this.GetUserUid());
		sb.Append("&v=");
		sb.Append(this.GetAppVersion());
		sb.Append("&w=");
		sb.Append(Screen.width);
		sb.Append("&h=");
		sb.Append(Screen.height);
		sb.Append("&bc=");
		sb.Append(this.GetBootCount());
		
		sb.Append("&dui=");
		sb.Append(WWW.EscapeURL(deviceID));
		sb.Append("&dm=");
		sb.Append(WWW.EscapeURL(deviceModel));
		sb.Append("&dn=");
		sb.Append(WWW.EscapeURL(deviceName));
		
		sb.Append("&ok=");
		sb.Append(this.StartupMessageConfirmCount);
		sb.Append("&editor=");
		sb.Append((Application.isEditor ? "true" : "false"));

		sb.Append("&mw=sparrow");

		
		return sb.ToString();
	}

	/// <summary>
	/// Returns an empty string until initUidAndInstallSettings has stored an id.
	/// </summary>
	public string GetUserUid()
	{
		return PlayerPrefs.GetString(C_UID, "");
	}

	/// <summary>
	/// A missing install date marks the first start. The date is Unix seconds, and the uid is built
	/// as seconds+"x"+a number in 1000..999999+"x"+a number in 0..9999, because Random.Range
	/// excludes the int maximum.
	/// </summary>
	private void initUidAndInstallSettings()
	{
		var iDate = PlayerPrefs.GetString(C_INSTALLDATE, "");
		userUID = PlayerPrefs.GetString(C_UID, "");
		if (iDate.Length == 0)
		{
			isFirstTimeStart = true;

			iDate = "" + (GetTimeMillis() / 1000);
			PlayerPrefs.SetString(C_INSTALLDATE, iDate);

			userUID = iDate + "x" + UnityEngine.Random.Range(1000, 1000000) + "x" + UnityEngine.Random.Range(0, 10000);
			PlayerPrefs.SetString(C_UID, userUID);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// An empty input, or an input that fails to parse or lacks a "settings" root, falls back to
	/// the cached "sf.onlinesettings" copy. A valid input is cached and flagged only when online is
	/// true. Every prop name/value pair is then written to config, so the online call overrides
	/// keys from the bundled call.
	/// </summary>
	private void initSettings(string dataIfOnline, bool online) {

		XDocument xdoc = null;

		if (dataIfOnline == null || dataIfOnline.Length == 0)
		{
			Debug.LogWarning ("Online settings not available or time-out on request!");

			dataIfOnline = PlayerPrefs.GetString("sf.onlinesettings", "");
			
			if (dataIfOnline != null && dataIfOnline.Length > 0)
				xdoc = XDocument.Parse(dataIfOnline);
			else
				xdoc = null;
		}
		else
		{
			bool isSfOnlineSettingXml = false;
			try {
				xdoc = XDocument.Parse(dataIfOnline);
				isSfOnlineSettingXml = xdoc.Root.Name.ToString().Equals("settings");
			} catch(Exception) {
				isSfOnlineSettingXml = false;
			}
			
			if (isSfOnlineSettingXml)
			{
				if (online)
				{
					this.gotOnlineSettings = true;
					onlineSettingsDoc = xdoc;
					
					PlayerPrefs.SetString("sf.onlinesettings", dataIfOnline);
				}
			}
			else
			{
				Debug.LogWarning ("Online settings file was invalid!");
								
				dataIfOnline = PlayerPrefs.GetString("sf.onlinesettings", "");
				if (dataIfOnline != null && dataIfOnline.Length > 0)
					xdoc = XDocument.Parse(dataIfOnline);
				else
					xdoc = null;				
			}
		}

		if (xdoc != null)
		{
			
			XElement props = xdoc.Root.Element("properties");
			if (props != null) {
				var elements = props.Elements("prop");
				if (elements != null) {
					foreach (var item in elements) {
						if (item.Attributes() != null) {
							var key = item.Attribute ("name");
							var value = item.Attribute ("value");
							if (key != null && value != null) {
								SfLibUserData.SetConfig (key.Value, value.Value);

							}
						}
					}					
				} 
			}				
		}		
	}

	/// <summary>
	/// Adding 0.5 before the cast rounds to the nearest millisecond instead of truncating.
	/// </summary>
	private long GetTimeMillis() {
		long retVal = 0;
		System.DateTime dt1970 = new System.DateTime(1970, 1, 1);
		System.DateTime current = System.DateTime.Now.ToUniversalTime();
		System.TimeSpan span = current - dt1970;
		retVal = (long)(span.TotalMilliseconds + 0.5);
		return retVal;
	}

	public bool HasLatestOnlineSettings () {
		return gotOnlineSettings;
	}

	/// <summary>
	/// Test if internet is available.
	/// </summary>
	/// <returns><c>true</c> if internet is connected.</returns>
	public bool IsInternetConnected()
	{
		bool result = false;
		if (Application.internetReachability != NetworkReachability.NotReachable) {
			result = true;
			return result;
		}
		return result;
	}
	
	public bool HasFuseSessionStarted { get; private set;}

	/// <summary>
	/// Every Fuse call is gated on this. Start sets it optimistically when an app id exists; errors
	/// and the timeout clear it.
	/// </summary>
	private bool isFuseEnabled = false;
	/// <summary>
	/// Start polls this while waiting; a received config, a login error or the timeout clears it.
	/// </summary>
	private bool isFuseConnectionInProgress = false;

	private void onFuseStartError(FuseMisc.FuseError e) {
		Debug.LogWarning("Fuse session error: " + e.ToString());
		this.isFuseEnabled = false;
		this.isFuseConnectionInProgress = false;
	}

	private void onFuseStartSession() {
		HasFuseSessionStarted = true;
		Debug.Log("Fuse session started");
	}

	private void onFuseDataError(int e, int e2) {
		Debug.LogWarning("Fuse data error: " + e + ", " + e2);
		isFuseEnabled = false;
		isFuseConnectionInProgress = false;
	}

	/// <summary>
	/// The first config only ends the wait in Start; later configs reload ad placements so new
	/// "sf_ad_" values apply.
	/// </summary>
	private void onFuseConfig() {
		Debug.Log("Fuse config received");
		isFuseConnectionInProgress = false;

		if(!skipFirst) {
			Debug.Log ("RELOAD AD-PLACEMENTS!!!");
			initAdPlacements();
		}
		skipFirst = false;
	}
	
	/// <summary>
	/// The order matters: config load first, since store, version and bundle id come from it. Boot
	/// count and uid must exist before the URL is built, and bundled settings are applied before
	/// online ones so the online values win.
	/// </summary>
	IEnumerator Start()
	{
		SparrowConfigIO.Load();

		int bc = PlayerPrefs.GetInt(C_BOOTCOUNT, 0);
		bc += 1;
		PlayerPrefs.SetInt(C_BOOTCOUNT, bc);
		PlayerPrefs.Save();

		this.initUidAndInstallSettings();


		PlayerPrefs.DeleteKey("cx_msg_text");


		string offlineSettings = GetOfflineSettings();
		this.initSettings(offlineSettings, false);


		string url = this.getOnlineSettingsUrl();
		
		string onlineData = null;
		if (this._onlineSettings && url != null) {
			
			// Yielding the WWW object suspends Start until the request finishes.
			WWW wwwObject = new WWW(url);

			yield return wwwObject;

			if (wwwObject.isDone)
			{
				onlineData = wwwObject.text;
			}
			else
			{
				onlineData = null;
			}
		}

		// Runs even when no request was made, so a null input still applies the cached settings.
		initSettings(onlineData, true);


		// Cleared first so the flag reads "true" only when this launch's session succeeds.
		SfLibUserData.SetConfig("sf-fuse-enabled", "");
		
		string fuseID = SfLibUserData.GetConfig("sf_fuse_appid", "");
		int fuseTO = SfLibUserData.GetConfigInt("sf-fuse-timeout", 10000);
		if(fuseID.Length > 0) {


			// Looks up the config object by name; if it is missing, the session is still marked as
			// connecting and can only end by the timeout or an SDK callback.
			var go = GameObject.Find("Fuseboxx Config");
			SfFuseboxxConfig fuseConfig = null;
			if(go != null) {
				fuseConfig = go.GetComponent<SfFuseboxxConfig>();
				if(fuseConfig != null) {
					fuseConfig.FuseApi.registerForPushNotifications = (SfLibUserData.GetConfigInt("sf_show_notify", 0) == 1);
					fuseConfig.FuseApi.gameObject.transform.parent = null;
				}
			}
			else
				Debug.LogError("FuseAPI not found!");


			isFuseEnabled = true;
			isFuseConnectionInProgress = true;
			// Handlers are attached before the FuseApi object is activated below.
			FuseSDK.SessionStartReceived += onFuseStartSession;
			FuseSDK.SessionLoginError += onFuseStartError;
			FuseSDK.GameConfigurationReceived += onFuseConfig;
			
			try {
				if(fuseConfig != null) {
					fuseConfig.FuseApi.AndroidAppID = fuseID;
					fuseConfig.FuseApi.iOSAppID = fuseID;
					fuseConfig.FuseApi.gameObject.SetActive(true);
				}
			}
			catch {
				isFuseEnabled = false;
				isFuseConnectionInProgress = false;
			}

			// The timeout uses integer division: 10000 ms gives 10 s, which ends after 20 polls of
			// 0.5 s, while 1500 ms gives 1 s, ending after 2 polls.
			float waitTime = 0.5f;
			float countdown = fuseTO / 1000;
			while(isFuseConnectionInProgress) {
				yield return new WaitForSeconds(waitTime);
				countdown -= waitTime;
				if(countdown <= 0) {
					isFuseEnabled = false;
					isFuseConnectionInProgress = false;
				}
			}

			// Other code can check the "sf-fuse-enabled" config to see whether the session came up
			// within the timeout.
			if(isFuseEnabled) {
				SfLibUserData.SetConfig ("sf-fuse-enabled", "true");
			}

		}
	
		if(fuseID.Length > 0 && (!isFuseEnabled)) {
			TrackEvent("sf-fuse-out", "online-settings", this.gotOnlineSettings ? "true" : "false", "time", fuseTO / 1000);
		}

		if(androidStore == AndroidStore.GooglePlay) {
			AppBrain.Init();
		}

		// These run only after the Fuse wait, so ad placements and any tracking see the final
		// isFuseEnabled value.
		this.initAdPlacements();

		this.initVirtualCurrency();
		this.initVirtualGoods();
		
		this.initBiller();

		// Hands control to Update, which waits for _billerInitCompleted.
		this._state = enSparrowState.INITIALIZING_BILLER;
	}
	
	/// <summary>
	/// Loads the store-specific bundled settings from Resources and returns null if the asset is
	/// missing, which initSettings treats as a fallback to the cache.
	/// </summary>
	private string GetOfflineSettings()
	{
		string resource = null;
		
		switch(androidStore)
		{
		case AndroidStore.GooglePlay: resource = "Sparrow/SettingsAndroidGoogle"; break;
		case AndroidStore.Amazon	: resource = "Sparrow/SettingsAndroidAmazon"; break;
		case AndroidStore.NokiaStore: resource = "Sparrow/SettingsAndroidNokia"; break;
		case AndroidStore.AndroidOther: resource = "Sparrow/SettingsAndroidOther"; break;
		}
		
		if (resource != null)
		{			
			TextAsset res =  Resources.Load(resource) as TextAsset;
			
			if (res != null)
			{
				return res.text;
			}
		}
		
		return null;
	}


	// Update is called once per frame
	void Update()
	{
		// LIMBO and INITIALIZED do nothing; only INITIALIZING_BILLER performs the one-time startup
		// work.
		switch(_state)
		{				
		case enSparrowState.LIMBO:
			{
			}
			break;

		// The flag is reset and the state advanced, so this block runs only once per launch.
		case enSparrowState.INITIALIZING_BILLER: {
				if (_billerInitCompleted) {
					_billerInitCompleted = false;
					
					if(onlineSettingsDoc != null && OnOnlineSettings != null)
						OnOnlineSettings(onlineSettingsDoc);
					
					// Broadcasts to every root object so that all their descendants receive
					// SfStart; receivers are optional.
					GameObject[] aAllGameObjects = (GameObject[])FindObjectsOfType(typeof(GameObject));
					foreach (GameObject gameObject in aAllGameObjects) {
						if (gameObject != null && gameObject.transform.parent == null) {
							gameObject.gameObject.BroadcastMessage("SfStart", SendMessageOptions.DontRequireReceiver);
						}
					}
					
					if (this.isFirstTimeStart)
						this.TrackEvent("sf-first-start");
					
					this.TrackEvent("sf-start");
					
					// track start event from server
					string cloudStart = SfLibUserData.GetConfig("sf-start-event", "");
					if(cloudStart != null && cloudStart.Length > 0)
						this.TrackEvent(cloudStart);
					
					// Nulling startScene skips the second load below, so a first start lands on
					// the first-launch scene only.
					if(this.isFirstTimeStart && startSceneFirstLaunch != null && startSceneFirstLaunch.Length > 0) {
						Application.LoadLevel(startSceneFirstLaunch);
						startScene = null;
					}
					
					if(SfLibUserData.GetConfig("sf_show_notify", "").Length > 0 && isFuseEnabled) {
						FuseSDK.DisplayNotifications();
					}
					
					if (startScene != null && startScene.Length > 0)
						Application.LoadLevel(startScene);
					
					this._state = enSparrowState.INITIALIZED;
				}	
			}
			break;

		case enSparrowState.INITIALIZED:
			{
			}
			break;
		}
	}

	/// <summary>
	/// Does nothing unless a Fuse session is enabled.
	/// </summary>
	public void TrackEvent(string eventName) {

		if(isFuseEnabled)
			FuseSDK.RegisterEvent(eventName, new Dictionary<string, string>());

	}

	/// <summary>
	/// Carries one string parameter and one numeric variable; it is forwarded only while Fuse is
	/// enabled.
	/// </summary>
	public void TrackEvent(string eventName, string paramName, string paramValue, string varName, double varVal) {

		var dict = new Dictionary<string, string>();
		dict.Add(paramName, paramValue);
		dict.Add(varName, "" + varVal);

		if(isFuseEnabled)
			FuseSDK.RegisterEvent(eventName, paramName, paramValue, varName, varVal);

	}

	public void TrackLevel(int level) {

		var dict = new Dictionary<string, string>();
		dict.Add("level", "" + level);
		
		if(isFuseEnabled)
			FuseSDK.RegisterLevel(level);
	}

	public void TrackAdImpression(string placement, string adNetwork, string adType) {
		
		var dict = new Dictionary<string, string>();
		dict.Add("placement", placement);
		dict.Add("provider", ""+adNetwork);
		dict.Add("type", ""+adType);

		if(isFuseEnabled)
			FuseSDK.RegisterEvent("sf-showAd", "placement", placement, "no_data", 0d);
	}

	/// <summary>
	/// Level groups are children under "/Sparrow/levels/" named by group id; it returns null if
	/// there is none.
	/// </summary>
	public SfLevelGroupConfig LvGetLevelGroupConfig(string groupId)
	{
		GameObject go = GameObject.Find ("/Sparrow/levels/" + groupId);
		if (go != null) {
			return go.GetComponent <SfLevelGroupConfig>();
		}
		return null;
	}	
	
	/// <summary>
	/// Internal hooks for level code to raise the public level events; null-checked, so no
	/// subscribers is fine.
	/// </summary>
	internal void FireLevelComplete(SfLibLevelUserState state)
	{
		if (OnLevelComplete != null) {
			OnLevelComplete(state);
		}
	}
	
	internal void FireLevelFailed(SfLibLevelUserState state)
	{
		if (OnLevelFailed != null) {
			OnLevelFailed(state);
		}
	}
	
	internal void FireLevelUnlock(SfLibLevelUserState state)
	{
		if (OnLevelUnlock != null) {
			OnLevelUnlock(state);
		}
	}	
	
	
	/// <summary>
	/// Returns null for an unknown group; the one-argument overload asks for level 0.
	/// </summary>
	public SfLibLevelUserState LvGetLevelUserState(string groupId, int level)
	{
		SfLevelGroupConfig levelGroup = LvGetLevelGroupConfig(groupId);
		if (levelGroup != null) {
			return levelGroup.GetLevelUserState(level);
		}
		return null;
	}	
	
	public SfLibLevelUserState LvGetLevelUserState(string groupId)
	{
		return LvGetLevelUserState(groupId, 0);
	}

	#region BILLER
		/// <summary>
		/// Handlers are attached before Initialize so early callbacks are caught. Without internet,
		/// or on an Amazon test build, completion is marked at once so Update does not wait
		/// forever.
		/// </summary>
		private void initBiller() {
			SfLibBillerManager.onBillerReady += OnBillerReady;
			SfLibBillerManager.onPurchaseCancelled += OnPurchaseCancelled;
			SfLibBillerManager.onPurchaseComplete += OnPurchaseComplete;
			SfLibBillerManager.onPurchaseFailed += OnPurchaseFailed;
			SfLibBillerManager.onPurchaseRefunded += OnPurchaseRefunded;
			SfLibBillerManager.onTransactionsRestored += OnTransactionsRestored;
			SfLibBillerManager.Initialize();

			if(IsInternetConnected() == false || (androidStore == AndroidStore.Amazon && _amazonTestBuild))
				_billerInitCompleted = true;
		}
		
		public bool IsBillerReady() {

			return SfLibBillerManager.IsBillerReady();
		}
		
		public string GetPurchasePrice(string purchaseId) {
			return SfLibBillerManager.GetPurchasePrice(purchaseId);
		}
		
		public string GetPurchaseTitle(string purchaseId) {
			return SfLibBillerManager.GetPurchaseTitle(purchaseId);
		}

		public string GetPurchaseAmount(string purchaseId) {
			return SfLibBillerManager.GetPurchaseAmount(purchaseId);
		}

		
		/// <summary>
		/// The promo flag chosen here decides how the next purchase callback is routed.
		/// </summary>
		public void InitiatePurchase(string purchaseId, bool promo = false) {
			_promoPurchase = promo;
			SfLibBillerManager.InitiatePurchase(purchaseId);
		}
		
		public void RestoreTransactions() {
			SfLibBillerManager.RestoreTransactions();
		}
		
		/// <summary>
		/// Marks completion whether or not initialization succeeded, so startup always proceeds.
		/// </summary>
		private void OnBillerReady(bool success) {
			_billerInitCompleted = true;
		}
		
		/// <summary>
		/// The tracking price comes from the last purchase with a matching id, or 0 if none
		/// matches. A cancel adds 1000 to the cheapo score.
		/// </summary>
		private void OnPurchaseCancelled(string purchaseId) {

			double trPrice = 0;
			if(SfLibBillerManager._purchases != null) {
				foreach(SfPurchase purchase in SfLibBillerManager._purchases) {
					if(purchase._id.Equals(purchaseId))
						trPrice = purchase.trackingPrice;
				}
			}

			this.TrackEvent("sf-iap-cancelled", "item", SfLibBillerManager.GetPurchaseTitle(purchaseId),  "price-point", trPrice);
			this.RegisterCheapo(1000); // because cancelled is as bad as abortin

			if(_promoPurchase == false) {
				if(onPurchaseCancelled != null)
					onPurchaseCancelled(purchaseId);
			} else {
				this.PromoNotPurchased(true);
			} 
		}
		
		/// <summary>
		/// A promo purchase clears the flag and raises onPromoPurchased instead of
		/// onPurchaseComplete.
		/// </summary>
		private void OnPurchaseComplete(string purchaseId, string receipt) {
			
			double trPrice = 0;
			if(SfLibBillerManager._purchases != null) {
				foreach(SfPurchase purchase in SfLibBillerManager._purchases) {
					if(purchase._id.Equals(purchaseId))
						trPrice = purchase.trackingPrice;
				}
			}
			
			this.TrackEvent("sf-iap-done", "item", SfLibBillerManager.GetPurchaseTitle(purchaseId), "price-point", trPrice);
			
			if(isFuseEnabled) {
				FuseSDK.RegisterAndroidInAppPurchase(FuseMisc.IAPState.PURCHASED, purchaseId, purchaseId, purchaseId, DateTime.UtcNow, SfLibBillerManager.GetPurchaseTitle(purchaseId), trPrice, "USD");
			}
			
			if(_promoPurchase == false) {
				if(onPurchaseComplete != null)
					onPurchaseComplete(purchaseId);
			} else {
				_promoPurchase = false;
				if(onPromoPurchased != null)
					onPromoPurchased();
				this.TrackEvent("sf-iap-done-promo", "item", SfLibBillerManager.GetPurchaseTitle(purchaseId), "price-point", trPrice);
			}
		}
		
		private void OnPurchaseFailed(string purchaseId) {

			double trPrice = 0;
			if(SfLibBillerManager._purchases != null) {
				foreach(SfPurchase purchase in SfLibBillerManager._purchases) {
					if(purchase._id.Equals(purchaseId))
						trPrice = purchase.trackingPrice;
				}
			}
		
			this.TrackEvent("sf-iap-failed", "item", SfLibBillerManager.GetPurchaseTitle(purchaseId),  "price-point", trPrice);
			
			if(_promoPurchase == false) {
				if(onPurchaseFailed != null)
					onPurchaseFailed(purchaseId);
			} else {
				this.PromoNotPurchased(false);
			}

		}
		
		/// <summary>
		/// Always raises onPurchaseRefunded, and during a promo also reports the promo as not
		/// purchased. Refunds add 100000 to the cheapo score.
		/// </summary>
		private void OnPurchaseRefunded(string purchaseId) {
			
			double trPrice = 0;
			if(SfLibBillerManager._purchases != null) {
				foreach(SfPurchase purchase in SfLibBillerManager._purchases) {
					if(purchase._id.Equals(purchaseId))
						trPrice = purchase.trackingPrice;
				}
			}
			
			this.TrackEvent("sf-iap-refund", "item", SfLibBillerManager.GetPurchaseTitle(purchaseId), "price-point", trPrice);
			
			if(isFuseEnabled) {
				FuseSDK.RegisterAndroidInAppPurchase(FuseMisc.IAPState.REFUNDED, purchaseId, purchaseId, purchaseId, DateTime.UtcNow, SfLibBillerManager.GetPurchaseTitle(purchaseId), -trPrice, "USD");
			}
		
			this.RegisterCheapo(100000); // never refund them!

			if(onPurchaseRefunded != null)
				onPurchaseRefunded(purchaseId);

			if(_promoPurchase)
				this.PromoNotPurchased(true);
		}

		private void OnTransactionsRestored(bool success) {
			if( onTransactionsRestored != null ) 
				onTransactionsRestored(success);
		}



		/// <summary>
		/// Subscribed to SfLibAdPlacementManager.onRequestPromo in initAdPlacements.
		/// </summary>
		public void RequestPromo() {
			if(onRequestPromo!=null)
				onRequestPromo();
		}
		
		/// <summary>
		/// Turns on every promo among this object's children whose id matches, not just the first
		/// one.
		/// </summary>
		public void ShowPromo(string promoID) {
			var promos = this.transform.GetComponentsInChildren<SfLunaPromo>();
			foreach(var promo in promos) {
				if(promo._promoID.Equals(promoID)) {
					promo.On(true);
				}
			}
		}
		
		/// <summary>
		/// Clears the promo flag and tracks a declined or failed promo event depending on byChoice.
		/// </summary>
		public void PromoNotPurchased(bool byChoice) {
			_promoPurchase = false;
			if(onPromoNotPurchased != null)
				onPromoNotPurchased();
			
			if(Sparrow.GetInstance() != null) {
				if(byChoice)
					Sparrow.GetInstance().TrackEvent("Promo purchase declined");
				else
					Sparrow.GetInstance().TrackEvent("Promo purchase failed");
			}
		}






	#endregion


	#region CHEAPO_SCORE

	/// <summary>
	/// The score is cumulative in PlayerPrefs. The label comes from the running total: a first
	/// cancel gives 0+1000, labelled "cancel (above 1000)"; one refund reaches 100000, labelled
	/// "refund". The event reports the increment, not the total.
	/// </summary>
	public void RegisterCheapo(int score) {
		int scoreBefore = PlayerPrefs.GetInt("_fuse.credit-score", 0);
		scoreBefore += score;
		
		//track event
		string pScore = "ok (below 1000)";
		if(scoreBefore >= 1000 )
			pScore = "cancel (above 1000)";
		if(scoreBefore >= 100000 )
			pScore = "refund (above 100000)";
		
		this.TrackEvent("sf-cheapo", "rating", pScore, "score", score);
		if(isFuseEnabled) {
			FuseSDK.RegisterCurrency(3, scoreBefore);
		}
		
		PlayerPrefs.SetInt("_fuse.credit-score", scoreBefore);
		PlayerPrefs.Save();
	}
	
	
	#endregion

	#region MISC. STUFF

	/// <summary>
	/// Update's startup phases, in order: before Start finishes, waiting for the biller, done.
	/// </summary>
	private enum enSparrowState
	{
		LIMBO,
		INITIALIZING_BILLER,
		INITIALIZED			
	}

	#endregion
}
