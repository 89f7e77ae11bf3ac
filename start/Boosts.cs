using RenviRel.Gui.Menus.BoostShop;
using UnityEngine;

namespace DerbyStart
{
    /// <summary>The boost shop's part of the scenes.</summary>
    public static partial class Scenes
    {
        private static void BoostShop(BoostShopMenu shop)
        {
            shop.gameObject.AddComponent<BoostShopNames>();
        }

        /// <summary>Names the displays the shop makes as it wakes: each boost's buy button after the boost
        /// (ButtonBuyNitro), each slot's button by its number (ButtonSlot1).</summary>
        private sealed class BoostShopNames : MonoBehaviour
        {
            private void Awake()
            {
                BoostShopMenu shop = GetComponent<BoostShopMenu>();
                foreach (BoostDisplay display in shop.BoostDisplays) display.ButtonBuy.name = "ButtonBuy" + display.Boost.Name;
                for (int i = 0; i < shop.BoostSlotDisplays.Length; i++) shop.BoostSlotDisplays[i].Button.name = "ButtonSlot" + (i + 1);
            }
        }
    }
}
