/*
 * Keeps one owner's purchases keyed by product, with at most one record per product: saving again
 * replaces the earlier record. UndoPurchases deletes each record's PlayerPrefs entries and then
 * empties the dictionary.
 */
using System.Collections.Generic;

namespace RenviRel.Shop
{
    /// <summary>
    /// Holds the purchase history of an owner (community).
    /// </summary>
    public class OwnerPurchaseHistory
    {
        //Key = product, Value = purchase information
        public Dictionary<ShopProduct, PurchaseInformation> History;
        
        public OwnerPurchaseHistory(string ownerID)
        {
            OwnerID = ownerID;
            History = new Dictionary<ShopProduct, PurchaseInformation>();
        }

        public string OwnerID { get; private set; }

        public void SavePurchaseInformation(PurchaseInformation purchaseInformation)
        {
            History[purchaseInformation.Product] = purchaseInformation;
        }

        public PurchaseInformation GetPurchaseInformation(ShopProduct product)
        {
            // Returns null instead of throwing for a product with no record.
            return History.ContainsKey(product) ? History[product] : null;
        }

        public bool HasPurchaseInformation(ShopProduct product)
        {
            return History.ContainsKey(product);
        }

        public void UndoPurchases()
        {
            foreach (PurchaseInformation purchaseInfo in History.Values)
            {
                purchaseInfo.UndoPurchase();
            }
            // Cleared only after every record has removed its stored keys.
            History.Clear();
        }
    }
}
