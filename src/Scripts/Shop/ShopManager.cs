/*
 * Runs the shop's two purchase paths. Catalogue items (ShopProduct) are paid for from the
 * PlayerProfile's dollars or VC. In-app VirtualProducts go through Sparrow, whose completed,
 * cancelled and failed callbacks restore input, are routed to the matching VirtualProduct by ID
 * and are re-raised as events. A catalogue purchase creates a PurchaseInformation that is saved,
 * cached per owner in an OwnerPurchaseHistory and, while its paywall is active, polled in Update
 * about once per PaywallTrackingInterval. Lookups try the per-owner cache first and then
 * PlayerPrefs keys built from owner and product IDs. AwakeManager creates every dictionary and
 * list the other methods read, so it must run before any query.
 */
using System.Collections.Generic;
using UnityEngine;

using AwesomeEngine.Core.Managers;

using RenviRel.Management.Statistics;
using RenviRel.Shop.Gui;
using RenviRel.Shop.VirtualProducts;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Gui.MessageBox;
using RenviRel.Gui.Menus.Shop;

namespace RenviRel.Shop
{
    public class ShopManager : Manager<ShopManager>
    {
        /// <summary>
        /// Joined with the segment below and the full product ID to form PlayerPrefs keys; for
        /// ownerID "p1" and product ID "sword", GetPlayerPrefsPurchaseInfoKey yields
        /// SHOP_PURCHASEINFO_p1:sword.
        /// </summary>
        protected const string ppKeyPrefix = "SHOP";
        protected const string ppKeySegPurchaseInformation = "PURCHASEINFO";
        
        public string VCName = "diamond";
        public string VCNamePlural = "diamonds";
        /// <summary>
        /// The channels are divided by 255 because Unity's Color takes floats from 0 to 1;
        /// CurrencyProduct turns this color into a hex rich-text tag.
        /// </summary>
        public Color VCColor = new Color(101f / 255f, 121f / 255f, 245f / 255f);

        public string CoinsName = "coin";
        public string CoinsNamePlural = "coins";
        public Color CoinsColor = Color.yellow;

        public VirtualProductDatabase VirtualProductDatabase;
        /// <summary>
        /// Keyed by the Sparrow purchase ID, so a callback can map the ID it receives back to its
        /// product.
        /// </summary>
        private Dictionary<string, VirtualProduct> virtualProductsByID;

        public ShopProductDatabase ProductDatabase;
        /// <summary>
        /// Keyed by ShopProduct.ID; when two products share an ID, the later one in the database
        /// wins.
        /// </summary>
        private Dictionary<string, ShopProduct> productsByID;

        /// <summary>
        /// In-memory purchase records per owner, filled by CachePurchaseInformation and dropped by
        /// UndoPurchasesForOwner, while PlayerPrefs keys persist between sessions.
        /// </summary>
        private Dictionary<string, OwnerPurchaseHistory> ownerPurchaseHistoryByID;

        /// <summary>
        /// Seconds between paywall polls; UpdatePaywalls accumulates frame time against this value.
        /// </summary>
        public float PaywallTrackingInterval = 1;
        private float currentTrackingTime;

        private List<PurchaseInformation> activePaywalls;
        /// <summary>
        /// Expired entries are collected here during the scan and removed afterwards, because
        /// removing from activePaywalls while indexing it would skip the element after each
        /// removal.
        /// </summary>
        private List<PurchaseInformation> inactivePaywallRemovalBuffer;

        public bool ShowDebug;

        public CurrencyPlate[] CurrencyPlates;
        private Dictionary<CurrencyType, CurrencyPlate> currencyPlatesByCurrencyType;

        /// <summary>
        /// Raised for each paywall in the poll where it stops being active, before it leaves the
        /// tracking list.
        /// </summary>
        public event PaywallEventHandler OnPaywallRemoved;
        public event InAppPurchaseEventHandler OnInAppPurchaseCompleted;
        public event InAppPurchaseEventHandler OnInAppPurchaseCancelled;
        public event InAppPurchaseEventHandler OnInAppPurchaseFailed;

        //
        // Awake
        //

