using System.Collections.Generic;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating;
using AwesomeEngine.Tools.BoxColliderSplitter;
using RenviRel.Cars.DerbyCar;
using RenviRel.Cars.DerbyCar.Components;
using RenviRel.Gameplay.Boosts;
using RenviRel.Management.CarManagement;
using RenviRel.Management.CarManagement.Upgrading;
using RenviRel.Management.Statistics;
using RenviRel.Shop;
using RenviRel.Shop.VirtualProducts;
using UnityEngine;

namespace DerbyStart
{
    /// <summary>
    /// The game's content, as its asset files would hold it: cars, upgrades and skins, boosts, shop products and the
    /// XP curve. Made once per process; the assets outlive level loads.
    /// </summary>
    public static partial class Content
    {
        public static CarDatabase Cars;
        public static CarUpgradeDatabase Upgrades;
        public static CarBoostDatabase Boosts;
        public static ShopProductDatabase CarProducts;
        public static VirtualProductDatabase CurrencyPacks;
        public static CurrencyProduct RemoveAds;

        /// <summary>Currency packs sold in the store: ID, coins, diamonds, price (USD), removes ads.</summary>
        public static readonly object[][] Packs =
        {
            new object[] { "com.renvirel.derby.coins5000", 5000, 0, 0.99, false },
            new object[] { "com.renvirel.derby.diamonds100", 0, 100, 1.99, false },
            new object[] { "com.renvirel.derby.removeads", 2000, 0, 2.99, true },
        };

        public static void Load()
        {
            if (Cars != null) return;
            Upgrades = ScriptableObject.CreateInstance<CarUpgradeDatabase>();
            Upgrades.Armor = new[] { Upgrade("ARMOR_1", "Armor I", 500, 1, new UpgradeLevels { Armor = 1 }), Upgrade("ARMOR_2", "Armor II", 1500, 3, new UpgradeLevels { Armor = 2 }) };
            Upgrades.Brakes = new[] { Upgrade("BRAKES_1", "Brakes I", 400, 1, new UpgradeLevels { Brakes = 1 }), Upgrade("BRAKES_2", "Brakes II", 1200, 3, new UpgradeLevels { Brakes = 2 }) };
            Upgrades.Engine = new[] { Upgrade("ENGINE_1", "Engine I", 600, 1, new UpgradeLevels { Engine = 1 }), Upgrade("ENGINE_2", "Engine II", 1800, 3, new UpgradeLevels { Engine = 2 }) };
            Upgrades.Wheels = new[] { Upgrade("WHEELS_1", "Wheels I", 300, 1, new UpgradeLevels { Handling = 1 }), Upgrade("WHEELS_2", "Wheels II", 900, 3, new UpgradeLevels { Handling = 2 }) };
            Upgrades.Skins = new[]
            {
                Skin("SKIN_BODY_RUST", "Rust", 0, CarSkinTarget.Body), Skin("SKIN_BODY_FLAMES", "Flames", 800, CarSkinTarget.Body),
                Skin("SKIN_WHEELS_STEEL", "Steel rims", 0, CarSkinTarget.Wheels), Skin("SKIN_WHEELS_GOLD", "Gold rims", 600, CarSkinTarget.Wheels),
            };

            Cars = ScriptableObject.CreateInstance<CarDatabase>();
            Cars.Cars = new List<AdvancedCar> { Car("CAR_RUSTY", "Rusty", 1500f, 140f, 100f), Car("CAR_TANK", "Tank", 1800f, 120f, 160f), Car("CAR_HORNET", "Hornet", 1600f, 160f, 90f) };
            Cars.Cars[0].GetComponent<CarConfigurator>().UpgradeLevels = new UpgradeLevels { Engine = 3, Handling = 3, Brakes = 2, Armor = 3 };
            Cars.Cars[1].GetComponent<CarConfigurator>().UpgradeLevels = new UpgradeLevels { Engine = 3, Handling = 2, Brakes = 3, Armor = 6 };
            Cars.Cars[2].GetComponent<CarConfigurator>().UpgradeLevels = new UpgradeLevels { Engine = 5, Handling = 4, Brakes = 3, Armor = 2 };
            CarProducts = ScriptableObject.CreateInstance<ShopProductDatabase>();
            CarProducts.Products = new List<ShopProduct> { Product<ShopProduct>("CAR_RUSTY", "Rusty", 0, 0), Product<ShopProduct>("CAR_TANK", "Tank", 15000, 250), Product<ShopProduct>("CAR_HORNET", "Hornet", 900, 0) };

            Boosts = ScriptableObject.CreateInstance<CarBoostDatabase>();
            Boosts.Boosts = new List<CarBoost>
            {
                Product<ArmorBoost>("BOOST_ARMOR", "Armor", 0, 10), Product<AttackBoost>("BOOST_ATTACK", "Attack", 0, 10),
                Product<NitroBoost>("NITRO_001", "Nitro", 0, 10), Product<WheelsBoost>("BOOST_WHEELS", "Wheels", 0, 10),
            };
            StatsBoost stats = Product<StatsBoost>("BOOST_STATS", "Stats", 0, 10);
            stats.UpgradeLevels = new UpgradeLevels { Engine = 1, Handling = 1, Brakes = 1, Armor = 1 };
            Boosts.Boosts.Add(stats);
            foreach (CarBoost boost in Boosts.Boosts) boost.Icon.name = boost.Name;

            CurrencyPacks = ScriptableObject.CreateInstance<VirtualProductDatabase>();
            CurrencyPacks.Products = new List<VirtualProduct>();
            foreach (object[] pack in Packs)
            {
                CurrencyProduct product = Placeholders.Prefab<CurrencyProduct>((string)pack[0]);
                product.ID = (string)pack[0];
                product.DollarAmount = (int)pack[1];
                product.VCAmount = (int)pack[2];
                product.RemovesAds = (bool)pack[4];
                if (product.VCAmount == 0) { Object.DestroyImmediate(product.CurrencyPlate.gameObject); product.CurrencyPlate = null; }
                if (product.RemovesAds) RemoveAds = product;
                CurrencyPacks.Products.Add(product);
            }
        }

