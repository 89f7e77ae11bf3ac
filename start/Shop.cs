using System.Collections.Generic;
using FuseMisc;
using RenviRel.Gui.Menus.Shop;
using RenviRel.Shop.VirtualProducts;
using UnityEngine;

namespace DerbyStart
{
    /// <summary>The shop's and the ads' parts of the scenes.</summary>
    public static partial class Scenes
    {
        /// <summary>A product box per pack in the store; its buy button and price are named after the pack (ButtonBuyCoins5000).</summary>
        private static void ShopBoxes(ShopMenu shop)
        {
            foreach (VirtualProduct product in Content.CurrencyPacks.Products)
            {
                string tail = product.ID.Substring(product.ID.LastIndexOf('.') + 1);
                string name = char.ToUpperInvariant(tail[0]) + tail.Substring(1);
                ShopProductBox box = Placeholders.Create<ShopProductBox>("Box" + name, shop.BoxesRoot, b => Placeholders.Set(b, "virtualProduct", product));
                box.ButtonBuy.name = "ButtonBuy" + name;
                box.TextPrice.name = "TextPrice" + name;
            }
        }

        /// <summary>Sparrow's other ad integrations (each registers on SfStart as its settings allow), the house ad's
        /// overlay textures, and the rewards Fuse's servers hold for the rewarded zones.</summary>
        private static void BuildAds(GameObject sparrow)
        {
            Child<SfAdMobConfig>(sparrow.transform, "AdMob Config");
            Child<SfEditorTestAds>(sparrow.transform, "Editor Test Ads").prefabTestAd = Placeholders.Prefab<TestAdUnit>("TestAd").transform;
            Child<SfEmptyAdConfig>(sparrow.transform, "Empty Ad Config");
            foreach (LsAdHandler handler in sparrow.GetComponentsInChildren<LsAdHandler>(true))
                if (handler.guiTexture == null) handler.gameObject.AddComponent<GUITexture>();
            foreach (KeyValuePair<string, RewardedInfo> zone in Content.ZoneRewards) FuseSDK.ZoneRewards[zone.Key] = zone.Value;
        }
    }

    public static partial class Content
    {
        /// <summary>Fuse's rewarded zones (the sf_fuse_zone_* settings name them) and what each pays.</summary>
        public static readonly Dictionary<string, RewardedInfo> ZoneRewards = new Dictionary<string, RewardedInfo>
        {
            { "earn_diamonds", new RewardedInfo { RewardItem = "Diamond", RewardAmount = 5 } },
            { "earn_coins", new RewardedInfo { RewardItem = "Coin", RewardAmount = 250 } },
            { "earn_boost", new RewardedInfo { RewardItem = "Boost", RewardAmount = 1 } },
        };
    }
}