        protected override void AwakeManager()
        {
            // These collections must exist before any query or Sparrow callback, since the other
            // methods read them without null checks.
            ownerPurchaseHistoryByID = new Dictionary<string, OwnerPurchaseHistory>();
            activePaywalls = new List<PurchaseInformation>();
            inactivePaywallRemovalBuffer = new List<PurchaseInformation>();

            CacheShopProductsByID();
            CacheCurrencyPlates();

            // Cache virtual products
            virtualProductsByID = new Dictionary<string, VirtualProduct>();
            // Unlike CacheShopProductsByID, this loop does not check for a missing database, so
            // VirtualProductDatabase must be assigned. A later product with the same ID overwrites
            // an earlier one.
            for (int i = 0; i < VirtualProductDatabase.Products.Count; i++)
            {
                VirtualProduct virtualProduct = VirtualProductDatabase.Products[i];
                virtualProductsByID[virtualProduct.ID] = virtualProduct;
            }

            // Sparrow callbacks are subscribed only if an instance exists at Awake; otherwise
            // in-app purchase results do not reach this manager.
            Sparrow sparrow = Sparrow.GetInstance();
            if (sparrow != null)
            {
                sparrow.onPurchaseComplete += Sparrow_OnPurchaseCompleted;
                sparrow.onPurchaseCancelled += Sparrow_OnPurchaseCancelled;
                sparrow.onPurchaseFailed += Sparrow_OnPurchaseFailed;
            }
        }

        //
        // Lifetime
        //

        protected override void UpdateManager()
        {
            UpdatePaywalls();
        }

        private void UpdatePaywalls()
        {
            // The counter is reset to zero rather than reduced by the interval. With an interval
            // of 1 and 0.4-second frames, the scan runs on the third frame at 1.2 seconds, and the
            // extra 0.2 seconds is discarded.
            currentTrackingTime += Time.deltaTime;
            if (currentTrackingTime < PaywallTrackingInterval)
                return;
            currentTrackingTime = 0;

            // Each tracked paywall's timer is advanced before it is checked, so an entry that
            // expires is queued and announced in the same pass.
            for (int i = 0; i < activePaywalls.Count; i++)
            {
                PurchaseInformation purchaseInfo = activePaywalls[i];
                purchaseInfo.UpdatePaywallTimer();

                if (!purchaseInfo.HasActivePaywall)
                {
                    inactivePaywallRemovalBuffer.Add(purchaseInfo);

                    if (OnPaywallRemoved != null)
                        OnPaywallRemoved.Invoke(purchaseInfo);
                }
            }

            // Clear out any paywalls that have expired
            if (inactivePaywallRemovalBuffer.Count > 0)
            {
                for (int i = 0; i < inactivePaywallRemovalBuffer.Count; i++)
                {
                    PurchaseInformation purchaseInfo = inactivePaywallRemovalBuffer[i];
                    activePaywalls.Remove(purchaseInfo);
                }
                // Emptying the buffer means the next poll does not remove the same entries again.
                inactivePaywallRemovalBuffer.Clear();
            }
        }

        // 
        // Cache
        //

        private void CacheShopProductsByID()
        {
            // The dictionary is created even when no database is set, so HasProduct returns false
            // and GetProductByID returns null instead of throwing.
            productsByID = new Dictionary<string, ShopProduct>();
            if (ProductDatabase == null)
            {
                Debug.LogWarning("No ShopProductDatabase provided. Please provide one.");
                return;
            }

            List<ShopProduct> products = ProductDatabase.Products;
            for (int i = 0; i < products.Count; i++)
            {
                ShopProduct product = products[i];
                productsByID[product.ID] = product;
            }
        }

        private void CacheCurrencyPlates()
        {
            currencyPlatesByCurrencyType = new Dictionary<CurrencyType, CurrencyPlate>();
            // A duplicate CurrencyType is logged but still overwrites the earlier plate, so
            // GetCurrencyPlate returns the last plate registered for that type.
            for (int i = 0; i < CurrencyPlates.Length; i++)
            {
                CurrencyPlate currencyPlate = CurrencyPlates[i];
                if (currencyPlatesByCurrencyType.ContainsKey(currencyPlate.CurrencyType))
                {
                    Debug.LogWarning("CurrencyPlate \"" + currencyPlate.name + "\" has the same CurrencyType (\"" + currencyPlate.CurrencyType + "\") as a previously registered CurrencyPlate.");
                }
                currencyPlatesByCurrencyType[currencyPlate.CurrencyType] = currencyPlate;
            }
        }

