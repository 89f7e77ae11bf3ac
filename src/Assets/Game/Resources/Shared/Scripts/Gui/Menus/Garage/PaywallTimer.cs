/*
 * Shows a countdown until an upgrade's paywall ends and reports when it runs out or when the
 * fast-buy button is pressed. SetUpgrade must run first. It stores the purchase information and
 * slot, takes the icon from the slot's upgrade, subscribes to the button and draws the first text.
 * Update then recomputes the remaining time every frame. GetTimeString formats both this countdown
 * and an upgrade's configured installation duration.
 */
using System;
using System.Collections.Generic;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using RenviRel.Gui.Menus.Garage.Components;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Management;
using RenviRel.Management.CarManagement;
using RenviRel.Management.CarManagement.Upgrading;
using RenviRel.Shop;
using UnityEngine;

namespace RenviRel.Gui.Menus.Garage
{
	/// <summary>
	/// Serializable so the inspector can fill Name, Transforms and TimerRoot; Upgrades is an
	/// auto-property, so Unity does not serialize it and it has to be filled in code.
	/// </summary>
	[Serializable]
	public class UpgradeGroup
	{
		public string Name;
		public List<Transform> Transforms;
		public Transform TimerRoot;

		// Cached references to corresponding upgrades
		public List<CarUpgrade> Upgrades { get; set; }
	}

	public class PaywallTimer : MonoBehaviour
	{
		public TextMesh TextTimeLeft;
		public Button ButtonAvertPaywall;
		public SpriteRenderer IconRenderer;

		public PurchaseInformation PurchaseInformation;
		public CarUpgradeSlot UpgradeSlot { get; private set; }
		public CarUpgrade Upgrade
		{
			get { return UpgradeSlot.Upgrade; }
		}

		public delegate void TimerEventHandler(PaywallTimer timer);
		public event TimerEventHandler OnTimeReached;
		public event TimerEventHandler OnFastBuyClicked;

		public void SetUpgrade(PurchaseInformation purchaseInfo, CarUpgradeSlot upgradeSlot)
		{
			PurchaseInformation = purchaseInfo;
			UpgradeSlot = upgradeSlot;
			IconRenderer.sprite = Upgrade.Icon;

			// Each call to SetUpgrade adds one more subscription to the same button.
			ButtonAvertPaywall.OnClicked += OnButtonAvertPaywallClicked;

			UpdateText();
		}

		private void Update()
		{
			UpdateText();
		}

		private void UpdateText()
		{
			var timeTillAvailable = PurchaseInformation.GetTimeTillAvailable();

			TextTimeLeft.text = GetTimeString(timeTillAvailable);

			// The timer only stops once someone listens to OnTimeReached; with no subscriber it
			// stays enabled and keeps refreshing the text.
			if(timeTillAvailable.TotalSeconds <= 0 && OnTimeReached != null)
			{
				OnTimeReached(this);
				// Disabling the component stops Update, so OnTimeReached is raised once per
				// expiry.
				enabled = false;
			}
		}

		private void OnButtonAvertPaywallClicked(GuiComponent sender)
		{
			if (OnFastBuyClicked != null)
				OnFastBuyClicked(this);
		}

		/// <summary>
		/// Durations of an hour or more show whole hours: 2h30m gives TotalHours 2.5 and "2 hrs".
		/// Shorter spans use the Minutes and Seconds components: 5m7s gives "5:07 min" through the
		/// padded branch, and 5m42s gives "5:42 min".
		/// </summary>
		public static string GetTimeString(TimeSpan timeSpan)
		{
			if (timeSpan.TotalHours >= 1)
			{
				var hours = Mathf.FloorToInt((float) timeSpan.TotalHours);
				return string.Format ("{0} hrs", hours);
			}

			if (timeSpan.Seconds >= 10)
				return string.Format ("{0}:{1} min", timeSpan.Minutes, timeSpan.Seconds);

			// We need to type 0 if seconds < 10, for example 01, 02, 09.
			return string.Format ("{0}:0{1} min", timeSpan.Minutes, timeSpan.Seconds);
		}

		/// <summary>
		/// Formats the upgrade's PaywallSettings.InstallationDuration with the same rules as the
		/// TimeSpan overload.
		/// </summary>
		public static string GetTimeString(CarUpgrade carUpgrade)
		{
			var paywallSettings = carUpgrade.PaywallSettings;
			var duration = paywallSettings.InstallationDuration.ToTimeSpan();
			var text = GetTimeString (duration);

			return text;
		}
	}
}
