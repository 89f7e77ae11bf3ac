/*
 * Builds the garage's two menus under the menu manager and wires their parts to one another. Part
 * makes each named child object carrying one component, and Stats, PriceBox, PriceEntry, Display
 * and UpgradeSlot build the repeated subtrees from it. In the upgrade menu, one stats display, buy
 * box, car selector and upgrade selector are each made once and then assigned into each other's
 * fields, so all of them share the same instances. GarageMenus reads the manager's
 * UpgradeInstallerNotifier first, so that field must already be set when it runs.
 */
using System.Collections.Generic;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using RenviRel.Gui.Menus.Garage;
using RenviRel.Gui.Menus.Garage.Components;
using RenviRel.Management;
using UnityEngine;
using UnityEngine.Internal;

namespace DerbyStart
{
    /// <summary>The garage's menus as the main menu scene holds them: the car selection and the car upgrade menu.</summary>
    public static partial class Scenes
    {
        private static void GarageMenus(OcMenuManager menus)
        {
            // Core fills the manager's UpgradeInstallerNotifier before it calls GarageMenus, and
            // this text is made as a child of that notifier.
            TextMesh installed = Placeholders.NewObject("TextUpgradeInstalled", menus.UpgradeInstallerNotifier.transform, true).AddComponent<TextMesh>();
            installed.text = "Upgrade installed";

            // Menu passes the setup and the trailing prefab field name to Placeholders.Create,
            // then deactivates the new menu.
            Menu<CarSelectionMenu>(menus, m =>
            {
                m.CarStatsDisplay = Stats(m.transform);
                m.PriceBox = PriceBox(m.transform, "PriceBox");
            }, "BuyCarMessageBoxContent");

            Menu<CarUpgradeMenu>(menus, m =>
            {
                CarStatsDisplay stats = Stats(m.transform);
                BuyBox buyBox = Part<BuyBox>(m.transform, "BuyBox");
                buyBox.Displays = new List<BuyBox.BuyBoxDisplay> { Display(buyBox, BuyBox.DisplayMode.Small), Display(buyBox, BuyBox.DisplayMode.LargeVertical) };
                buyBox.ButtonBuy = Part<Button>(buyBox.transform, "ButtonBuy");
                buyBox.ButtonBuy.gameObject.AddComponent<SpriteRenderer>();
                CarSelector selector = Part<CarSelector>(m.transform, "CarSelector");
                CarUpgradeSelector upgrades = Part<CarUpgradeSelector>(m.transform, "CarUpgradeSelector");
                // A chained assignment: the one stats display made above becomes the
                // CarStatsDisplay of the selector, the upgrade selector and the menu alike. The
                // next three lines cross-link the remaining parts the same way.
                selector.CarStatsDisplay = upgrades.CarStatsDisplay = m.CarStatsDisplay = stats;
                selector.CarUpgradeSelector = m.CarUpgradeSelector = upgrades;
                upgrades.CarSelector = m.CarSelector = selector;
                upgrades.BuyBox = m.BuyBox = buyBox;
                selector.ButtonPrevious = Part<Button>(selector.transform, "ButtonPreviousCar");
                selector.ButtonNext = Part<Button>(selector.transform, "ButtonNextCar");
                upgrades.EngineUpgradeDisplay = Part<CarUpgradeDisplay>(upgrades.transform, "Engine");
                upgrades.ArmorAndBrakesUpgradeDisplay = Part<CarUpgradeDisplay>(upgrades.transform, "ArmorAndBrakes");
                upgrades.WheelUpgradeDisplay = Part<CarUpgradeDisplay>(upgrades.transform, "Wheels");
                upgrades.SkinUpgradeDisplay = Part<CarUpgradeDisplay>(upgrades.transform, "Skins");
                // Passing true includes inactive objects, so the four displays made just above are
                // found. For the display named Engine, the buttons become ButtonScrollBackEngine
                // and ButtonScrollOnEngine.
                foreach (CarUpgradeDisplay display in upgrades.GetComponentsInChildren<CarUpgradeDisplay>(true))
                {
                    display.ScrollBackwardButton = Part<Button>(display.transform, "ButtonScrollBack" + display.name);
                    display.ScrollForwardButton = Part<Button>(display.transform, "ButtonScrollOn" + display.name);
                    Placeholders.Fill(display, 1);
                }
                upgrades.UpgradeSlotPrefab = UpgradeSlot();
                Placeholders.Fill(upgrades, 1, "PaywallTimerPrefab", "SelectionHighlightPrefab", "EquippedHighlightPrefab");
                Placeholders.Fill(selector, 2);
                Placeholders.Fill(buyBox, 1);
                // The overlay is a bare object whose transform is kept on the menu and then used
                // as the parent of the buy-car price box on the next line.
                m.BuyCarOverlay = Placeholders.NewObject("BuyCarOverlay", m.transform, true).transform;
                m.BuyCarPriceBox = PriceBox(m.BuyCarOverlay, "BuyCarPriceBox");
            });
        }

