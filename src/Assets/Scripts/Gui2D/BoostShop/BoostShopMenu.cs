/*
 * Runs the boost shop, building on Awake one BoostDisplay per boost in the garage's boost database
 * and one BoostSlotDisplay per garage boost slot, each row centred. Buying spends BoostPrice VC
 * and adds the boost to the garage's boost storage, while clicking a filled slot removes that
 * boost and refunds the price unless it came free. A rewarded ad can grant a random boost not yet
 * stored, marked by a PlayerPrefs key so that removing it refunds nothing. Every storage change is
 * saved to PlayerPrefs and followed by Refresh, which redraws the slots first and then the shop
 * displays.
 */
using UnityEngine;

using RenviRel.Gameplay.Boosts;
using RenviRel.Gui.Menus.Garage;
using RenviRel.Gui.Menus.GameModes.Endless;
using RenviRel.Gui.Menus.MessageBox;
using RenviRel.Management;
using RenviRel.Management.CarManagement;
using RenviRel.Management.Statistics;
using RenviRel.Tools;

namespace RenviRel.Gui.Menus.BoostShop {
	public class BoostShopMenu : AwesomeEngine.Gui.Menu.Menu {
		/// <summary>
		/// Cost in VC of one boost, and also the refund when a paid boost is removed from a slot.
		/// </summary>
		public const int BoostPrice = 10;
		/// <summary>
		/// A boost ID is appended to this prefix, and the key's presence marks that boost as
		/// granted by the free-boost ad, so removing it gives no refund.
		/// </summary>
		private const string ppKeyFreeBoostPrefix = "BOOSTSHOP_FREEBOOST_";
		/// <summary>
		/// World-unit gap that CenterHorizontally adds beside each display's width.
		/// </summary>
		public float SlotSpacing = 0.1f;

		public Transform BoostsRoot;
		public Transform BoostSlotsRoot;

		public BoostSlotDisplay BoostSlotDisplayPrefab;
		public BoostDisplay BoostDisplayPrefab;

		public AwesomeEngine.Gui.Components.Button ButtonBack;
		public AwesomeEngine.Gui.Components.Button ButtonStart;

		/// <summary>
		/// Indexed by slot number, so it needs at least as many sprites as the garage's
		/// MaxBoostSlots.
		/// </summary>
		public Sprite[] BoostDisplaySlotTitles;
		public Sprite PlayerBarSprite;

		public AwesomeEngine.Gui.Components.Button ButtonFreeBoost;
		public BoostRewardedMessageBoxContent RewardedMessageBoxContent;


		public BoostDisplay[] BoostDisplays { get; private set; }
		

		public BoostSlotDisplay[] BoostSlotDisplays { get; private set; }

		/// <summary>
		/// Looked up from the ad manager on each access rather than stored.
		/// </summary>
		private Ads.FuseAd freeBoostAd { get { return AwesomeEngine.Core.Managers.Manager<Ads.AdManager>.Instance.FreeBoostAd; } }

		
		/// <summary>
		/// Displays are built only here; later updates go through Refresh, which changes their
		/// contents but never rebuilds them.
		/// </summary>
		private void Awake() {
			CreateBoostDisplays();
			CreateBoostSlotDisplays();

			ButtonBack.OnClicked += (GuiComponent) => {
				AwesomeEngine.Core.Managers.Manager<AwesomeEngine.Gui.Menu.MenuManager>.Instance
					.DeactivateMenu();
			};
			ButtonStart.OnClicked += (GuiComponent) => {
				StartMission();
			};
			
			ButtonFreeBoost.OnClicked += OnButtonFreeBoostClicked;
		}
		
