/*
 * A compact profile bar that shows level, coins and virtual currency. It works like
 * PlayerProfileBar: it caches PlayerProfile in Awake, fills the texts in OnEnable, tracks changes
 * through profile events while enabled, and skips unbinding during application quit. Its shop
 * button opens the shop menu with no billing check and no static instance.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;

using RenviRel.Management.Statistics;
using RenviRel.Gui.Menus.Shop;

using UnityEngine;

namespace RenviRel.Gui.Menus
{
    /// <summary>
    /// This controller holds all the functions on the top of the navigation menu. This includes the user's
    /// - Level
    /// - Coins
    /// - Virtual currency
    /// </summary>
    public class PlayerProfileBarSmall : MonoBehaviour
    {
        public TextMesh TextXP;
        public TextMesh TextCoins;
        public TextMesh TextVC;

        public Button ButtonShop;

        PlayerProfile PlayerProfile;

        private bool isShuttingDown = false;
        
        private void Awake()
        {
            ButtonShop.OnClicked += OnButtonBuyCurrencyClicked;

            // Cached in Awake, which Unity runs before OnEnable, where the reference is first
            // used.
            PlayerProfile = PlayerProfile.Instance;
        }

        private void OnEnable()
        {
            BindEvents();

            // Reads current values on enable, because updates fired while the bar was disabled
            // were not received.
            TextXP.text = PlayerProfile.Level.ToString();
            TextCoins.text = PlayerProfile.Dollars.ToString();
            TextVC.text = PlayerProfile.VCAmount.ToString();
        }

        private void OnDisable()
        {
            UnbindEvents();
        }

        private void OnDollarsChanged(int newDollars)
        {
            TextCoins.text = newDollars.ToString();
        }

        private void OnGearsChanged(int newGears)
        {
            TextVC.text = newGears.ToString();
        }

        private void OnLeveledUp(int oldLevel, int newLevel)
        {
            TextXP.text = newLevel.ToString();
        }

        private void BindEvents()
        {
            PlayerProfile.OnDollarsChanged += OnDollarsChanged;
			PlayerProfile.OnVCChanged += OnGearsChanged;
			PlayerProfile.OnLeveledUp += OnLeveledUp;
		}

        private void UnbindEvents()
        {
            // Set by OnApplicationQuit. During shutdown the handlers are left attached rather than
            // reaching into PlayerProfile.
            if(isShuttingDown)
                return;

            PlayerProfile.OnDollarsChanged -= OnDollarsChanged;
			PlayerProfile.OnVCChanged -= OnGearsChanged;
			PlayerProfile.OnLeveledUp -= OnLeveledUp;
		}

        private void OnApplicationQuit()
        {
            isShuttingDown = true;
        }

        private void OnButtonBuyCurrencyClicked(GuiComponent sender)
        {
            Manager<MenuManager>.Instance.ActivateMenu<ShopMenu>(true);
        }
    }
}
