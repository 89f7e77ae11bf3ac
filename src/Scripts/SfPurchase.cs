/*
 * Describes one purchasable item for the inspector. It holds a default product id, optional
 * per-store ids that apply when their _override flag is set, the virtual currency granted
 * (_virtualGoodId, _amount), whether the item is consumable and a price for tracking. Nothing in
 * this class reads these values.
 */
using System;
using UnityEngine;

public class SfPurchase : MonoBehaviour
{
	/// <summary>
	/// Serializable, so each store's flag and id pair can be edited inline in the inspector.
	/// </summary>
	[ Serializable ]
	public class SfPurchaseOverrideID
	{
		public bool _override = false;
		public string _id = null;
	}

	public string _id = null;

	public bool _isCurrency = false;
	public string _virtualGoodId = null;
	public int _amount = 0;

	public SfPurchaseOverrideID _googlePlay = new SfPurchaseOverrideID();
	public SfPurchaseOverrideID _amazonAppStore = new SfPurchaseOverrideID();
	public SfPurchaseOverrideID _appleAppStore = new SfPurchaseOverrideID();
	public SfPurchaseOverrideID _macAppStore = new SfPurchaseOverrideID();
	public SfPurchaseOverrideID _windowsPhone8AppStore = new SfPurchaseOverrideID();
	public SfPurchaseOverrideID _windowsAppStore = new SfPurchaseOverrideID();
	public SfPurchaseOverrideID _nokiaAppStore = new SfPurchaseOverrideID();
	
	public bool _consumable = false;
	public double trackingPrice = 0d;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
