using System.Linq;
using System.Text;
using UnityEngine;
using RenviRel.Shop;
using RenviRel.Gui.Menus.Garage;
using RenviRel.Management.CarManagement;
using RenviRel.Input.Touch;
using RenviRel.Input;

namespace RenviRel.Management.Statistics
{
	/// <summary>
	/// Holds the player's level, XP, dollars, touch input mode and steer sensitivity. They are
	/// stored in PlayerPrefs under "PROFILE_" plus a suffix. The VC amount is not stored here; it
	/// is always read from and written to Sparrow.
	/// </summary>
	public class PlayerProfile
    {
        /// <summary>
        /// The PlayerPrefs prefix used for this PlayerProfile.
        /// </summary>
        public const string keyPrefix = "PROFILE";
                     
        /// <summary>
        /// The PlayerPrefs key suffix for player XP.
        /// </summary>
        public const string ppSuffixXP = "XP";
        /// <summary>
        /// The PlayerPrefs key suffix for player currency.
        /// </summary>
        public const string ppSuffixDollars = "DOLLARS";
        /// <summary>
        /// The PlayerPrefs key suffix for player level.
        /// </summary>
        public const string ppSuffixLevel = "LEVEL";
        /// <summary>
        /// The PlayerPrefs key suffix for player touch input mode choice.
        /// </summary>
        public const string ppSuffixTouchInputMode = "TOUCHINPUTMODE";
        /// <summary>
        /// The PlayerPrefs key suffix for player physical slider touch input steer mode sensitivity.
        /// </summary>
        public const string ppSuffixSteerSensitivity = "STEERSENSITIVITY";

        /// <summary>
        /// Starts at -1, so the first SetXp climbs from GetXP(0) and any SetLevel of 0 or more is
        /// accepted.
        /// </summary>
        private int level = -1;

		/// <summary>
		/// The level of the player.
		/// </summary>
		public int Level
		{
            get
            {
                return level;
            }
            set
            {
                SetLevel(value);
            }
		}
				           
        /// <summary>
        /// Starts at -1, so the first SetXp call fires OnXpChanged even for 0 XP. Max(-1, 0) is 0,
        /// which differs from -1.
        /// </summary>
        private int xp = -1;

		/// <summary>
		/// The player's experience points.
		/// </summary>
		public int XP
		{
            get
            {
                return xp;
            }
            set
            {
                SetXp(value);
            }
		}

        /// <summary>
        /// The VC-amount.
        /// </summary>
        public int VCAmount
        {
            get
            {
                return GetVCAmount();
            }
            set
            {
                SetVCAmount(value);
            }
        }
    

		private int dollars;

		/// <summary>
		/// The amount of dollars that the player has.
		/// </summary>
		public int Dollars
		{
			get
			{
                return dollars;
			}
            set
            {
                SetDollars(value);
            }
        }

        private TouchInputMode touchInputMode;

        /// <summary>
        /// The input mode used for touch screens.
        /// </summary>
        public TouchInputMode TouchInputMode
        {
            get
            {
                return touchInputMode;
            }
            set
            {
                SetInputTouchMode(value);
            }
        }

        private float steerSensitivity = 4f;
        /// <summary>
        /// The physical slider steer mode input sensitivity.
        /// </summary>
        public float SteerSensitivity
        {
            get
            {
                return steerSensitivity;
            }
            set
            {
                SetSteerSensitivity(value);
            }
        }

        /// <summary>
		/// A handler method to be called when the player has new XP.
		/// </summary>
        /// <param name='newXp'>
		/// New total xp.
		/// </param>
        public delegate void XPChangedHandler(int newXp);
        /// <summary>
        /// Event that is triggerd when the player has an XP increase.
        /// </summary>
        public event XPChangedHandler OnXpChanged;

		/// <summary>
		/// A handler method to be called when the player has leveled up.
		/// </summary>
		/// <param name='oldLevel'>
		/// Old level.
		/// </param>
		/// <param name='newLevel'>
		/// New level.
		/// </param>
		public delegate void LeveledUpHandler(int oldLevel, int newLevel);
		/// <summary>
		/// Event that is triggered when the player has leveled up.
		/// </summary>
		public event LeveledUpHandler OnLeveledUp;

        /// <summary>
        /// A handler method to be called when the player's coin score changes.
        /// </summary>
        /// <param name="newScore">
        /// New coin score.
        /// </param>
        public delegate void CurrencyChangeHandler(int newScore);

        /// <summary>
        /// A handler method to be called when the player's gold changes.
        /// </summary>
        /// <param name="newGold">
        /// New gold amount.
        /// </param>
        public delegate void GoldChangedHandler(int newGold);

		/// <summary>
		/// The event that is called when the VC amount changes.
		/// </summary>
		public event CurrencyChangeHandler OnVCChanged;
    