		private void OnEnable() {
			PlayerProfileBar profileBar = PlayerProfileBar.Instance;

			if (profileBar != null)
				profileBar.SetTitleSprite(PlayerBarSprite);

			// Free boost
			freeBoostAd.OnRewarded += OnFreeBoostAdRewarded;
			// Caches the ad in advance so the free-boost button can be offered once the ad is
			// ready.
			if (freeBoostAd.IsProviderReady() && !freeBoostAd.IsCached())
				freeBoostAd.Cache();

			Management.Tutorial.TutorialManager tutorialManager = AwesomeEngine.Core.Managers.Manager<Management.Tutorial.TutorialManager>.Instance;
			// Hidden while a tutorial is active or when the ad cannot be shown yet.
			ButtonFreeBoost.gameObject.SetActive(freeBoostAd.IsReady() && !tutorialManager.IsTutorialActive);

			// Scale pulses between 1.5 and 1.35 (1.5 × 0.9) through MotionTools.Pulsate.
			Vector3 startScale = Vector3.one * 1.5f;
			Vector3 endScale = startScale * 0.9f;
			StartCoroutine(MotionTools.Pulsate(1f, float.PositiveInfinity, t =>
				ButtonFreeBoost.transform.localScale = Vector3.Lerp(startScale, endScale, t)));
		}

		private void OnDisable() {
			// Pairs with the subscription in OnEnable, so an ad reward received while the menu is
			// disabled unlocks nothing here.
			freeBoostAd.OnRewarded -= OnFreeBoostAdRewarded;
		}

		private void CreateBoostDisplays() {
			GarageManager garageManager = AwesomeEngine.Core.Managers.Manager<GarageManager>.Instance;
			CarBoostDatabase database = garageManager.CarBoostDatabase;
			var carBoosts = database.Boosts;
			
			// One display per database boost, in database order.
			BoostDisplays = new BoostDisplay[carBoosts.Count];
			
			for (int i = 0; i < carBoosts.Count; i++) {
				CarBoost boost = carBoosts[i];

				BoostDisplay boostDisplay = (BoostDisplay)Instantiate(BoostDisplayPrefab);
				// Every display starts at BoostsRoot's origin with identity rotation and unit
				// scale; CenterHorizontally then spreads them apart along x.
				boostDisplay.transform.parent = BoostsRoot;
				boostDisplay.transform.localPosition = Vector3.zero;
				boostDisplay.transform.localRotation = Quaternion.identity;
				boostDisplay.transform.localScale = Vector3.one;
				
				boostDisplay.SetCarBoost(boost);
				// All displays share this one handler, which reads the boost from the display it
				// is passed.
				boostDisplay.OnClicked += OnButtonBuyClicked;
				
				BoostDisplays[i] = boostDisplay;
			}
			
			CenterHorizontally(BoostDisplays, SlotSpacing);
		}

		private void CreateBoostSlotDisplays() {
			GarageManager garageManager = AwesomeEngine.Core.Managers.Manager<GarageManager>.Instance;
			int maxBoostSlots = garageManager.MaxBoostSlots;

			BoostSlotDisplays = new BoostSlotDisplay[maxBoostSlots];

			for (int i = 0; i < maxBoostSlots; i++) {
				BoostSlotDisplay slotDisplay = (BoostSlotDisplay)Instantiate(BoostSlotDisplayPrefab);
				slotDisplay.transform.parent = BoostSlotsRoot;
				slotDisplay.transform.localPosition = Vector3.zero;
				slotDisplay.transform.localRotation = Quaternion.identity;
				slotDisplay.transform.localScale = Vector3.one;

				slotDisplay.SpriteRendererTitle.sprite = BoostDisplaySlotTitles[i];
				
				// Capture for anonymous function
				slotDisplay.Button.OnClicked += (GuiComponent) =>
					OnButtonDeleteClicked(slotDisplay);
				
				BoostSlotDisplays[i] = slotDisplay;
			}
			CenterHorizontally(BoostSlotDisplays, SlotSpacing);
		}

		/// <summary>
		/// Adds to each component's world x an offset spread evenly from -half to +half of the
		/// total width, taking the first component's bounds width for all of them. Example: three
		/// components 1 wide with spacing 0.1 give total 3.3 and half 1.65, so lerp factors 0, 0.5
		/// and 1 give offsets -1.65, 0 and 1.65; a single component gets factor 0.5 and offset 0.
		/// Needs at least one component, since comps[0] is read.
		/// </summary>
		private void CenterHorizontally(AwesomeEngine.Gui.Components.GuiComponent[] comps, float spacing) {
			Vector3 compSize = comps[0].Bounds.size;
			float compWidth = compSize.x;
			int numComps = comps.Length;
			float totalWidth = numComps * (compWidth + spacing);
			float halfTotalWidth = totalWidth / 2.0f;

			for (var i = 0; i < comps.Length; i++) {
				AwesomeEngine.Gui.Components.GuiComponent comp = comps[i];
				float x = Mathf.Lerp(-halfTotalWidth, halfTotalWidth, numComps > 1 ? (float)i / (numComps - 1) : 0.5f);
				Vector3 pos = comp.transform.position;
				pos.x += x;

				comp.transform.position = pos;
			}
		}

