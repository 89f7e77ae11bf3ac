/*
 * Base for billing integrations. Each public request acts only in the state it requires, moves
 * _state to a busy state, and calls an abstract Do method; a false return is reported at once
 * through the matching callback. Subclasses report asynchronous outcomes through the protected On
 * methods, which set _state back and raise the public events. A request made while not
 * INITIALIZED, such as a second purchase before the first one's callback, is ignored and fires
 * nothing.
 */
using UnityEngine;
using System;

public abstract class SfLibBillerIntegration
{
	public enum enIntegrationState
	{
		UNINITIALIZED,
		INITIALIZING,
		INITIALIZED,
		PURCHASING,
		RESTORING
	}

	public enum enSfBillerResult
	{
		SUCCESS,
		SUCCESS_WITH_ERRORS,
		CRITICAL_ERROR,
	}
	public enIntegrationState	_state = enIntegrationState.UNINITIALIZED;

	public event Action<enSfBillerResult>	onBillerReady;
	public event Action<string>			onPurchaseCancelled;
	public event Action<string, string>	onPurchaseComplete;
	public event Action<string>			onPurchaseFailed;
	public event Action<string>			onPurchaseRefunded;
	public event Action<bool>			onTransactionsRestored;

	//Integration handles
	public void Initialize()
	{
		// Only acts from UNINITIALIZED; calls made while initializing or after the biller is ready
		// are ignored.
		if( _state == enIntegrationState.UNINITIALIZED )
		{
			_state = enIntegrationState.INITIALIZING;
			if( !DoInitialise() )
				OnBillerReady( enSfBillerResult.CRITICAL_ERROR );
		}
	}

	//--
	public void InitiatePurchase( SfPurchase purchasable )
	{
		if( _state == enIntegrationState.INITIALIZED )
		{
			_state = enIntegrationState.PURCHASING;
			// A false return means the purchase never began; OnPurchaseFailed returns the state to
			// INITIALIZED so another purchase can start.
			if( !DoInitiatePurchase( purchasable ) )
				OnPurchaseFailed( purchasable._id );
		}
	}

	//--
	public void InitiatePurchase( string purchasableId )
	{
		if( _state == enIntegrationState.INITIALIZED )
		{
			_state = enIntegrationState.PURCHASING;
			if( !DoInitiatePurchase( purchasableId ) )
				OnPurchaseFailed( purchasableId );
		}
	}

	//--
	public void RestoreTransactions()
	{
		if( _state == enIntegrationState.INITIALIZED )
		{
			_state = enIntegrationState.RESTORING;
			// A restore that cannot start is reported as an unsuccessful restore.
			if( !DoRestoreTransactions() )
				OnTransactionsRestored( false );
		}
	}

	//integration callbacks
	protected virtual void OnBillerReady( enSfBillerResult result )
	{
		// Any result other than SUCCESS, including SUCCESS_WITH_ERRORS, leaves the integration
		// UNINITIALIZED so that Initialize can be tried again.
		_state = result == enSfBillerResult.SUCCESS ? enIntegrationState.INITIALIZED : enIntegrationState.UNINITIALIZED;
		if( onBillerReady != null )
			onBillerReady( result );
	}


	protected virtual void OnPurchaseCancelled( string purchaseId )
	{
		// The state is reset before handlers run, so a handler may start a new purchase straight
		// away.
		_state = enIntegrationState.INITIALIZED;
		if( onPurchaseCancelled != null )
			onPurchaseCancelled( purchaseId );
	}

	protected virtual void OnPurchaseComplete( string purchaseId, string receipt )
	{
		_state = enIntegrationState.INITIALIZED;
		if( onPurchaseComplete != null )
			onPurchaseComplete( purchaseId, receipt );
	}

	protected virtual void OnPurchaseFailed( string purchaseId )
	{
		_state = enIntegrationState.INITIALIZED;
		if( onPurchaseFailed != null )
			onPurchaseFailed( purchaseId );
	}

	protected virtual void OnPurchaseRefunded( string purchaseId )
	{
		_state = enIntegrationState.INITIALIZED;
		if( onPurchaseRefunded != null )
			onPurchaseRefunded( purchaseId );
	}

	protected virtual void OnTransactionsRestored( bool success )
	{
		_state = enIntegrationState.INITIALIZED;
		if( onTransactionsRestored != null )
			onTransactionsRestored( success );
	}


	//To be implemented by deriving classes
	//--
	public abstract bool DoInitialise();
	public abstract string GetPurchasePrice( string purchaseId );
	public abstract string GetPurchaseTitle( string purchaseId );
	public abstract bool DoInitiatePurchase( SfPurchase purchasable );
	public abstract bool DoInitiatePurchase( string purchasableId );
	public abstract int  GetPurchaseCount( SfPurchase item );
	public abstract int  GetPurchaseCount( string purchasableId );
	public abstract bool DoRestoreTransactions();
}
