/*
 * A button that shows a rewarded video ad paying diamonds (VC) when the player holds fewer than
 * 10, and coins otherwise. On enable, and after either ad pays out, it picks the ad and asks it to
 * cache if needed. It then shows the matching icon root only when that ad is ready and no tutorial
 * is active. Clicking shows the chosen ad.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using RenviRel.Ads;
using RenviRel.Management.Tutorial;
using RenviRel.Shop;
using UnityEngine;

namespace RenviRel.Gui.Components
{
	public class RewardedAdButton : Button
	{
		public Transform ContentRoot;
		public Transform RootDiamonds;
		public Transform RootCoins;
		private CurrencyType currentCurrencyType;

		private bool isPlayerLowOnDiamonds
		{
			// Example: a VCAmount of 7 selects the VC ad and the diamonds root; 10 selects the
			// coins ad and root.
			get { return Management.Statistics.PlayerProfile.Instance.VCAmount < 10; }
		}

		protected override void AwakeComponent()
		{
			base.AwakeComponent();
			OnClicked += c => ActivateAd();
		}

		private void ActivateAd()
		{
			FuseAd fuseAd = GetAd(currentCurrencyType);
			fuseAd.Show(true);
		}

		private void ConfigureDisplay()
		{
			var currencyType = isPlayerLowOnDiamonds ? CurrencyType.VC : CurrencyType.Dollars;
			SetCurrencyType(currencyType);
		}

		private void SetCurrencyType(CurrencyType currencyType)
		{
			currentCurrencyType = currencyType;
			// Both roots are hidden first, so SetVisible can show just the one for the current
			// currency.
			RootDiamonds.gameObject.SetActive(false);
			RootCoins.gameObject.SetActive(false);
			
			FuseAd fuseAd = GetAd(currentCurrencyType);

			if (!fuseAd.IsCached())
			{
				fuseAd.Cache();
                Debug.Log(string.Format("Caching next video reward ad (CurrencyType: {0})...", currentCurrencyType));
			}
			
			// Readiness is read right after Cache; a button left hidden here is rechecked only on
			// the next enable or reward.
			var isFreeAdReady = fuseAd.IsReady();
			var tutorialManager = Manager<TutorialManager>.Instance;
			SetVisible(isFreeAdReady && !tutorialManager.IsTutorialActive);
		}

		private void SetVisible(bool visible)
		{
			var root = GetRoot(currentCurrencyType);
			root.gameObject.SetActive(visible);
			ContentRoot.gameObject.SetActive(visible);
			// The collider is toggled with the content so a hidden button takes no clicks.
			collider.enabled = visible;
		}

		private FuseAd GetAd(CurrencyType currencyType)
		{
			var adManager = Manager<AdManager>.Instance;
			return currentCurrencyType == CurrencyType.VC ? adManager.FreeVCAd : adManager.FreeCoinsAd;
		}

		private Transform GetRoot(CurrencyType currencyType)
		{
			return currentCurrencyType == CurrencyType.VC ? RootDiamonds : RootCoins;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			var manager = Manager<AdManager>.Instance;
			// Both ads are watched, so the ad choice is recomputed after any reward.
			manager.FreeCoinsAd.OnRewarded += OnRewarded;
			manager.FreeVCAd.OnRewarded += OnRewarded;

			ConfigureDisplay();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			var manager = Manager<AdManager>.Instance;
			manager.FreeCoinsAd.OnRewarded -= OnRewarded;
			manager.FreeVCAd.OnRewarded -= OnRewarded;
		}

		private void OnRewarded(CurrencyType currencyType, int rewardedAmount)
		{
			ConfigureDisplay();
		}
	}
}
