/*
 * Base for products sold through the app store. Buy hands the product to ShopManager, which starts
 * the Sparrow purchase, and ShopManager later calls one of the three OnPurchase methods with the
 * result. The base completion handler only handles ad removal, while failure and cancellation show
 * a message box. Subclasses override these handlers to add their own effects.
 */
using UnityEngine;

using AwesomeEngine.Core.Managers;
using RenviRel.Gui.MessageBox;
using RenviRel.Gui.Menus.MessageBox.Contents;

using RenviRel;
using RenviRel.Ads;

namespace RenviRel.Shop.VirtualProducts
{
    public abstract class VirtualProduct : MonoBehaviour
    {
        public Sprite SpriteTitle;

        /// <summary>
        /// Must match the store's purchase ID, because ShopManager uses it to map Sparrow's
        /// callback IDs back to this product.
        /// </summary>
        public string ID = "com.sparrow.x.y";

        public string Price { get { return GetPrice(); } }

        public bool RemovesAds;

        /// <summary>
        /// True only when the latest completed purchase is the one that switched ads off; it stays
        /// false if ads were already removed.
        /// </summary>
        protected bool removedAds { get; private set; }
        
        public virtual void Buy()
        {
            ShopManager shopMgr = Manager<ShopManager>.Instance;
            if (shopMgr != null)
            {
                shopMgr.Purchase(this);
            }
            else
            {
                Debug.LogWarning(string.Format("Could not purchase VirtualProduct with ID \"{0}\" because Sparrow could not be found.", ID));
            }
        }

        public virtual void OnPurchaseCompleted()
        {
            // Reset on every completion, so a stale value from an earlier purchase does not carry
            // over.
            removedAds = false;
            // Process if removes ads
            if (RemovesAds && !Manager<AdManager>.Instance.AdsRemoved)
            {
                Manager<AdManager>.Instance.AdsRemoved = true;
                removedAds = true;
            }
        }

        public virtual void OnPurchaseFailed()
        {
            MessageBox.Show("Purchase failed.", DefaultMessageBoxContent.MessageBoxOptions.OK);
        }

        public virtual void OnPurchaseCancelled()
        {
            MessageBox.Show("Purchase cancelled.", DefaultMessageBoxContent.MessageBoxOptions.OK);
        }

        /// <summary>
        /// Returns an empty string when there is no Sparrow instance or the lookup throws, so
        /// reading Price does not raise an exception.
        /// </summary>
        public virtual string GetPrice()
        {
            string price = string.Empty;
            Sparrow sparrow = Sparrow.GetInstance();
            if (sparrow != null)
            {
                try
                {
                    price = sparrow.GetPurchasePrice(ID);
                }
                catch
                {
                    Debug.LogWarning(string.Format("There was a problem fetching the price of product with ID \"{0}\"  from Sparrow.", ID));
                }
            }
            return price;
        }
    }
}
