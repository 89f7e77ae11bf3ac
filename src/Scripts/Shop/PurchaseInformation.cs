/*
 * Tracks one purchase of a product by an owner and stores it in PlayerPrefs under a base key from
 * ShopManager, plus suffixed keys for the date and the two paywall flags. Setting PurchaseDate
 * recomputes TimeAvailable as the date plus the product's installation duration and turns the
 * remaining time into TargetPaywallTime on the realtimeSinceStartup clock. UpdatePaywallTimer
 * checks that clock and marks the paywall expired, which saves the record and raises
 * OnPaywallExpired.
 */
using System;
using AwesomeEngine.Core.Managers;
using UnityEngine;

namespace RenviRel.Shop
{
    /// <summary>
    /// Holds purchase information (including product, date, number).
    /// </summary>
    public class PurchaseInformation
    {
        #region Perfs keys

        protected const string ppKeySegPurchaseDate = "PURCHASEDATE";
        protected const string ppKeySegPaywallAverted = "PAYWALLAVERTED";
        protected const string ppKeySegPaywallExpired = "PAYWALLEXPIRED";

        #endregion

        /// <summary>
        /// Base PlayerPrefs key. The other keys are this plus an underscore and a suffix, and a
        /// stored 1 under this key marks that a record exists.
        /// </summary>
        private string purchaseInfoPP;
        private DateTime? purchaseDate;
        /// <summary>
        /// Wall-clock time at which the product becomes available. It is only updated when
        /// PurchaseDate is set to a value.
        /// </summary>
        public DateTime TimeAvailable;
        private float currentPaywallTime;
        /// <summary>
        /// Expiry moment in seconds since app start. That clock restarts each session, so this is
        /// recomputed from the dates every time PurchaseDate is assigned, including during Load.
        /// </summary>
        public float TargetPaywallTime;
        private bool paywallAverted, paywallExpired;

        public delegate void PaywallEventHandler(PurchaseInformation purchaseInfo);

        public event PaywallEventHandler OnPaywallExpired;

        #region Constructors