        /// <summary>
        /// The event that is called when the dollar amount changes.
        /// </summary>
        public event CurrencyChangeHandler OnDollarsChanged;

        /// <summary>
        /// A handler method to be called when the player's touch input mode changes.
        /// </summary>
        /// <param name="newMode">
        /// New touch input mode.
        /// </param>
        public delegate void TouchInputModeEventHandler(TouchInputMode newMode);
        /// <summary>
        /// The event that is called when the touch input mode changes.
        /// </summary>
        public event TouchInputModeEventHandler OnTouchInputModeChanged;

        /// <summary>
        /// An event handler called when the physical slider steer mode input sensitivity changes.
        /// </summary>
        /// <param name="sensitivity">Sensitivity.</param>
        public delegate void SteerSensitivityDelegate(float sensitivity);
        /// <summary>
        /// An event that is called when the physical slider steer mode input sensitivity changes.
        /// </summary>
        public event SteerSensitivityDelegate OnSteerSensitivityChanged;

		/// <summary>
		/// The component that keeps track of this player profile
		/// </summary>
		private PlayerProfileManager ppMan
		{
			get
			{
                return PlayerProfileManager.Instance;
            }
		}
        
        /// <summary>
        /// Gets the singleton instance of the PlayerProfile
        /// </summary>
        /// <value>
        /// The PlayerProfile of the current game.
        /// </value>
        public static PlayerProfile Instance
        {
            get
            {
                return AwesomeEngine.Core.Managers.Manager<PlayerProfileManager>.Instance.PlayerProfile;
            }
        }

        /// <summary>
        /// Gets the XP configuration.
        /// </summary>
        /// <value>
        /// The XP configuration.
        /// </value>
        public XPConfiguration XPConfiguration
        {
            get
            {
                return ppMan.XPConfiguration;
            }
        }
    
        /// <summary>
        /// Sets the xp.
        /// </summary>
        /// <param name='xp'>
        /// Xp.
        /// </param>
		public void SetXp(int xp)
		{
            // ignore when the player has max level
            if (level >= XPConfiguration.MaxLevel)
            {
                return;
            }

            // clamp xp value 
            int newXP = Mathf.Clamp(Mathf.Max(this.xp, xp), 0, XPConfiguration.MaxLevelXP);

			// if new xp is not higher, do nothing
            if (newXP == this.xp)
			{
				return;
			}

			// check how many levels were gained
            if (newXP >= XPConfiguration.GetXP(level + 1))
			{
				int oldLevel = level;
                // One call can gain several levels and raises a single OnLeveledUp, for example
                // (2, 5). The loop stops at MaxLevel.
                while (XPConfiguration.GetXP(level + 1) <= newXP && level < XPConfiguration.MaxLevel)
				{
					level++;
				}
				// triggers leveled up event
				if (OnLeveledUp != null)
				{
					// Handlers run before this.xp is updated, so they see the new level but the
					// old XP.
					OnLeveledUp(oldLevel, level);
				}
			}

			// set new xp
            this.xp = newXP;

			// trigger xp changed event
			if (OnXpChanged != null)
			{
				OnXpChanged(this.xp);
			}
		}

        /// <summary>
        /// Returns the fraction of the way from the current level's XP to the next level's. With
        /// GetXP(L)=1000, GetXP(L+1)=1500 and XP 1250, the result is 0.5.
        /// </summary>
        public float GetLevelProgress()
        {
            float xpMin = XPConfiguration.GetXP(Level);
            float xpMax = XPConfiguration.GetXP(Level + 1);
            float xpLevel = xpMax - xpMin;
            return (XP - xpMin) / xpLevel;
        }

        /// <summary>
        /// Returns the VC-value of the player.
        /// </summary>
        public int GetVCAmount()
        {
            // Without a Sparrow instance the game reports 9999 VC, and SetVCAmount does nothing.
            Sparrow sparrow = Sparrow.GetInstance();
            if (sparrow == null)
            {
                // assume max VC when not running on device
                return 9999;
            }
            return sparrow.VcGetAmount();
        }

        /// <summary>
        /// Sets the VC-value of the player.
        /// </summary>
        /// <param name='gold'>
        /// Gold.
        /// </param>
        public void SetVCAmount(int gold)
        {
            Sparrow sparrow = Sparrow.GetInstance();
            if (sparrow == null)
            {
                return;
            }

			// Turns a target amount into an add or a spend of the difference. Setting 70 while
			// holding 100 spends 30. VCAmount is read from Sparrow again each time it is used.
			int difference = Mathf.Abs(VCAmount - gold);
			if (gold > VCAmount)
			{
				sparrow.VcAddAmount(difference);
			}
			else if (gold < VCAmount)
			{
				sparrow.VcSpendAmount(difference);
			}

            // trigger vc changed event
            if (OnVCChanged != null)
            {
                // Fires even when the amount is unchanged, and reports the value read back from
                // Sparrow.
                OnVCChanged(VCAmount);
            }
        }

