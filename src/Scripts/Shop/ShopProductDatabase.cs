/*
 * Asset listing the ShopProducts that ShopManager indexes by ID at Awake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RenviRel.Shop
{
    public class ShopProductDatabase : ScriptableObject
    {
        public List<ShopProduct> Products;
    }
}
