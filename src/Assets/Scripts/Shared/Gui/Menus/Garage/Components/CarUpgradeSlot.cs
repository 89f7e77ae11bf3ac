/*
 * One button in the garage upgrade strip. It holds a CarUpgrade, shows its icon and purchase
 * state, and sends clicks to the CarUpgradeSelector reached through Display. Display must be set
 * before UpgradeSelector, CarSlot, CanBeSelected or UpdateUi are used, since they read through it.
 * UpdateUi refreshes the purchase sprite, the equipped marker and whether the button responds.
 * SetIsSelected, called with the selector's choice, adds or removes the selection highlight and
 * applies skins. PriceBox separately shows the coin and VC prices of a shop product.
 */
using System;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using RenviRel.Gui.Menus.Garage;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Management;
using RenviRel.Management.CarManagement;
using RenviRel.Management.CarManagement.Upgrading;
using RenviRel.Shop;
using RenviRel.Tools;
using UnityEngine;
using Action = System.Action;

namespace RenviRel.Gui.Menus.Garage.Components
{
	public class CarUpgradeSlot : MonoBehaviour
	{
		public Button Button;

		public SpriteRenderer IconRenderer;
		public SpriteRenderer PurchaseStatusRenderer;
		public Sprite PurchasableSprite;
		public Sprite PurchasedSprite;

		private GameObject equippedIndicator;
		private GameObject selectionHighlight;

		public Transform Transform { get; private set; }

		public CarUpgradeDisplay Display { get; set; }

		public CarUpgradeSelector UpgradeSelector
		{
			get { return Display.UpgradeSelector; }
		}

		public CarSlot CarSlot
		{
			get { return Display.CarSlot; }
		}

		public int Index { get; set; }

		private bool isSelected;

		public bool IsSelected
		{
			get { return isSelected; }
		}

		private Coroutine wobbleCoroutine;
		private Coroutine pulsateCoroutine;

		private CarUpgrade upgrade;

		public CarUpgrade Upgrade
		{
			get { return upgrade; }
			set { SetUpgrade(value); }
		}

		public bool IsPurchased
		{
			get
			{
				// Counts as purchased only when the car slot has the upgrade and the shop also
				// reports it bought for this car's ShopID.
				return CarSlot.HasUpgrade (upgrade)
				&& Manager<ShopManager>.Instance.IsPurchased (upgrade, CarSlot.ShopID);
			}
		}

		public bool IsAvailable
		{
			get
			{
				return Manager<ShopManager>.Instance.IsAvailable (upgrade, CarSlot.ShopID);
			}
		}

		public bool CanBeSelected
		{
			get
			{
				// Purchased upgrades, skins, a display with a paywall and inactive slots are all
				// excluded.
				return !IsPurchased
				&& !upgrade.IsSkin
				&& !Display.HasPaywall
				&& gameObject.activeSelf;
			}
		}

		private void Awake()
		{
			Transform = GetComponent<Transform>();

			Button.OnClicked += OnButtonClicked;
		}

		private void OnEnable()
		{
		}

		private void OnButtonClicked(GuiComponent sender)
		{
			// Selection goes through the selector; the player-input flag lets a bought skin be
			// saved to the car slot.
			UpgradeSelector.SetSelectedUpgradeSlot(this, changedByPlayerInput: true);
		}

		public void SetUpgrade(CarUpgrade newUpgrade)
		{
			upgrade = newUpgrade;
			IconRenderer.sprite = newUpgrade.Icon;
		}

		public void UpdateUi()
		{
			var purchased = IsPurchased;

			PurchaseStatusRenderer.sprite = purchased ? PurchasedSprite : PurchasableSprite;

			// The equipped marker appears when this upgrade is the car's selected body skin or its
			// selected wheels skin.
			if (CarSlot.SelectedBodySkin == upgrade
			|| CarSlot.SelectedWheelsSkin == upgrade)
			{
				CreateEquippedIndicator(UpgradeSelector.EquippedHighlightPrefab);
			}
			else
			{
				DestroyEquippedIndicator();
			}

			// Button rule: locked car means disabled; skins stay enabled even when bought, so they
			// can be re-equipped; other upgrades are enabled only while not purchased.
			if(!CarSlot.IsUnlocked)
			{
				SetButtonEnabled(false);
			}
			else if(upgrade.IsSkin)
			{
				SetButtonEnabled(true);
			}
			else
			{
				SetButtonEnabled(!purchased);
			}
		}

		private void CreateEquippedIndicator(GameObject prefab)
		{
			// Any previous indicator is removed first, so at most one exists per slot.
			DestroyEquippedIndicator();

			equippedIndicator = (GameObject) Instantiate (prefab);
			var indicatorTransform = equippedIndicator.transform;
			indicatorTransform.parent = Transform;
			indicatorTransform.localPosition = Vector3.zero;
			indicatorTransform.localScale = Vector3.one;
			indicatorTransform.localRotation = Quaternion.identity;
		}

