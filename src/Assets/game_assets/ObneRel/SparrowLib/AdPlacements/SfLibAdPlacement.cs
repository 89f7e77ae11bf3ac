/*
 * Turns a placement syntax string into a list of ad provider records plus placement-wide limits,
 * then decides which provider to try for each ad request. resetFirstProvider builds _adCycle. If
 * an integration has already reported a cached ad, it keeps just that provider. Otherwise it rolls
 * a weighted start over the allocation percentages and lists every allowed provider from there,
 * wrapping round. Callers read getCurrentIntegrationProvider, which hooks that integration's
 * events, and call requestNextProvider to move on. A show-done event naming this placement counts
 * the impression at both the placement and provider level and unhooks the integration.
 * initFromPlacementSyntax must run first, since the event handlers compare against _placement.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
public class SfLibAdPlacement
{
	private int		_min_time_interval;
	/// <summary>
	/// -1 means no placement-wide cap, and checkQuotaProviderAllowed skips the cap test for it.
	/// </summary>
	private int		_max_impressions = -1;
	private int		_impressions	 = 0;

	/// <summary>
	/// Whole seconds since startup of the last show; 0 is read as never shown, which turns off the
	/// interval test.
	/// </summary>
	private long 	_last_impression_time = 0L;

	private string	_placement;

	private List<SfLibAdPlacementProviderData> _adProviders = new List<SfLibAdPlacementProviderData>();
	/// <summary>
	/// Providers to try for the current request, in order; rebuilt by resetFirstProvider and
	/// indexed by current.
	/// </summary>
	private List<SfLibAdPlacementProviderData> _adCycle 	= new List<SfLibAdPlacementProviderData>();
	private int		current;

	//caching mechines, as we could constantly query for next ads to provide
	private SfLibAdIntegration integration;
	private string 			   integrationName;

	private string	origionalSyntax;

	/// <summary>
	/// Set when the hooked integration reports a cached ad for this placement; cleared whenever the
	/// integration is released.
	/// </summary>
	private bool	isCached = false;
	private bool	hadQuotaLimit = false;

	public event Action onRequestPromo;

	//--
	public void onCatchCached( string epl )
	{
		// Integration events carry a placement name, so events for other placements are ignored.
		if( _placement.CompareTo( epl ) == 0 )
			isCached = true;
	}

	//--
	public void onCatchShow( string epl )
	{
		if( _placement.CompareTo( epl ) == 0 )
		{
			// Count the show on the current provider, then unhook so later events from that
			// integration stop reaching this placement and the next reset rolls a fresh start.
			confirmShowCurrent();
			releaseIntegration();
		}
	}

	//--
	public void onCatchRequestPromo()
	{
		if( onRequestPromo != null )
			onRequestPromo();
	}

	//--
	public bool	appliedQuotaLimit()
	{return hadQuotaLimit;}

	//--
	public SfLibAdPlacementProviderData[] GetAdProviders()
	{
		if( _adProviders == null )
			return new SfLibAdPlacementProviderData[0];

		// Returns a new array, but its elements are the same objects whose counters this placement
		// updates.
		return _adProviders.ToArray();
	}

	//--
	private void hookIntegration(SfLibAdIntegration i, string name )
	{
		// The stored name lets resetFirstProvider find the provider data that matches a cached
		// integration.
		integrationName = name;
		integration		= i;
		i.onCache  			+= onCatchCached;
		i.onShowDone  		+= onCatchShow;
		i.onRequestPromo	+= onCatchRequestPromo;
	}

	//--
	private void releaseIntegration()
	{
		if( integration != null )
		{
			integration.onCache  		-= onCatchCached;
			integration.onShowDone  	-= onCatchShow;
			integration.onRequestPromo  -= onCatchRequestPromo;
		}
		integration = null;
		integrationName = null;
		// A cached flag means nothing without the hook, so it is cleared along with it.
		isCached = false;
	}

	//repeat back origional syntax
	//--
	public string getCurrentSyntaxString()
	{return origionalSyntax; }

	//based off
	// [provider_setting,provider_setting][;provider_setting,provider_setting;etc]|[global_setting,global_setting]
	//
	//*INTERVAL (provider, or global) = minimum time (seconds) required before next event
	//#MAX_IMPRESSIONS (provider, or global) = maximum number of times this event can be displayed 
	//%Percentage (provider) = percentage of allocation
	//any other provider setting is the provider name
	//
	//for example, 50 max impressions, min of 30 seconds b/w ads, for unity video
	// unityvideo,#50,*30
	//
	// 3000 max impressions probability of 25% using chartboost, and 5000 max impressions probability of 75% using revmob,
	// 100 max impressions, min of 30 seconds b/w ads anywhere
	// chartboost,#3000,%25;revmob,#5000,%75|*30,#100
	//
	public void initFromPlacementSyntax( string placement, string placementSyntax )
	{
		_placement = placement;

		origionalSyntax = placementSyntax;
		// Parsing appends to _adProviders and only overwrites the globals it finds, so a second
		// call adds the providers again.
		initFromSyntaxHelper( placementSyntax );
	}

	//--
	public void resetFirstProvider()
	{
		hadQuotaLimit = false;
	 	_adCycle.Clear();
		current 		= 0;

		//based on cached then order them precachedIntegration first, to ensure we show the precached item first, else we have the chance of showing an uncached ad when we have a cached one!
		if( isCached && integration != null && integrationName != null )
		{
			// A cached ad is waiting, so the cycle holds only its provider, with no quota check,
			// and it is shown before any uncached one. If no provider name matches, the cycle
			// stays empty.
			for( int i = 0; i < _adProviders.Count; i++ )
			{
				if( _adProviders[ i ] != null && integrationName.CompareTo( _adProviders[ i ].getProviderName() ) == 0 )
				{
					_adCycle.Add( _adProviders[ i ] );
					break;
				}
			}
		}
		else
		{
			// Drop any stale hook before rolling a new start.
			releaseIntegration();
			int startHere = getFirstProviderBasedOnAllocation();
			createCycleListStartingAt( startHere );
		}
	}

	//--
	private int getFirstProviderBasedOnAllocation()
	{
		// The int overload of Range excludes the maximum, so roll is 0 to 99. With chartboost at
		// 25 and revmob at 75, rolls 0 to 24 pick index 0 and rolls 25 to 99 pick index 1. A
		// provider without a % setting defaults to 100, so if it is first it always wins.
		int roll = UnityEngine.Random.Range(0, 100);

		int allocated = 0;
		for( int i = 0; i < _adProviders.Count; i++ )
		{
			allocated += _adProviders[ i ]._alloc_percentage;
			if( roll < allocated )
				return i;
		}

		// Rolls above the summed percentages, and an empty list, fall back to index 0.
		return 0;
	}

	//--
	private void createCycleListStartingAt( int startHere )
	{
		// This pass covers startHere to the end and the next covers 0 to startHere-1, so with
		// three providers and startHere 1 the order is 1, 2, 0.
		for( int i = startHere; i < _adProviders.Count; i++ )
		{
			// Reset for each provider, so after both loops the flag reports only the last provider
			// examined.
			hadQuotaLimit = false;
			if( checkQuotaProviderAllowed( _adProviders[ i ] ) )
			{
				// Providers with no integration for this platform are left out with a warning.
				if( SfLibAdPlacementManager.getAdIntegrationProvider( _adProviders[ i ].getProviderName() ) != null )
					_adCycle.Add( _adProviders[ i ] );
				else
					Debug.LogWarning( "Expected ad provider (" + _adProviders[ i ].getProviderName() + ") has no integration provider (for target platform)" );
			}
			else
			{
				Debug.Log( _adProviders[ i ].getProviderName() + " - Ad provider skipped. Exceeded quota" );
				hadQuotaLimit = true;
			}
		}

		for( int i = 0; i < startHere && i < _adProviders.Count; i++ )
		{
			hadQuotaLimit = false;
			if( checkQuotaProviderAllowed( _adProviders[ i ] ) )
			{
				if( SfLibAdPlacementManager.getAdIntegrationProvider( _adProviders[ i ].getProviderName() ) != null )
					_adCycle.Add( _adProviders[ i ] );
				else
					Debug.LogWarning( "Expected ad provider (" + _adProviders[ i ].getProviderName() + ") has no integration provider (for target platform)" );
			}
			else
			{
				Debug.Log( _adProviders[ i ].getProviderName() + " - Ad provider skipped. Exceeded quota" );
				hadQuotaLimit = true;
			}
		}
	}

	//--
	private bool checkQuotaProviderAllowed( SfLibAdPlacementProviderData pd )
	{
		//-placement
		if( _max_impressions != -1 && _impressions >= _max_impressions )
			return false;

		// Times are truncated to whole seconds. With a 30-second interval, a show at 100 and now
		// at 120.7, elapsed is 20, so the provider is refused. Placement limits are tested per
		// provider, so a spent placement quota rejects every provider and leaves the cycle empty.
		long elapsed = (long)( Time.realtimeSinceStartup ) - _last_impression_time;
		if( _last_impression_time != 0 && elapsed < _min_time_interval )
			return false;

		//-ad provider level
		if( pd._max_impressions != -1 && pd._impressions >= pd._max_impressions )
			return false;

		// The same tests run on the provider's own counters, which confirmShow updates.
		elapsed = (long)( Time.realtimeSinceStartup ) - pd._last_impression_time;
		if( pd._last_impression_time != 0 && elapsed < pd._min_time_interval )
			return false;

		return true;
	}

	//--
	public void requestNextProvider()
	{
		// Past the last entry, getCurrentProviderData returns null; releasing here lets the next
		// provider's integration be hooked fresh.
		current++;
		releaseIntegration();
	}

	//--
	private void confirmShowCurrent()
	{
		// Nothing is counted when the cycle is exhausted.
		SfLibAdPlacementProviderData data = getCurrentProviderData();
		if( data != null )
		{
			_impressions += 1;
			_last_impression_time = (long)( Time.realtimeSinceStartup );
			data.confirmShow();
		}
	}

	//--
	public SfLibAdIntegration	getCurrentIntegrationProvider()
	{
		if( getCurrentProviderData() != null )
		{
			// Release even when it is the same integration; this also clears isCached.
			releaseIntegration(); //incase it was hooked up before during caching

			// Null when the manager knows no integration by that name; then nothing is hooked and
			// null is returned.
			SfLibAdIntegration temp = SfLibAdPlacementManager.getAdIntegrationProvider( getCurrentProviderData().getProviderName() );
			if( temp != null )
				hookIntegration( temp, getCurrentProviderData().getProviderName() );

			return temp;
		}
		return null;
	}

	//--
	public SfLibAdPlacementProviderData	getCurrentProviderData()
	{
		if( current >= 0 && current < _adCycle.Count )
			return _adCycle[ current ];

		return null;
	}

	//--
	private void initFromSyntaxHelper( string syntax )
	{
		string[] arrSyntaxTypes = null;

		string glbs = null;
		string prvs = null;

		// Text before the first bar lists providers, the part after it holds globals, and later
		// parts are ignored. For chartboost,#3000,%25;revmob,#5000,%75|*30,#100 the globals are
		// *30,#100.
		if( syntax.Contains( "|" ) )
		{
			arrSyntaxTypes = syntax.Split( '|' );
			if( arrSyntaxTypes.Length > 1 )
				glbs = arrSyntaxTypes[ 1 ];

			if( arrSyntaxTypes.Length > 0 )
				prvs = arrSyntaxTypes[ 0 ];
		}
		else
			prvs = syntax;

		initGlobalSettingsHelper( glbs );
		
		if( prvs != null && prvs.Length > 0 )
		{
			// Each semicolon segment is one provider; empty segments add nothing because they
			// yield no name.
			if( prvs.Contains( ";" ) )
			{
				arrSyntaxTypes = prvs.Split( ';' );
				for( int i = 0; i < arrSyntaxTypes.Length; i++ )
					initProviderFromSyntaxHelper( arrSyntaxTypes[ i ] );
			}
			else
				initProviderFromSyntaxHelper( prvs );
		}
	}

	//--
	private void parseGlobalHelper( string glb )
	{
		if( glb != null && glb.Length > 0 )
		{
			// A token is tested for * before #, and Replace strips every marker, so *30 sets 30. A
			// token that fails to parse leaves the field unchanged, and tokens with neither marker
			// are ignored.
			if( glb.Contains( "*" ) )
			{
				string cpy = glb;
				cpy = cpy.Replace( "*", string.Empty );
				int interval = 0;
				if( int.TryParse( cpy, out interval ) )
					_min_time_interval = interval;
			}
			else if( glb.Contains( "#" ) )
			{
				string cpy = glb;
				cpy = cpy.Replace( "#", string.Empty );
				int max = -1;
				if( int.TryParse( cpy, out max ) )
					_max_impressions = max;
			}
		}
	}

	//--
	private void initGlobalSettingsHelper( string glb )
	{
		if( glb == null || glb.Length == 0 )
			return;

		if( glb.Contains( "," ) )
		{
			string[] arrSyntaxTypes = glb.Split( ',' );
			for( int i = 0; i < arrSyntaxTypes.Length; i++ )
			{
				if( arrSyntaxTypes[ i ] != null && arrSyntaxTypes[ i ].Length > 0 )
					parseGlobalHelper( arrSyntaxTypes[ i ] );
			}
		}
		else
			parseGlobalHelper( glb );
	}

	//--
	private void initProviderFromSyntaxHelper( string syntax )
	{
		// Defaults are no cap, no interval and full allocation.
		int max 			= -1;
		int interval 		= 0;
		int percentage		= 100;

		string provider 	= string.Empty;

		// Each token is an interval, a cap or a percentage according to its first matching marker,
		// and otherwise it is the name; a later name replaces an earlier one. revmob,#5000,%75
		// gives revmob with cap 5000, interval 0 and 75 percent.
		if( syntax.Contains( "," ) )
		{
			string[] arrSyntaxTypes = syntax.Split( ',' );
			for( int i = 0; i < arrSyntaxTypes.Length; i++ )
			{
				if( arrSyntaxTypes[ i ] != null && arrSyntaxTypes[ i ].Length > 0 )
				{
					if( arrSyntaxTypes[ i ].Contains( "*" ) )
					{
						string cpy = arrSyntaxTypes[ i ];
						cpy = cpy.Replace( "*", string.Empty );

						int tempInterval = 0;
						if( int.TryParse( cpy, out tempInterval ) )
							interval = tempInterval;
					}
					else if( arrSyntaxTypes[ i ].Contains( "#" ) )
					{
						string cpy = arrSyntaxTypes[ i ];
						cpy = cpy.Replace( "#", string.Empty );

						int tempMax = -1;
						if( int.TryParse( cpy, out tempMax ) )
							max = tempMax;
					}
					else if( arrSyntaxTypes[ i ].Contains( "%" ) )
					{
						string cpy = arrSyntaxTypes[ i ];
						cpy = cpy.Replace( "%", string.Empty );

						int tempPercentage = 100;
						if( int.TryParse( cpy, out tempPercentage ) )
							percentage = tempPercentage;
					}
					else
						provider = arrSyntaxTypes[ i ];
				}
			}
		}
		else
			provider = syntax;

		// A segment with no comma is taken whole as the name, so unityvideo gets the defaults; a
		// segment with no name token, such as #50,*30, adds nothing.
		if( provider != null && provider.Length > 0 )
		{
			SfLibAdPlacementProviderData temp = new SfLibAdPlacementProviderData( provider, max, interval, percentage );
			this._adProviders.Add( temp );
		}
	}
}
