/*
 * Static front end for billing. Initialize finds the scene's SfBillerConfig and SfPurchase
 * objects, gets the integration from the config, and hooks its events to the static handlers.
 * Those handlers re-raise the events as static events for game scripts. The manager keeps its own
 * three-step _state, separate from the integration's. Purchase and restore requests made before
 * the manager is ready fail at once through the same events. Completed purchases and successful
 * restores grant goods through the Sparrow instance, using the _purchases list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SfLibBillerManager
{
	public static List<SfPurchase>	_purchases;

	private enum enState
	{
		BILLER_UNINITIALIZED,
		BILLER_INITIALIZING,
		BILLER_INITIALIZED
	}

	//data
	private static SfBillerConfig	_billerConfig;
	private static SfLibBillerIntegration _integration;
	private static enState _state = enState.BILLER_UNINITIALIZED;


	//events to listen to from front facing user scripts
	public static event Action<bool>	onBillerReady;
	public static event Action<string>	onPurchaseCancelled;


	public static event Action<string, string> onPurchaseComplete;
	public static event Action<string> onPurchaseFailed;
	public static event Action<string> onPurchaseRefunded;
	public static event Action<bool> onTransactionsRestored;



	//--
	public static void Initialize()
	{
		bool result = false;
		// Without a config, or without any SfPurchase in the scene, no integration is obtained and
		// CRITICAL_ERROR is reported.
		_billerConfig = GameObject.FindObjectOfType( typeof(SfBillerConfig) ) as SfBillerConfig;
		if( _billerConfig != null )
		{
			SfPurchase[] purchases = GameObject.FindObjectsOfType( typeof(SfPurchase) ) as SfPurchase[];
			if( purchases.Length > 0 )
			{
				_purchases = new List<SfPurchase>();
				foreach( SfPurchase p in purchases )
					_purchases.Add( p );

				// The config creates the integration; a null result is reported as CRITICAL_ERROR
				// by InitializeBiller.
				_integration = _billerConfig.Initialize();
				InitializeBiller();
				result = true;
			}
		}

		if( !result )
			OnBillerReady( SfLibBillerIntegration.enSfBillerResult.CRITICAL_ERROR );
	}

	//--
	public static bool IsBillerReady()
	{
		return _state == enState.BILLER_INITIALIZED;
	}

	//--
	public static void InitializeBiller()
	{
		// Only starts from BILLER_UNINITIALIZED; a call made while initializing is ignored, and
		// once the manager is initialized a SUCCESS ready event is replayed so later listeners
		// still hear it.
		if( _state == enState.BILLER_UNINITIALIZED )
		{
			_state = enState.BILLER_INITIALIZING;
			// Events are hooked before integration.Initialize, so a ready callback raised during
			// that call, such as CRITICAL_ERROR from a failed DoInitialise, still reaches the
			// manager.
			HookIntegration();
			if( _integration != null )
			{
				// An integration already past UNINITIALIZED is reported as an error rather than
				// reused.
				if( _integration._state == SfLibBillerIntegration.enIntegrationState.UNINITIALIZED )
					_integration.Initialize();
				else
					OnBillerReady( SfLibBillerIntegration.enSfBillerResult.CRITICAL_ERROR );
			}
			else
				OnBillerReady( SfLibBillerIntegration.enSfBillerResult.CRITICAL_ERROR );
		}
		else if( _state == enState.BILLER_INITIALIZED )
			OnBillerReady( SfLibBillerIntegration.enSfBillerResult.SUCCESS );
	}

	//--
	public static void InitiatePurchase( string purchaseID )
	{
		// When the manager is not ready, the failure event fires immediately with the same id.
		if( _state == enState.BILLER_INITIALIZED )
			_integration.InitiatePurchase( purchaseID );
		else
			OnPurchaseFailed( purchaseID );
	}

	//--
	public static string GetPurchasePrice( string purchaseId )
	{
		string result = string.Empty;
		// Returns an empty string when the manager is not ready.
		if( _state == enState.BILLER_INITIALIZED )
			result = _integration.GetPurchasePrice( purchaseId );

		return result;
	}

	//--
	public static string GetPurchaseTitle( string purchaseId )
	{
		string result = string.Empty;
		if( _state == enState.BILLER_INITIALIZED )
			result = _integration.GetPurchaseTitle( purchaseId );

		return result;
	}

	public static string GetPurchaseAmount( string purchaseId )
	{
		string amount = string.Empty;
		// Scans every purchase, so the last match wins; an amount of 100 becomes the text 100, and
		// an unknown id gives an empty string.
		foreach( SfPurchase p in _purchases )
		{
			if( p._id.Equals( purchaseId ) )
				amount = "" + p._amount;
		}
		return amount;
	}

	//--
	public static void RestoreTransactions()
	{
		if( _state == enState.BILLER_INITIALIZED )
			_integration.RestoreTransactions();
		else
			OnTransactionsRestored( false );
	}

	//--
	private static void HookIntegration()
	{
		if( _integration != null )
		{
			_integration.onBillerReady			+= OnBillerReady;
			_integration.onPurchaseCancelled	+= OnPurchaseCancelled;
			_integration.onPurchaseComplete		+= OnPurchaseComplete;
			_integration.onPurchaseFailed		+= OnPurchaseFailed;
			_integration.onPurchaseRefunded		+= OnPurchaseRefunded;
			_integration.onTransactionsRestored += OnTransactionsRestored;
		}
	}

	private static void UnhookIntegration()
	{
		if( _integration != null )
		{
			_integration.onBillerReady			-= OnBillerReady;
			_integration.onPurchaseCancelled	-= OnPurchaseCancelled;
			_integration.onPurchaseComplete		-= OnPurchaseComplete;
			_integration.onPurchaseFailed		-= OnPurchaseFailed;
			_integration.onPurchaseRefunded		-= OnPurchaseRefunded;
			_integration.onTransactionsRestored -= OnTransactionsRestored;
		}
		_integration = null;
	}


	//event handlers
	//--
	#region EVENT HANDLERS

	//--
	public static void OnBillerReady( SfLibBillerIntegration.enSfBillerResult state )
	{
		// Listeners get true only for SUCCESS; any other result also lets InitializeBiller start
		// over.
		_state = (state == SfLibBillerIntegration.enSfBillerResult.SUCCESS) ? enState.BILLER_INITIALIZED : enState.BILLER_UNINITIALIZED;
		
		if( onBillerReady != null )
			onBillerReady( state == SfLibBillerIntegration.enSfBillerResult.SUCCESS ? true : false );
	}

	public static void OnPurchaseCancelled( string purchaseId )
	{
		if( onPurchaseCancelled != null )
			onPurchaseCancelled( purchaseId );
	}

	public static void OnPurchaseComplete( string purchaseId, string receipt )
	{
		Sparrow sparrow = Sparrow.GetInstance();
		if( sparrow != null )
		{
			// Only the first purchase with the id is granted: currency adds its amount, and
			// anything else raises its virtual good by that amount. An unknown id grants nothing,
			// but the event still fires after any grant.
			foreach( SfPurchase p in _purchases )
			{
				if( p._id.Equals( purchaseId ) )
				{
					if( p._isCurrency )
						sparrow.VcAddAmount( p._amount );
					else
						sparrow.vgIncrease( p._virtualGoodId, p._amount );

					break;
				}
			}
		}

		if( onPurchaseComplete != null )
			onPurchaseComplete(purchaseId, receipt );
	}

	public static void OnPurchaseFailed( string purchaseId )
	{
		if( onPurchaseFailed != null )
			onPurchaseFailed( purchaseId );
	}

	public static void OnPurchaseRefunded( string purchaseId )
	{
		if( onPurchaseRefunded != null )
			onPurchaseRefunded( purchaseId );
	}

	public static void OnTransactionsRestored( bool success )
	{
		if( success )
		{
			Sparrow sparrow = Sparrow.GetInstance();
			if( sparrow != null )
			{
				foreach( SfPurchase p in _purchases )
				{
					// Each non-consumable the store reports as bought, whose good is at quantity
					// 0, gets exactly one unit back; goods already owned are not given again.
					if( !p._consumable && _integration.GetPurchaseCount( p._id ) != 0 )
					{
						SfVirtualGood vg = sparrow.VgGetItem( p._virtualGoodId );
						if( vg != null && vg.GetQuantity() == 0 )
							sparrow.VgIncrease( vg, 1 );
					}
				}
			}
		}

		if( onTransactionsRestored != null )
			onTransactionsRestored( success );
	}

	#endregion
}