		private void DestroyEquippedIndicator()
		{
			if (equippedIndicator == null)
				return;

			Destroy (equippedIndicator.gameObject);
			equippedIndicator = null;
		}

		private void SetButtonEnabled(bool isEnabled)
		{
			IconRenderer.color = isEnabled ? Color.white : Color.gray;

			// Turning off the collider is what stops clicks; the gray tint only shows the state.
			Button.collider.enabled = isEnabled;

			// A selected slot that becomes disabled passes the selection on through the selector.
			if(!isEnabled && isSelected)
			{
				UpgradeSelector.SelectNextAvailableUpgradeSlot();
			}
		}

		public void SetIsSelected(bool newIsSelected, bool changedByPlayerInput)
		{
			isSelected = newIsSelected;

			// The highlight is created only if none exists, so repeated selection does not stack
			// copies.
			if (isSelected && selectionHighlight == null)
			{
				selectionHighlight = (GameObject) Instantiate (UpgradeSelector.SelectionHighlightPrefab);
				var highlightTransform = selectionHighlight.transform;
				highlightTransform.parent = Transform;
				highlightTransform.localPosition = Vector3.zero;
				highlightTransform.localScale = Vector3.one;
				highlightTransform.localRotation = Quaternion.identity;
			}
			else if(!isSelected && selectionHighlight != null)
			{
				Destroy (selectionHighlight.gameObject);
				selectionHighlight = null;
			}

			if (isSelected && upgrade.IsSkin)
			{
				// The skin is saved to the car slot only when it is owned, available and picked by
				// the player; otherwise it is only previewed.
				var saveToCarSlot = IsPurchased && IsAvailable && changedByPlayerInput;

				// Updates the render scene
				UpgradeSelector.SetCarSkin (upgrade, saveToCarSlot );

				// Updates UI scene
				Display.UpdateUi ();
			}

			// Selecting an inactive slot scrolls the display to bring it into view.
			if(isSelected && !gameObject.activeSelf)
			{
				Display.ScrollTo (this);
			}
		}

		private void RefreshPulsate()
		{
			if(isSelected)
			{
				Pulsate();
			}
			else
			{
				StopPulsate();
			}
		}

		private void Pulsate()
		{
			StopPulsate();

			// The pulse scales the slot between full size and 85% of it.
			var minScale = Vector3.one * 0.85f;

			pulsateCoroutine = StartCoroutine (MotionTools.Pulsate(0.5f, 1f, Mathf.Infinity,
				t =>
			{
				Transform.localScale = Vector3.Lerp (Vector3.one, minScale, t);
			}));
		}

		private void Wobble(int sign)
		{
			if(wobbleCoroutine != null)
			{
				StopCoroutine (wobbleCoroutine);
			}

			// Tilts up to 10 degrees times t around Z; OnScrolled passes the negated scroll sign,
			// so the tilt opposes the scroll direction.
			wobbleCoroutine = StartCoroutine(MotionTools.Wobble(0.6f, 1f,
				t => { Transform.localRotation = Quaternion.Euler(new Vector3(0, 0, t * sign * 10f)); }
			));
		}

		private void StopPulsate()
		{
			if (pulsateCoroutine == null)
				return;

			StopCoroutine (pulsateCoroutine);
			pulsateCoroutine = null;
			// Restores full scale, since the stopped pulse may have left it shrunk.
			Transform.localScale = Vector3.one;
		}

		public void OnEnteredScrollRange(int scrollDirectionSign)
		{
		}

		public void OnLeftScrollRange(int scrollDirectionSign)
		{
			// Resets any tilt or shrink left when the slot leaves the scroll range.
			Transform.localRotation = Quaternion.identity;
			Transform.localScale = Vector3.one;
		}

		public void OnScrolled(int scrollDirectionSign)
		{
			Wobble(-scrollDirectionSign);
		}
	}

	public class PriceBox : MonoBehaviour
	{
		[Serializable]
		public class PriceBoxEntry
		{
			public Transform Root;
			public TextMesh TextMesh;

			public Button Button;

			public void SetPrice(int price)
			{
				TextMesh.text = price.ToString();
			}
		}

		public PriceBoxEntry BoxCoins;
		public PriceBoxEntry BoxVC;

		/// <summary>
		/// A currency whose price is zero or below has its box hidden; its text is still set.
		/// </summary>
		public void SetProduct(ShopProduct shopProduct)
		{
			ConfigureBox(BoxCoins, shopProduct.PriceDollars, shopProduct.PriceDollars > 0);
			ConfigureBox(BoxVC, shopProduct.PriceVC, shopProduct.PriceVC > 0);
		}

		private void ConfigureBox(PriceBoxEntry priceBox, int price, bool enabled)
		{
			priceBox.Root.gameObject.SetActive(enabled);
			priceBox.SetPrice(price);
		}
	}
}