        /// <summary>
        /// Returns null for a currency type with no registered plate.
        /// </summary>
        public CurrencyPlate GetCurrencyPlate(CurrencyType currencyType)
        {
            CurrencyPlate currencyPlate;
            if (currencyPlatesByCurrencyType.TryGetValue(currencyType, out currencyPlate))
                return currencyPlate;
            return null;
        }

        /// <summary>
        /// Only VC uses a configurable name; Dollars and every other type get the fixed word
        /// "dollar".
        /// </summary>
        public string GetCurrencyName(CurrencyType type)
        {
            switch (type)
            {
                case CurrencyType.VC:
                    return VCName;
                case CurrencyType.Dollars:
                    return "dollar";
                default:
                    return "dollar";
            }
        }

        /// <summary>
        /// Same mapping as GetCurrencyName but plural: VCNamePlural for VC and "funds" for
        /// everything else.
        /// </summary>
        public string GetCurrencyNamePlural(CurrencyType type)
        {
            switch (type)
            {
                case CurrencyType.VC:
                    return VCNamePlural;
                case CurrencyType.Dollars:
                    return "funds";
                default:
                    return "funds";
            }
        }

        //
        // Queries
        //

        /// <summary>
        /// Returns true if the ShopProductDatabase manages a ShopProduct with the provided ID.
        /// </summary>
        /// <param name="productID">The ShopProduct ID to search for.</param>
        public bool HasProduct(string productID)
        {
            // A null productID throws, as Dictionary.ContainsKey does.
            return productsByID.ContainsKey(productID);
        }

        public ShopProduct GetProductByID(string productID)
        {
            if (!HasProduct(productID))
                return null;
            return productsByID[productID];
        }

        public bool IsBillingEnabled()
        {
            return true;            
        }

        /// <summary>
        /// Checks the balance in the chosen currency, deducts the price, saves the profile and then
        /// records ownership. Any type other than Dollars is charged in VC. If the balance is
        /// short, it returns false and changes nothing: with 50 VC and PriceVC 80 it fails, and
        /// with 100 VC the balance drops to 20.
        /// </summary>
        public bool Purchase(ShopProduct product, string ownerID, CurrencyType currencyType)
        {
            PlayerProfile playerProfile = PlayerProfile.Instance;

            if (currencyType == CurrencyType.Dollars)
            {
                // Determine if the player can afford the purchase
                if (playerProfile.Dollars < product.PriceDollars)
                    return false;

                // Deduct the appropriate amount
                playerProfile.Dollars -= product.PriceDollars;
            }
            else
            {
                // Determine if the player can afford the purchase
                if (playerProfile.VCAmount < product.PriceVC)
                    return false;

                // Deduct the appropriate amount
                playerProfile.VCAmount -= product.PriceVC;
            }

            // The profile is saved before the purchase record is written.
            playerProfile.Save();

            PurchaseNoCharge(product, ownerID);
            return true;
        }

        public PurchaseInformation PurchaseNoCharge(ShopProduct product, string ownerID)
        {
            return PurchaseNoCharge(product, ownerID, false);
        }

        /// <summary>
        /// Records ownership without touching any balance. avertPaywall is stored on the record as
        /// PaywallAverted. The record is persisted and then cached, and caching starts paywall
        /// tracking if the record reports an active paywall.
        /// </summary>
        public PurchaseInformation PurchaseNoCharge(ShopProduct product, string ownerID, bool avertPaywall)
        {
            PurchaseInformation purchaseInformation = new PurchaseInformation(product, ownerID);
            purchaseInformation.PaywallAverted = avertPaywall;
            purchaseInformation.Save();
            CachePurchaseInformation(ownerID, purchaseInformation);
            return purchaseInformation;
        }

