/*
 * Shows the player's level, dollars and virtual currency in a top bar and exposes the most
 * recently registered bar through a static Instance. The texts are filled from PlayerProfile in
 * OnEnable and then kept current by profile events while the bar is enabled. OnDisable unhooks
 * those events except during application quit. The buy-currency button opens the shop and is
 * hidden when billing is disabled.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;

using RenviRel.Management.Statistics;
using RenviRel.Gui.Menus.Shop;
using RenviRel.Shop;

using UnityEngine;

namespace RenviRel.Gui.Menus
{
    /// <summary>
    /// This controller holds all the functions on the top of the MainMenu. This includes the user's
    /// - Level
    /// - Money
    /// - Gears
    /// </summary>
    public class PlayerProfileBar : MonoBehaviour
    {
        public TextMesh TextXP;
        public TextMesh TextMoney;
        public TextMesh TextGears;

        public Button ButtonBuyCurrency;

        PlayerProfile PlayerProfile;

        public SpriteRenderer Title;
        public BoostBar BoostBar;

        private SpriteRenderer[] boostSpriteRenderers;

        private bool isShuttingDown = false;

        /// <summary>
        /// Set in Awake and again whenever AssignInstance is called (OcMainMenu does this in its
        /// OnEnable), so it points to whichever bar registered last.
        /// </summary>
        private static PlayerProfileBar instance;
        public static PlayerProfileBar Instance
        {
            get {
                return instance;
            }
        }

        private void Awake()
        {
            AssignInstance();

            ButtonBuyCurrency.OnClicked += OnButtonBuyCurrencyClicked;

            ShopManager shopManager = Manager<ShopManager>.Instance;

            if(!shopManager.IsBillingEnabled())
            {
                ButtonBuyCurrency.gameObject.SetActive(false);
            }

            // Cached here because Unity runs Awake before OnEnable, and OnEnable uses this
            // reference to fill the texts and bind events.
            PlayerProfile = PlayerProfile.Instance;
        }

        private void OnEnable()
        {
            BindEvents();

            // Initial values are pulled directly because change events fired while the bar was
            // disabled were not received.
            TextXP.text = PlayerProfile.Level.ToString();
            TextMoney.text = PlayerProfile.Dollars.ToString();
            TextGears.text = PlayerProfile.VCAmount.ToString();
        }

        public void AssignInstance()
        {
            instance = this;
        }

        private void OnDisable()
        {
            UnbindEvents();
        }

        private void OnDollarsChanged(int newDollars)
        {
            TextMoney.text = newDollars.ToString();
        }

        private void OnGearsChanged(int newGears)
        {
            TextGears.text = newGears.ToString();
        }

        /// <summary>
        /// Only the new level is displayed.
        /// </summary>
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
            // After OnApplicationQuit the handlers are left attached instead of touching
            // PlayerProfile during shutdown.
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

        public void SetTitleSprite(Sprite sprite)
        {
            Title.sprite = sprite;
        }
    }
}