        /// <summary>
        /// Sets the player's amount of dollars.
        /// </summary>
        /// <param name='dollars'>
        /// Dollars.
        /// </param>
        public void SetDollars(int dollars)
        {
            // Negative amounts become 0. The value is only passed to PlayerPrefs.SetInt here; it
            // reaches disk when Save() calls PlayerPrefs.Save.
            this.dollars = Mathf.Clamp(dollars, 0, int.MaxValue);
            Save(ppSuffixDollars, this.dollars);

			// Register currency for this user in Fuse.
			Sparrow sparrow = Sparrow.GetInstance();
			// Currency is only registered once the Fuse session has started.
			if (sparrow != null && sparrow.HasFuseSessionStarted)
				FuseSDK.RegisterCurrency(2, this.dollars);


            // trigger score changed event
            if (OnDollarsChanged != null)
            {
                OnDollarsChanged(this.dollars);
            }
        }

        /// <summary>
        /// Checks if player can afford the specified price.
        /// </summary>
        /// <param name='price'>
        /// Price.
        /// </param>
        /// <param name='currencyType'>
        /// Currency type.
        /// </param>
        public bool CanAfford(int price, CurrencyType currencyType)
        {
            switch (currencyType)
            {
                case CurrencyType.Dollars:
                    return dollars >= price;
                case CurrencyType.VC:
                    return VCAmount >= price;
            }
            // Unknown currency types can never be afforded.
            return false;
        }