        /// <summary>
        /// Stamps the purchase with the current time, which already computes TimeAvailable and
        /// TargetPaywallTime. This needs ShopManager.Instance and the product's PaywallSettings.
        /// </summary>
        public PurchaseInformation(ShopProduct product, string ownerID)
        {
            purchaseInfoPP = ShopManager.Instance.GetPlayerPrefsPurchaseInfoKey(product, ownerID);
            Product = product;
            OwnerID = ownerID;
            PurchaseDate = DateTime.Now;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The product.
        /// </summary>
        public ShopProduct Product { get; set; }

        /// <summary>
        /// Database ID of owner for which these purchases were made.
        /// </summary>
        public string OwnerID { get; private set; }

        /// <summary>
        /// Date of purchase.
        /// </summary>
        public DateTime? PurchaseDate
        {
            get
            { 
                return purchaseDate; 
            }
            set 
            { 
                purchaseDate = value;
                // Assigning null leaves TimeAvailable and TargetPaywallTime at their previous
                // values.
                UpdateTimeAvailable();
            }
        }
        /// <summary>
        /// Has the paywall been averted?
        /// </summary>
        public bool PaywallAverted
        {
            get { return paywallAverted; }
            set { SetPaywallAverted(value); }
        }

        /// <summary>
        /// Has the paywall expired?
        /// </summary>
        public bool PaywallExpired
        {
            get { return paywallExpired; }
            private set { SetPaywallExpired(value); }
        }
        
        /// <summary>
        /// Indicates whether this purchase info has a paywall.
        /// </summary>
        public bool HasPaywall
        {
            get { return Product.HasPaywall; }
        }

        /// <summary>
        /// Is the paywall still active? (neither averted nor expired)
        /// </summary>
        public bool HasActivePaywall
        {
            get { return HasPaywall && !PaywallAverted && !PaywallExpired; }
        }

        #endregion

        #region Loading & distruction

        /// <summary>
        /// Load the purchase information of a specific product from PlayerPrefs.
        /// </summary>
        public static PurchaseInformation LoadFromPlayerPrefs(ShopProduct product, string ownerID)
        {
            // The new instance holds DateTime.Now until Load finds a stored date.
            PurchaseInformation purchaseInformation = new PurchaseInformation(product, ownerID);
            purchaseInformation.Load();
            return purchaseInformation;
        }

        /// <summary>
        /// (Re-)load this purchase information from PlayerPrefs.
        /// </summary>
        public void Load()
        {
            // Each flag reads as false when its key is missing, because GetInt returns 0.
            LoadPurchaseDate();
            paywallAverted = PlayerPrefs.GetInt(GetPlayerPrefsKey(ppKeySegPaywallAverted)) == 1;
            paywallExpired = PlayerPrefs.GetInt(GetPlayerPrefsKey(ppKeySegPaywallExpired)) == 1;
        }

        private void LoadPurchaseDate()
        {
            // Without the base key, the date from construction is kept and only a warning is
            // logged.
            if (!PlayerPrefs.HasKey(purchaseInfoPP))
            {
                Debug.LogWarning("PurchaseInformation tried to load but no purchase info could be found for product with ID \"" + Product.ID + "\".");
                return;
            }

            // Cleared first, so a missing or unreadable date leaves PurchaseDate null while
            // TimeAvailable keeps the value computed at construction.
            PurchaseDate = null;
            string ppDateKey = GetPlayerPrefsKey(ppKeySegPurchaseDate);
            if (PlayerPrefs.HasKey(ppDateKey))
            {
                string datetimeStr = PlayerPrefs.GetString(ppDateKey);
                DateTime datetime;
                // Uses the current culture, the same one DateTime.ToString uses in
                // SavePurchaseDate.
                if (DateTime.TryParse(datetimeStr, out datetime))
                {
                    PurchaseDate = datetime;
                }
                else
                {
                    Debug.LogWarning("Unable to read purchase date for product with ID \"" + Product.ID + "\".");
                }
            }
        }
        
        /// <summary>
        /// (Re-)store this purchase information to PlayerPrefs.
        /// </summary>
        public void Save()
        {
            // All three parts are written every time, so each paywall setter stores the full
            // record.
            PlayerPrefs.SetInt(GetPlayerPrefsKey(ppKeySegPaywallAverted), PaywallAverted ? 1 : 0);
            PlayerPrefs.SetInt(GetPlayerPrefsKey(ppKeySegPaywallExpired), PaywallExpired ? 1 : 0);
            SavePurchaseDate();
        }


        /// <summary>
        /// Store the purchase date to PlayerPrefs.
        /// </summary>
        private void SavePurchaseDate()
        {
            // LoadPurchaseDate checks this marker before reading anything else.
            PlayerPrefs.SetInt(purchaseInfoPP, 1);

            if (PurchaseDate.HasValue)
            {
                DateTime dt = PurchaseDate.Value;
                PlayerPrefs.SetString(GetPlayerPrefsKey(ppKeySegPurchaseDate), dt.ToString());
            }
            else
            {
                Debug.LogWarning("Unable to save purchase date for product with ID \"" + Product.ID + "\" because it has not been set.");
            }
        }

         /// <summary>
        /// Undo the effects of this purchase and remove its records.
        /// </summary>
        public void UndoPurchase()
        {
            // Only the stored keys are removed; the fields in memory keep their values.
            PlayerPrefs.DeleteKey(purchaseInfoPP);
            PlayerPrefs.DeleteKey(GetPlayerPrefsKey(ppKeySegPaywallAverted));
            PlayerPrefs.DeleteKey(GetPlayerPrefsKey(ppKeySegPaywallExpired));
            PlayerPrefs.DeleteKey(GetPlayerPrefsKey(ppKeySegPurchaseDate));
        }
        
        #endregion

        #region Time information
        
        private void UpdateTimeAvailable()
        {
            if (!PurchaseDate.HasValue)
            {
                return;
            }

            // Example: a purchase date of 10:00 with a 2-hour installation, assigned at 10:30 when
            // realtimeSinceStartup is 100, gives a TimeAvailable of 12:00, 5400 seconds remaining,
            // and a TargetPaywallTime of 5500. A time that has already passed gives a target in
            // the past, so the next UpdatePaywallTimer expires the paywall.
            TimeAvailable = PurchaseDate.Value.Add(Product.PaywallSettings.InstallationDuration.ToTimeSpan());
            TimeSpan tillAvailable = GetTimeTillAvailable();
            TargetPaywallTime = Time.realtimeSinceStartup + (float) tillAvailable.TotalSeconds;
        }

        public TimeSpan GetTimeSincePurchase()
        {
            if (!PurchaseDate.HasValue)
            {
                // A default TimeSpan is zero length.
                return new TimeSpan();
            }
            return DateTime.Now - PurchaseDate.Value;
        }

        public TimeSpan GetTimeTillAvailable()
        {
            // Negative once TimeAvailable has passed.
            return TimeAvailable - DateTime.Now;
        }

        /// <summary>
        /// Indicates whether this purchased object has already been installed.
        /// </summary>
        public bool IsAvailable()
        {
            // Inside the second clause HasPaywall is already true, so that clause comes down to
            // PaywallAverted or PaywallExpired.
            if(!Product.HasPaywall || 
                (Product.HasPaywall && (PaywallAverted || PaywallExpired)))
            {
                return true;
            }

            TimeSpan tillInstalled = GetTimeTillAvailable();
            // Compares against wall-clock time directly, so this can report true before
            // UpdatePaywallTimer has marked the paywall expired.
            return tillInstalled.TotalSeconds <= 0;
        }
        
        #endregion

        /// <summary>
        /// Generate a PlayerPrefs for a specific sub part of this purchase information.
        /// </summary>
        /// <param name="ppSuffix">Suffix of the PlayerPrefs key that is generated.</param>
        private string GetPlayerPrefsKey(string ppSuffix)
        {
            // Example: a base key K with the date suffix gives K_PURCHASEDATE.
            return purchaseInfoPP + "_" + ppSuffix;
        }

        public void UpdatePaywallTimer()
        {
            // Does nothing once averted or expired, so this method does not raise the expiry event
            // again while either flag is set.
            if (PaywallAverted || PaywallExpired)
            {
                return;
            }

            if (Time.realtimeSinceStartup > TargetPaywallTime)
            {
                SetPaywallExpired(true);
            }
        }

        /// <summary>
        /// Also used by the PaywallAverted property; each call writes the whole record.
        /// </summary>
        public void SetPaywallAverted(bool averted)
        {
            paywallAverted = averted;
            Save();
        }

        /// <summary>
        /// Saves before raising OnPaywallExpired, so handlers see the stored state.
        /// </summary>
        private void SetPaywallExpired(bool expired)
        {
            paywallExpired = expired;
            Save();

            if (expired && OnPaywallExpired != null)
            {
                OnPaywallExpired(this);
            }
            Debug.Log("Paywall expired for " + Product.Name);
        }
    }
}