		/// <summary>
		/// Checks run in order (storage full, boost already active, too little VC), and each shows
		/// a message box and returns before any VC is spent.
		/// </summary>
		private void OnButtonBuyClicked(BoostDisplay display) {
			CarBoostStorage boostStorage = AwesomeEngine.Core.Managers.Manager<GarageManager>.Instance.BoostStorage;

			if (boostStorage.IsFull) {
				Debug.Log("Can't add another boost: storage is full.");
				Gui.MessageBox.MessageBox.Show("No empty boost\nslots left.", MessageBox.Contents.DefaultMessageBoxContent.MessageBoxOptions.OK);
				return;
			}

			// Make sure this boost is not already active
			CarBoost boost = display.Boost;
			if (boostStorage.ContainsBoost(boost)) {
				Gui.MessageBox.MessageBox.Show("Boost is already active.", MessageBox.Contents.DefaultMessageBoxContent.MessageBoxOptions.OK);
				return;
			}

			PlayerProfile playerProfile = PlayerProfile.Instance;
			
			if (playerProfile.VCAmount < BoostPrice) {
				Gui.MessageBox.MessageBox.ShowInsufficientCurrency(RenviRel.Shop.CurrencyType.VC);
				return;
			}

			// Deleting the free-boost key marks this copy as paid, so removing it later refunds
			// BoostPrice.
			playerProfile.VCAmount -= BoostPrice;
			PlayerPrefs.DeleteKey(ppKeyFreeBoostPrefix + boost.ID);
			playerProfile.Save();
			
			AddBoost(boost);
		}

		/// <summary>
		/// Removes the slot's boost from storage, then refunds BoostPrice only if no free-boost key
		/// exists for it.
		/// </summary>
		private void OnButtonDeleteClicked(BoostSlotDisplay display) {
			GarageManager garage = AwesomeEngine.Core.Managers.Manager<GarageManager>.Instance;
			CarBoostStorage boostStorage = garage.BoostStorage;
			// An emptied slot keeps its old CarBoost after RefreshBoostSlotDisplays, so the
			// ContainsBoost check is what stops a second removal and a second refund.
			if (display.CarBoost == null || !boostStorage.ContainsBoost(display.CarBoost))
				return;

			boostStorage.DeleteBoost(display.CarBoost);
			boostStorage.SaveToPlayerPrefs();
			
			string ppKeyFreeBoost = ppKeyFreeBoostPrefix + display.CarBoost.ID;
			PlayerProfile playerProfile = PlayerProfile.Instance;
			// Example: a paid boost has no key and returns 10 VC, while a free boost has the key
			// and returns 0; the key is then deleted either way.
			playerProfile.VCAmount += PlayerPrefs.HasKey(ppKeyFreeBoost) ? 0 : BoostPrice;
			PlayerPrefs.DeleteKey(ppKeyFreeBoost);
			playerProfile.Save();

			Refresh();
		}
		
		
		private void OnButtonFreeBoostClicked(AwesomeEngine.Gui.Components.GuiComponent sender) {
			// Hidden at once so the ad cannot be started twice; OnEnable shows it again if an ad
			// is ready.
			ButtonFreeBoost.gameObject.SetActive(false);
			freeBoostAd.Show();
		}

		private void OnFreeBoostAdRewarded(RenviRel.Shop.CurrencyType currencyType, int rewardedAmount) {
			// The currency type and amount are ignored, and the reward is always a boost.
			UnlockFreeBoost();
		}

