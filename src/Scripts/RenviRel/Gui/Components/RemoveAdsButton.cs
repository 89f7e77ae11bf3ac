/*
 * A GUI button that shows the remove-ads product's DollarAmount and pulsates while enabled. It is
 * shown only while ads are not removed, billing is enabled and neither the tutorial nor the intro
 * prompt is active. It rechecks these conditions when the tutorial intro starts or an in-app
 * purchase completes. Clicking opens a message box for the product, and its Yes buys it.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using RenviRel.Ads;
using RenviRel.Gui.MessageBox;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Management.Tutorial;
using RenviRel.Shop;
using RenviRel.Shop.VirtualProducts;
using RenviRel.Tools;
using UnityEngine;

namespace RenviRel.Gui.Components
{
	public class RemoveAdsButton : GuiComponent
	{
		public TextMesh TextCoins;
		public Button Button;
		public Transform PulsateRoot;

		public CurrencyProduct RemoveAdsProduct;
		public RemoveAdsMessageBoxContent RemoveAdsMessageBoxContent;

		public Transform Transform { get; private set; }
		
		
		protected override void AwakeComponent()
		{
			base.AwakeComponent();

			Transform = GetComponent<Transform>();
			TextCoins.text = RemoveAdsProduct.DollarAmount.ToString();
			Button.OnClicked += OnButtonRemoveAdsClicked;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// Animate (pulsate)
			var startScale = Vector3.one * 1.6f;
			// The scale swings between 1.6 and 1.44 (1.6 × 0.9) using the t that
			// MotionTools.Pulsate passes in.
			var targetScale = startScale * 0.9f;

			StartCoroutine(MotionTools.Pulsate(1f, float.PositiveInfinity,
				t => PulsateRoot.localScale = Vector3.Lerp(startScale, targetScale, t)));

			// Bound before EvaluateVisibility, which may deactivate this GameObject; deactivating
			// calls OnDisable, which unbinds again, so a hidden button stops listening until
			// something re-enables it.
			BindEvents();
			EvaluateVisibility();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			UnbindEvents();
		}

		private void BindEvents()
		{
			Manager<TutorialManager>.Instance.OnIntroStarted += OnTutorialIntroStarted;
			Manager<ShopManager>.Instance.OnInAppPurchaseCompleted += OnInAppPurchaseCompleted;
		}

		private void UnbindEvents()
		{
			Manager<TutorialManager>.Instance.OnIntroStarted -= OnTutorialIntroStarted;
			Manager<ShopManager>.Instance.OnInAppPurchaseCompleted -= OnInAppPurchaseCompleted;
		}

		private void OnTutorialIntroStarted()
		{
			EvaluateVisibility();
		}

		private void OnInAppPurchaseCompleted(VirtualProduct virtualProduct)
		{
			EvaluateVisibility();
		}

		private void EvaluateVisibility()
		{
			var adManager = Manager<AdManager>.Instance;
			var shopManager = Manager<ShopManager>.Instance;
			var tutorialManager = Manager<TutorialManager>.Instance;

			gameObject.SetActive(!adManager.AdsRemoved && shopManager.IsBillingEnabled() && !tutorialManager.IsTutorialActive && !tutorialManager.IsIntroPromptActive);
		}

		private void OnButtonRemoveAdsClicked(GuiComponent sender)
		{
			var messageBox = MessageBox.MessageBox.Show(RemoveAdsMessageBoxContent);
			messageBox.SetProduct(RemoveAdsProduct);
			// A new Yes handler is added on each click, to the box returned by Show.
			messageBox.OnYesClicked += () => RemoveAdsProduct.Buy();
		}
	}
}
