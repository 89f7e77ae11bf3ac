/*
 * Keeps ad placements and integrations in static dictionaries by name, and passes promo requests
 * from every registered placement on to one shared event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//registry of the ad placements (from the sf_ad_N configs) and of the ad integrations registered on SfStart
public static class SfLibAdPlacementManager
{
	private static Dictionary<string, SfLibAdPlacement>		_placements		= new Dictionary<string, SfLibAdPlacement>();
	private static Dictionary<string, SfLibAdIntegration>	_integrations	= new Dictionary<string, SfLibAdIntegration>();

	public static event Action onRequestPromo;

	//placement config: name:syntax, e.g. main:fuse,%50;ls,%50|*60 (see SfLibAdPlacement for the syntax)
	//--
	public static void addAdPlacement( string config )
	{
		int split = config.IndexOf( ':' );
		// A config without a colon, or one that starts with a colon, has no name and is dropped
		// with a warning.
		if( split <= 0 )
		{
			Debug.LogWarning( "Invalid ad placement: " + config );
			return;
		}

		string name = config.Substring( 0, split );
		SfLibAdPlacement placement = getAdPlacement( name );
		// A placement with the same name is unhooked before it is replaced, so its promo requests
		// stop reaching onRequestPromo.
		if( placement != null )
			placement.onRequestPromo -= fireRequestPromo;

		placement = new SfLibAdPlacement();
		placement.initFromPlacementSyntax( name, config.Substring( split + 1 ) );
		placement.onRequestPromo += fireRequestPromo;
		_placements[ name ] = placement;
	}

	//--
	public static SfLibAdPlacement getAdPlacement( string name )
	{
		SfLibAdPlacement placement;
		_placements.TryGetValue( name, out placement );
		return placement;
	}

	//--
	public static void addAdIntegration( string name, SfLibAdIntegration integration )
	{
		// A second integration under the same name replaces the first.
		_integrations[ name ] = integration;
	}

	//--
	public static SfLibAdIntegration getAdIntegrationProvider( string name )
	{
		SfLibAdIntegration integration;
		_integrations.TryGetValue( name, out integration );
		return integration;
	}

	//--
	private static void fireRequestPromo()
	{
		// Nothing is raised while no listener is attached.
		if( onRequestPromo != null )
			onRequestPromo();
	}
}