        /// <summary>
        /// Unlike Purchase, which charges VC for any type other than Dollars, this returns false
        /// for any currency type other than Dollars or VC.
        /// </summary>
        public bool CanPlayerAfford(ShopProduct product, CurrencyType currencyType)
        {
            PlayerProfile playerProfile = PlayerProfile.Instance;
            if (currencyType == CurrencyType.Dollars)
            {
                return playerProfile.Dollars >= product.PriceDollars;
            }
            else if (currencyType == CurrencyType.VC)
            {
                return playerProfile.VCAmount >= product.PriceVC;
            }

            return false;
        }

        /// <summary>
        /// Resolves a record in three steps. If the product is neither cached nor in PlayerPrefs,
        /// it returns null. A cached record is returned as is. Otherwise the record is loaded from
        /// PlayerPrefs and cached, which can add it to paywall tracking.
        /// </summary>
        public PurchaseInformation GetPurchaseInformation(ShopProduct shopProduct, string ownerID)
        {
            if (!IsPurchased(shopProduct, ownerID))
                return null;

            PurchaseInformation purchaseInfo = GetCachedPurchaseInformation(shopProduct, ownerID);
            if (purchaseInfo != null)
                return purchaseInfo;

            PurchaseInformation loadedPurchaseInfo = PurchaseInformation.LoadFromPlayerPrefs(shopProduct, ownerID);
            CachePurchaseInformation(ownerID, loadedPurchaseInfo);
            return loadedPurchaseInfo;
        }

        /// <summary>
        /// True if the owner's in-memory history holds the product, or if a PlayerPrefs key exists
        /// for it, so purchases from earlier sessions count before they are loaded.
        /// </summary>
        public bool IsPurchased(ShopProduct shopProduct, string ownerID)
        {
            if (ownerPurchaseHistoryByID.ContainsKey(ownerID))
            {
                OwnerPurchaseHistory history = ownerPurchaseHistoryByID[ownerID];
                if (history.HasPurchaseInformation(shopProduct))
                    return true;
            }

            string keyToCheck = GetPlayerPrefsPurchaseInfoKey(shopProduct, ownerID);
            return PlayerPrefs.HasKey(keyToCheck);
        }

        public bool IsAvailable(ShopProduct product, string ownerID)
        {
            // If it's not purchased, it's not available
            if (!IsPurchased(product, ownerID))
                return false;

            // Otherwise, if it doesn't require a paywall, it's available
            if (!product.HasPaywall)
                return true;

            // At this point we know the shopProduct HAS a paywall
            PurchaseInformation purchaseInformation = GetPurchaseInformation(product, ownerID);
            // The final answer for a paywalled product comes from the record's own IsAvailable
            // check.
            return purchaseInformation.IsAvailable();
        }

        /// <summary>
        /// The owner's history is created on first use. A record whose paywall is active is also
        /// appended to activePaywalls for polling.
        /// </summary>
        private void CachePurchaseInformation(string ownerID, PurchaseInformation purchaseInfo)
        {
            if (!ownerPurchaseHistoryByID.ContainsKey(ownerID))
            {
                ownerPurchaseHistoryByID[ownerID] = new OwnerPurchaseHistory(ownerID);
            }
            OwnerPurchaseHistory history = ownerPurchaseHistoryByID[ownerID];
            history.SavePurchaseInformation(purchaseInfo);

            if (purchaseInfo.HasActivePaywall)
            {
                activePaywalls.Add(purchaseInfo);
            }
        }

        public PurchaseInformation GetCachedPurchaseInformation(ShopProduct product, string ownerID)
        {
            if (!ownerPurchaseHistoryByID.ContainsKey(ownerID))
                return null;

            OwnerPurchaseHistory history = ownerPurchaseHistoryByID[ownerID];
            return history.GetPurchaseInformation(product);
        }

        /// <summary>
        /// Hands the rollback to the owner's history and then drops that history from the cache. An
        /// owner with no cached history is ignored.
        /// </summary>
        public void UndoPurchasesForOwner(string ownerID)
        {
            if (ownerPurchaseHistoryByID.ContainsKey(ownerID))
            {
                Debug.Log("Undoing purchases for owner ID " + ownerID + "...");
                OwnerPurchaseHistory history = ownerPurchaseHistoryByID[ownerID];
                history.UndoPurchases();
                ownerPurchaseHistoryByID.Remove(ownerID);
            }
        }

