/*
 * Asset listing the VirtualProducts that ShopManager indexes by purchase ID at Awake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RenviRel.Shop.VirtualProducts
{
    public class VirtualProductDatabase : ScriptableObject
    {
        public List<VirtualProduct> Products;
    }
}