        /// <summary>
        /// Deducts the specified amount from the player's money.
        /// </summary>
        /// <param name='amount'>
        /// Amount.
        /// </param>
        /// <param name='currencyType'>
        /// Currency type.
        /// </param>
        public void DeductCurrency(int amount, CurrencyType currencyType)
        {
            switch (currencyType)
            {
                case CurrencyType.Dollars:
                    // This goes through the Dollars setter without checking the balance. Deducting
                    // more than is held leaves 0 dollars, so callers use CanAfford first.
                    this.Dollars -= amount;
                    break;

                case CurrencyType.VC:
                    // This goes through the VCAmount setter, so the change is applied as a Sparrow
                    // spend.
                    this.VCAmount -= amount;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Modifies the level of the PlayerProfile to the specified value.
        /// It is the responsibility of the level manager to raise the correct events
        /// and to call SetXp on this profile in an appropriate manner.
        /// </summary>
        /// <param name="level">
        /// The new leve.
        /// </param> 
        public void SetLevel(int level)
        {
            // don't allow level decrement
            if (level <= this.level)
            {
                return;
            }

            // calculate xp of the level
            int xp = XPConfiguration.GetXP(Mathf.Clamp(level, 0, ppMan.XPConfiguration.MaxLevel));
            SetXp(xp);
        }

        /// <summary>
        /// Modifies the touch input mode of the PlayerProfile
        /// </summary>
        /// <param name="touchInputMode">
        /// The new touch input mode.
        /// </param> 
        public void SetInputTouchMode(TouchInputMode touchInputMode)
        {
            this.touchInputMode = touchInputMode;

            // trigger mode changed event
            if (OnTouchInputModeChanged != null)
            {
                OnTouchInputModeChanged(this.touchInputMode);
            }
        }

        private void SetSteerSensitivity(float steerSensitivity)
        {
            this.steerSensitivity = steerSensitivity;

            // trigger mode changed event
            if (OnSteerSensitivityChanged != null)
            {
                OnSteerSensitivityChanged(this.steerSensitivity);
            }
        }

        /// <summary>
        /// Loads the player profile from the configured save device.
        /// </summary>
        public void Load()
        {
            // load settings
            string touchInputModeKey = GetPlayerPrefsKey(ppSuffixTouchInputMode);
            string steerSensitivityKey = GetPlayerPrefsKey(ppSuffixSteerSensitivity);
            bool isReturningPlayer = false;

            // A stored touch mode without a stored sensitivity marks a returning player. That
            // player gets the maximum steer sensitivity instead of the input manager's default.
            if (PlayerPrefs.HasKey(touchInputModeKey) && !PlayerPrefs.HasKey(steerSensitivityKey))
            {
                Debug.Log("Steer sensitivity setting not found but this is not a new player. Defaulting to maximum steer sensitivity which was the default sensitivity in the previous version.");
                isReturningPlayer = true;
            }

            var inputManager = AwesomeEngine.Core.Managers.Manager<AwesomeEngine.Input.InputManager>.Instance as OcInputManager;
            steerSensitivity = PlayerPrefs.GetFloat(steerSensitivityKey, isReturningPlayer ? OcInputManager.MaxSteerSensitivity : inputManager.DefaultSteerSensitivity);

            // LoadInputTouchMode assigns through the setter, so OnTouchInputModeChanged fires
            // during Load.
            LoadInputTouchMode();

            // The level is not read from storage. The XP setter rebuilds it and fires OnLeveledUp
            // and OnXpChanged. A missing key reads as 0.
            XP = Mathf.Clamp(Load(ppSuffixXP), 0, ppMan.XPConfiguration.MaxLevelXP);
            string dollarsKey = GetPlayerPrefsKey(ppSuffixDollars);
            if (!PlayerPrefs.HasKey(dollarsKey))
            {
                // A first run gets the starting dollars. The setter writes them into PlayerPrefs
                // straight away.
                Dollars = ppMan.StartingDollars;
            }
            else
            {
                Dollars = Load(ppSuffixDollars);
            }

            Debug.Log("Player profile loaded.");
        }

        /// <summary>
        /// Loads the input touch mode.
        /// </summary>
        private void LoadInputTouchMode()
        {
            var inputManager = AwesomeEngine.Core.Managers.Manager<AwesomeEngine.Input.InputManager>.Instance as OcInputManager;
            string touchInputModeKey = GetPlayerPrefsKey(ppSuffixTouchInputMode);

            // get default touch input mode, based on feature tests
            TouchInputMode = inputManager.DefaultInputMode;

            // no preference set
            if (!PlayerPrefs.HasKey(touchInputModeKey))
            {
                return;
            }

            // stored touch input mode
            string modeString = PlayerPrefs.GetString(touchInputModeKey);

            TouchInputMode touchInputMode = TouchInputMode.ArrowPedals;

            try
            {
                // This is Enum.Parse. It throws on a name that is not a member, and the throw is
                // caught below.
                touchInputMode = (TouchInputMode)TouchInputMode.Parse(typeof(TouchInputMode), modeString);
                TouchInputMode = touchInputMode;
            }
            catch
            {
                Debug.LogWarning("Unable to load touch input mode preferences. Using default touch input mode.");
            }
        }
			
        /// <summary>
        /// Loads the specified player profile.
        /// </summary>
        /// <returns>
        /// Amount of the specified value.
        /// </returns>
        private int Load(string keySuffix)
        {
            string key = GetPlayerPrefsKey(keySuffix);
            // PlayerPrefs.GetInt returns 0 for a missing key.
            return PlayerPrefs.GetInt(key);
        }

        /// <summary>
        /// Saves the player profile.
        /// </summary>
        public void Save()
        {
            Save(ppSuffixXP, xp);
            Save(ppSuffixDollars, dollars);

            string ppKeyTouchInputMode = GetPlayerPrefsKey(ppSuffixTouchInputMode);
            // The mode is stored by enum member name and parsed back by name. Renaming a member
            // makes stored choices fall back to the default.
            PlayerPrefs.SetString(ppKeyTouchInputMode, TouchInputMode.ToString());

            string ppKeySteerSensitivity = GetPlayerPrefsKey(ppSuffixSteerSensitivity);
            PlayerPrefs.SetFloat(ppKeySteerSensitivity, steerSensitivity);

            // This writes all pending PlayerPrefs changes to disk, including the dollars already
            // set by SetDollars.
            PlayerPrefs.Save();

            Debug.Log("Player profile saved.");
        }

        /// <summary>
        /// Save the specified value.
        /// </summary>
        /// <param name='keySuffix'>
        /// Key suffix.
        /// </param>
        /// <param name='value'>
        /// Value.
        /// </param>
        private void Save(string keySuffix, int value)
        {
            string key = GetPlayerPrefsKey(keySuffix);
            PlayerPrefs.SetInt(key, value);
        }

        /// <summary>
        /// Gets the player prefs key.
        /// </summary>
        /// <returns>
        /// The player prefs key.
        /// </returns>
        /// <param name='keySuffix'>
        /// Key suffix.
        /// </param>
        private string GetPlayerPrefsKey(string keySuffix)
        {
            // For example, ppSuffixDollars gives "PROFILE_DOLLARS".
            return keyPrefix + '_' + keySuffix;
        }

        /// <summary>
        /// Resets all events.
        /// </summary>
        public void ResetEvents()
		{
            // OnTouchInputModeChanged and OnSteerSensitivityChanged are not cleared here.
            OnXpChanged = null;
            OnLeveledUp = null;
			OnVCChanged = null;
			OnDollarsChanged = null;
		}

		/// <summary>
		/// Triggers the event that the Sparrow VC has changed
		/// </summary>
		public void TriggerSparrowVCChanged()
		{
			// For VC changes made directly in Sparrow, which do not pass through SetVCAmount.
			if (OnVCChanged != null)
			{
				OnVCChanged(VCAmount);
			}
		}
    }
}