        /// <summary>Level 1 at 0 XP up to level 30; each level needs more than the one before.</summary>
        public static XPConfiguration XP()
        {
            XPConfiguration xp = new XPConfiguration();
            List<Keyframe> keys = new List<Keyframe>();
            for (int level = 1; level <= 30; level++)
                keys.Add(new Keyframe(level, 250f * (level - 1) * level));
            xp.XPCurve = new AnimationCurve(keys.ToArray());
            return xp;
        }

        private static T Product<T>(string id, string name, int priceDollars, int priceVC) where T : ShopProduct
        {
            T product = Placeholders.Prefab<T>(name);
            Placeholders.Set(product, "id", id);
            product.Name = name;
            product.PriceDollars = priceDollars;
            product.PriceVC = priceVC;
            return product;
        }

        private static CarUpgrade Upgrade(string id, string name, int priceDollars, int installMinutes, UpgradeLevels levels)
        {
            CarUpgrade upgrade = Product<CarUpgrade>(id, name, priceDollars, 0);
            upgrade.Skin = null;
            upgrade.Levels = levels;
            upgrade.HasPaywall = true;
            upgrade.PaywallSettings = new ShopProduct.PaywallConfiguration
            {
                InstallationDuration = new ShopProduct.PaywallTimeSpan { Minutes = installMinutes },
                SkipPriceVC = 5 * installMinutes,
            };
            return upgrade;
        }

        private static CarUpgrade Skin(string id, string name, int priceDollars, CarSkinTarget target)
        {
            CarUpgrade skin = Product<CarUpgrade>(id, name, priceDollars, 0);
            skin.Skin = new Material((Shader)null) { name = name };
            skin.SkinTarget = target;
            return skin;
        }

        /// <summary>A car: body sections to hit, four wheels (front left, front right, rear left, rear right).</summary>
        private static DerbyCar Car(string id, string name, float torque, float topSpeed, float health)
        {
            GameObject go = new GameObject(name);
            UnityEngine.Internal.Engine.MarkAsAsset(go);
            go.layer = LayerMask.NameToLayer("Vehicles");
            go.AddComponent<Rigidbody>().mass = 1200f;
            string[] sections = { "Front", "Rear", "Left", "Right" };
            Vector3[] centers = { new Vector3(0f, 0.5f, 2f), new Vector3(0f, 0.5f, -2f), new Vector3(-0.9f, 0.5f, 0f), new Vector3(0.9f, 0.5f, 0f) };
            Vector3[] sizes = { new Vector3(1.8f, 1f, 0.5f), new Vector3(1.8f, 1f, 0.5f), new Vector3(0.2f, 1f, 3.5f), new Vector3(0.2f, 1f, 3.5f) };
            for (int i = 0; i < sections.Length; i++)
            {
                GameObject section = new GameObject(sections[i]);
                section.transform.SetParent(go.transform, false);
                section.layer = go.layer;
                BoxCollider box = section.AddComponent<BoxCollider>();
                box.center = centers[i];
                box.size = sizes[i];
                section.AddComponent<BoxColliderSection>();
            }
            string[] wheels = { "WheelFL", "WheelFR", "WheelRL", "WheelRR" };
            for (int i = 0; i < wheels.Length; i++)
            {
                GameObject wheel = new GameObject(wheels[i]);
                wheel.transform.SetParent(go.transform, false);
                wheel.transform.localPosition = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, 0f, i < 2 ? 1.4f : -1.4f);
                wheel.AddComponent<WheelCollider>().radius = 0.4f;
            }
            DerbyCarDamage damage = go.AddComponent<DerbyCarDamage>();
            damage.MaxHealth = health;
            DerbyCarVisuals visuals = go.AddComponent<DerbyCarVisuals>();
            visuals.DefaultBodyUpgrade = Upgrades.Skins[0];
            visuals.DefaultWheelsUpgrade = Upgrades.Skins[2];
            go.AddComponent<CarConfigurator>();
            DerbyCar car = go.AddComponent<DerbyCar>();
            car.ID = id;
            car.MaxMotorTorque = torque;
            car.MaxSpeedKmh = topSpeed;
            Placeholders.Fill(damage, 1);
            Placeholders.Fill(visuals, 1);
            Placeholders.Fill(car, 1);
            return car;
        }
    }
}