        /// <summary>A part of a menu, woken with the menu; the caller fills its references.</summary>
        private static T Part<T>(Transform parent, string name) where T : Component
        {
            return Placeholders.NewObject(name, parent, true).AddComponent<T>();
        }

        /// <summary>The four stat bars, of 15 segments each.</summary>
        private static CarStatsDisplay Stats(Transform menu)
        {
            CarStatsDisplay stats = Part<CarStatsDisplay>(menu, "CarStatsDisplay");
            // Each name must match a public field of CarStatsDisplay, because the reflective
            // lookup below returns null for any other name and SetValue then throws.
            foreach (string name in new[] { "BarHealth", "BarSpeed", "BarControl", "BarBrakes" })
            {
                SegmentedBar bar = Part<SegmentedBar>(stats.transform, name);
                // Each bar gets fifteen segments, named Segment0 through Segment14, so the four
                // bars make sixty segment objects in all.
                bar.Slots = new SpriteRenderer[15];
                for (int i = 0; i < bar.Slots.Length; i++)
                    bar.Slots[i] = Part<SpriteRenderer>(bar.transform, "Segment" + i);
                typeof(CarStatsDisplay).GetField(name).SetValue(stats, bar);
            }
            Placeholders.Fill(stats, 1);
            return stats;
        }

        /// <summary>A price box: a coins and a diamonds price, each with its buy button.</summary>
        private static PriceBox PriceBox(Transform menu, string name)
        {
            PriceBox box = Part<PriceBox>(menu, name);
            box.BoxCoins = PriceEntry(box.transform, "Coins");
            box.BoxVC = PriceEntry(box.transform, "VC");
            return box;
        }

        private static PriceBox.PriceBoxEntry PriceEntry(Transform box, string currency)
        {
            // For the currency Coins, this gives a root named BoxCoins holding TextPriceCoins and
            // ButtonBuyCoins; PriceBox calls it once for Coins and once for VC.
            PriceBox.PriceBoxEntry entry = new PriceBox.PriceBoxEntry { Root = Placeholders.NewObject("Box" + currency, box, true).transform };
            entry.TextMesh = Part<TextMesh>(entry.Root, "TextPrice" + currency);
            entry.Button = Part<Button>(entry.Root, "ButtonBuy" + currency);
            return entry;
        }

        private static BuyBox.BuyBoxDisplay Display(BuyBox buyBox, BuyBox.DisplayMode mode)
        {
            // The root is named after the enum value, so the upgrade menu's two displays get roots
            // named Small and LargeVertical under the buy box.
            BuyBox.BuyBoxDisplay display = new BuyBox.BuyBoxDisplay { DisplayMode = mode, Root = Placeholders.NewObject(mode.ToString(), buyBox.transform, true).transform };
            display.TextName = Part<TextMesh>(display.Root, "TextName");
            display.TextPrice = Part<TextMesh>(display.Root, "TextPrice");
            display.TextPaywall = Part<TextMesh>(display.Root, "TextPaywall");
            return display;
        }

        /// <summary>The upgrade slot prefab: the slot is its own button, named after its upgrade when made.</summary>
        private static CarUpgradeSlot UpgradeSlot()
        {
            GameObject go = new GameObject("UpgradeSlot");
            Engine.MarkAsAsset(go);
            CarUpgradeSlot slot = go.AddComponent<CarUpgradeSlot>();
            // The button and the collider sit on the slot's own object, so the slot needs no child
            // for either.
            slot.Button = go.AddComponent<Button>();
            go.AddComponent<BoxCollider>();
            Placeholders.Fill(slot, 1);
            return slot;
        }
    }
}