        //
        // Virtual Products
        //

        public void Purchase(VirtualProduct virtualProduct)
        {
            // Input is disabled before the store request starts and is restored by the Sparrow
            // callbacks below.
            Sparrow sparrow = Sparrow.GetInstance();
            if (sparrow != null)
            {
                SetUserControlEnabled(false);

                sparrow.InitiatePurchase(virtualProduct.ID, false);
            }
            else
            {
                Debug.LogWarning("No Sparrow found.");
            }
        }
        
        public VirtualProduct GetVirtualProduct(string purchaseID)
        {
            VirtualProduct virtualProduct;
            if (virtualProductsByID.TryGetValue(purchaseID, out virtualProduct))
                return virtualProduct;
            return null;
        }

        public delegate void InAppPurchaseEventHandler(VirtualProduct virtualProduct);
        public delegate void PaywallEventHandler(PurchaseInformation purchaseInfo);

        //
        // Callbacks
        //

        private void Sparrow_OnPurchaseCompleted(string productID)
        {
            // Input is restored first, so it comes back even when the ID matches no known product;
            // the cancelled and failed handlers follow the same order.
            SetUserControlEnabled(true);

            VirtualProduct product = GetVirtualProduct(productID);
            if (product != null)
            {
                // The product applies its own reward and message before subscribers are notified.
                product.OnPurchaseCompleted();
                if (OnInAppPurchaseCompleted != null)
                    OnInAppPurchaseCompleted.Invoke(product);
            }
            else
            {
                Debug.LogWarning(string.Format("Purchase completed but no VirtualProduct with purchase ID \"{0}\" could be found.", productID));
            }
        }

        private void Sparrow_OnPurchaseCancelled(string productID)
        {
            SetUserControlEnabled(true);

            VirtualProduct product = GetVirtualProduct(productID);
            if (product != null)
            {
                product.OnPurchaseCancelled();
                if (OnInAppPurchaseCancelled != null)
                    OnInAppPurchaseCancelled.Invoke(product);
            }
            else
            {
                Debug.LogWarning(string.Format("Purchase cancelled but no VirtualProduct with purchase ID \"{0}\" could be found.", productID));
            }
        }

        private void Sparrow_OnPurchaseFailed(string productID)
        {
            SetUserControlEnabled(true);

            VirtualProduct product = GetVirtualProduct(productID);
            if (product != null)
            {
                product.OnPurchaseFailed();
                if (OnInAppPurchaseFailed != null)
                    OnInAppPurchaseFailed.Invoke(product);
            }
            else
            {
                Debug.LogWarning(string.Format("Purchase failed but no VirtualProduct with purchase ID \"{0}\" could be found.", productID));
            }
        }

        private void SetUserControlEnabled(bool enabled)
        {
            // Switches the whole GUI manager component on or off and, when the shop menu is open,
            // the menu's own input state too.
            AwesomeEngine.Gui.GuiManager guiMgr = Manager<AwesomeEngine.Gui.GuiManager>.Instance;
            guiMgr.enabled = enabled;

            ShopMenu shopMenu = Manager<AwesomeEngine.Gui.Menu.MenuManager>.Instance.GetMenu<ShopMenu>();
            // The menu is changed only while it is active in the hierarchy; a closed shop menu
            // keeps whatever state it had.
            if (shopMenu != null && shopMenu.gameObject.activeInHierarchy)
            {
                shopMenu.SetUserControlEnabled(enabled);
            }
        }

        //
        // Helper
        //

        public string GetPlayerPrefsPurchaseInfoKey(ShopProduct product, string ownerID)
        {
            string productID = GetFullProductID(product, ownerID);
            return ppKeyPrefix + "_" + ppKeySegPurchaseInformation + "_" + productID;
        }

        public string GetFullProductID(ShopProduct product, string ownerID)
        {
            // Owner ID and product ID joined by a colon, for example "p1:sword"; this string is
            // the last segment of the PlayerPrefs key.
            return ownerID + ":" + product.ID;
        }
    }
}