		/// <summary>
		/// Also lets the unlock be triggered from the component's context menu in the Unity editor.
		/// </summary>
		[ContextMenu("Test unlock free boost")]
		private void UnlockFreeBoost() {
			GarageManager garage = AwesomeEngine.Core.Managers.Manager<GarageManager>.Instance;
			CarBoostStorage boostStorage = garage.BoostStorage;
			
			// Nothing is granted when storage is full.
			if (boostStorage.IsFull)
				return;
			
			CarBoost[] boosts = boostStorage.Boosts;
			CarBoostDatabase boostDatabase = AwesomeEngine.Core.Managers.Manager<GarageManager>.Instance.CarBoostDatabase;
			var carBoosts = boostDatabase.Boosts;
			var possibleBoosts = new System.Collections.Generic.List<CarBoost>(carBoosts);
			
			// Whatever is left in the list is a database boost not yet in storage.
			for (int i = 0; i < boosts.Length; i++)
				possibleBoosts.Remove(boosts[i]);

			// Nothing is granted when every database boost is already stored.
			if (possibleBoosts.Count == 0)
				return;
			
			// Integer Random.Range excludes the upper bound, so the index is always valid.
			int random = Random.Range(0, possibleBoosts.Count);
			CarBoost activateBoost = possibleBoosts[random];
			// The key is set before AddBoost, so a later removal of this boost refunds nothing.
			PlayerPrefs.SetInt(ppKeyFreeBoostPrefix + activateBoost.ID, 1);
			AddBoost(activateBoost);

			// The content is filled after it is shown, using the instance that Show returns.
			BoostRewardedMessageBoxContent content = Gui.MessageBox.MessageBox
				.Show(RewardedMessageBoxContent);
			content.SetRewardedBoost(activateBoost);
		}

		/// <summary>
		/// Refresh must run before FindSlotWithBoost, because slot displays only learn their boost
		/// in RefreshBoostSlotDisplays; then the slot now holding the boost pulses.
		/// </summary>
		private void AddBoost(CarBoost boost) {
			CarBoostStorage boostStorage = AwesomeEngine.Core.Managers.Manager<GarageManager>.Instance.BoostStorage;
			boostStorage.AddBoost(boost);
			boostStorage.SaveToPlayerPrefs();

			Refresh();

			BoostSlotDisplay slotDisplay = FindSlotWithBoost(boost);
			if (slotDisplay != null)
				slotDisplay.Pulsate();
		}

		private void RefreshBoostSlotDisplays() {
			CarBoostStorage boostStorage = AwesomeEngine.Core.Managers.Manager<GarageManager>.Instance.BoostStorage;
			
			// Assumes storage MaxSlots is no larger than BoostSlotDisplays, whose length came from
			// the garage's MaxBoostSlots.
			for (int i = 0; i < boostStorage.MaxSlots; i++) {
				BoostSlotDisplay boostSlotDisplay = BoostSlotDisplays[i];
				
				CarBoost boost = boostStorage.GetBoost(i);
				if (boost != null) {
					boostSlotDisplay.SetCarBoost(boost);
				} else {
					// Only the icon is cleared, so the slot's CarBoost property keeps its previous
					// value.
					boostSlotDisplay.SpriteRendererIcon.sprite = null;
				}
			}
		}
		
		private BoostSlotDisplay FindSlotWithBoost(CarBoost boost) {
			for (var i = 0; i < BoostSlotDisplays.Length; i++) {
				BoostSlotDisplay display = BoostSlotDisplays[i];
				if (display.CarBoost == boost)
					return display;
			}
			
			return null;
		}

		private void RefreshBoostDisplays() {
			for (var i = 0; i < BoostDisplays.Length; i++) {
				BoostDisplay display = BoostDisplays[i];
				display.RefreshDisplay();
			}
		}
		
		/// <summary>
		/// Slots are redrawn first, then shop displays, which grey icons and hide buy buttons by
		/// storage membership.
		/// </summary>
		public void Refresh() {
			RefreshBoostSlotDisplays();
			RefreshBoostDisplays();
		}
		
		/// <summary>
		/// Redraws from current storage every time the menu is stacked.
		/// </summary>
		public override void OnStacked() {
			Refresh();
		}

		private void StartMission() {
			Management.OcMissionManager.StartMission();
		}
	}
}
