/*
 * Registers each scene's builder with the engine by name and in load order, and builds the boot,
 * startup-message and main-menu scenes as trees of placeholder objects. Builders make their
 * top-level objects through Root, which adds each one, still inactive, to the shared roots list;
 * Activate then wakes them in creation order and empties the list. Each builder therefore ends
 * with Activate, after every root and child is wired, or its roots would be woken with the next
 * scene's. Core makes the managers and menus that the main menu uses, calling the garage,
 * main-menu and service helpers in an order they depend on.
 */
using System;
using System.Collections.Generic;
using AwesomeEngine.Audio;
using AwesomeEngine.Core;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Gui.Hud;
using AwesomeEngine.Gui.Menu;
using RenviRel.Ads;
using RenviRel.Gameplay.Missions;
using RenviRel.Gui;
using RenviRel.Gui.Menus;
using RenviRel.Gui.Menus.BoostShop;
using RenviRel.Gui.Menus.Garage;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Gui.Menus.Shop;
using RenviRel.Gui.Menus.StartupMessage;
using RenviRel.Input;
using RenviRel.Management;
using RenviRel.Management.Settings;
using RenviRel.Management.Statistics;
using RenviRel.Management.Tutorial;
using RenviRel.Shop;
using RenviRel.Social;
using RenviRel.Social.Services;
using UnityEngine;
using UnityEngine.Internal;
using MessageBox = RenviRel.Gui.MessageBox.MessageBox;

namespace DerbyStart
{
    /// <summary>The scenes the game loads, built as their scene files would hold them (art left blank).</summary>
    public static partial class Scenes
    {
        public const string Boot = "Boot";
        public const string StartupMessage = "StartupMessage";
        public const string MainMenu = "MainMenu";

        public static void Register()
        {
            // Both collections are cleared first. The dictionary indexer would overwrite repeated
            // names anyway, but Add on SceneOrder would otherwise append each name again on every
            // call.
            Engine.Scenes.Clear();
            Engine.SceneOrder.Clear();
            // The order of these calls becomes the order of SceneOrder, with Boot first.
            Add(Boot, BuildBoot);
            Add(StartupMessage, BuildStartupMessage);
            Add(MainMenu, BuildMainMenu);
            AddArenas();
            AddEndless();
            AddCity();
            Add(Example, BuildExample);
        }

        private static void Add(string name, Action build)
        {
            Engine.Scenes[name] = build;
            Engine.SceneOrder.Add(name);
        }

        /// <summary>
        /// Shared by every builder, this list holds the roots made since the last Activate.
        /// </summary>
        private static readonly List<GameObject> roots = new List<GameObject>();

        /// <summary>A scene root, built inactive and woken with the others by Activate, in the order made.</summary>
        private static GameObject Root(string name)
        {
            GameObject go = Placeholders.NewObject(name, null, false);
            roots.Add(go);
            return go;
        }

        private static void Activate()
        {
            // The loop iterates a copy, so objects that call Root while being woken would not
            // break the enumeration of the list.
            foreach (GameObject go in roots.ToArray()) go.SetActive(true);
            roots.Clear();
        }

        private static T Child<T>(Transform parent, string name, params string[] prefabFields) where T : Component
        {
            return Placeholders.Create<T>(name, parent, prefabFields);
        }

        /// <summary>Sparrow with its configs: the store's purchases, the ad integrations, Fuse.</summary>
        private static void BuildBoot()
        {
            Content.Load();
            GameObject root = Root("Sparrow");
            Sparrow sparrow = root.AddComponent<Sparrow>();
            Placeholders.Fill(sparrow, 0);
            sparrow.teldanexId = "derby";
            sparrow.startScene = StartupMessage;
            sparrow.developmentMode = false;

            SfFuseboxxConfig fuse = Child<SfFuseboxxConfig>(root.transform, "Fuseboxx Config");
            fuse.FuseApi.gameObject.SetActive(false);

            Child<SfBillerConfig>(root.transform, "Biller");
            // Each pack is an object array read by position: 0 is the id, 2 the amount, 3 the
            // tracking price, and 4 a flag whose negation is the consumable setting. The casts
            // unbox exactly, so a pack holding, say, a long at 2 or a float at 3 throws
            // InvalidCastException.
            foreach (object[] pack in Content.Packs)
            {
                SfPurchase purchase = Child<SfPurchase>(root.transform, (string)pack[0]);
                purchase._id = (string)pack[0];
                purchase._consumable = !(bool)pack[4];
                // A pack counts as currency only when its amount is above zero: 500 gives true, 0
                // gives false.
                purchase._isCurrency = (int)pack[2] > 0;
                purchase._amount = (int)pack[2];
                purchase.trackingPrice = (double)pack[3];
            }

            SfTeldanexAdsConfig houseAds = Child<SfTeldanexAdsConfig>(root.transform, "Teldanex Ads");
            // The ad root starts switched off, and the texture, background and close button are
            // all placed beneath it, so they are hidden along with it.
            houseAds.adRoot.SetActive(false);
            houseAds.adTexture.transform.SetParent(houseAds.adRoot.transform, false);
            houseAds.adTexture.gameObject.AddComponent<LsAdHandler>();
            Child<LsAdHandler>(houseAds.adRoot.transform, "AdBackground").isBackground = true;
            Child<LsAdHandler>(houseAds.adRoot.transform, "AdClose").isCloseButton = true;
            Child<SfLunaGMGConfig>(root.transform, "GMG");
            Child<SfLunaPromoConfig>(root.transform, "Luna Promo");
            BuildAds(root);
            SparrowParts(root);

            // Wakes every root made above at once, after all their fields are set.
            Activate();
        }

        /// <summary>The startup message (a message from the settings, shown once) before the main menu.</summary>
        private static void BuildStartupMessage()
        {
            Gui();
            // A plain MenuManager, not Core's OcMenuManager, holds the lone startup menu.
            MenuManager menus = Root("Menus").AddComponent<MenuManager>();
            Menu<StartupMessageMenu>(menus);
            Root("StartupMessageManager").AddComponent<StartupMessageManager>();
            Activate();
        }

        private static void Gui()
        {
            GameObject gui = Root("Gui");
            OcGuiManager manager = gui.AddComponent<OcGuiManager>();
            manager.GuiLayer = LayerMask.NameToLayer("Gui");
            Camera camera = Placeholders.NewObject("GuiCamera", gui.transform, true).AddComponent<Camera>();
            camera.orthographic = true;
            // 3 before the menus: the tutorial's blockade (1.5 before the camera) lies between the menus and its prompts (1.65 before them)
            camera.transform.localPosition = new Vector3(0f, 0f, -3f);
            // The camera sees only the Gui layer; for example, layer 8 gives a mask of 256. If no
            // layer has that name, NameToLayer returns -1, and because C# masks the shift count, 1
            // << -1 equals 1 << 31.
            camera.cullingMask = 1 << manager.GuiLayer;
            manager.GuiCamera = camera;
        }

        /// <summary>The main menu: the core managers and every menu, the player's profile bar, the race behind it.</summary>
        private static void BuildMainMenu()
        {
            // Core must come first, since Career takes its menu manager, and Activate must come
            // last, once everything is built.
            Career(Core());
            MainMenuRace();
            Activate();
        }

        /// <summary>The core managers and every menu, as the main menu and each arena hold them.</summary>
        private static OcMenuManager Core()
        {
            Content.Load();

            Root("AwesomeCore").AddComponent<AwesomeCore>();
            GameObject mainCamera = Root("MainCamera");
            // The MainCamera tag is what Unity's Camera.main looks up.
            mainCamera.tag = "MainCamera";
            mainCamera.AddComponent<Camera>();
            Gui();
            Root("AudioManager").AddComponent<AudioManager>();
            Root("InputManager").AddComponent<OcInputManager>();

            ShopManager shop = Root("ShopManager").AddComponent<ShopManager>();
            shop.ProductDatabase = Content.CarProducts;
            shop.VirtualProductDatabase = Content.CurrencyPacks;
            Placeholders.Fill(shop, 1);

            AdManager ads = Root("AdManager").AddComponent<AdManager>();
            ads.AdMainMenu = Ad("AdMainMenu", "main", SfAd.AdType.Interstitial);
            ads.AdGameOver = Ad("AdGameOver", "gameover", SfAd.AdType.Interstitial);
            ads.AdMoreGames = Ad("AdMoreGames", "moregames", SfAd.AdType.MoreApps);

            PlayerProfileManager profiles = Root("PlayerProfileManager").AddComponent<PlayerProfileManager>();
            profiles.XPConfiguration = Content.XP();

            GarageManager garage = Root("GarageManager").AddComponent<GarageManager>();
            garage.CarDatabase = Content.Cars;
            garage.CarUpgradeDatabase = Content.Upgrades;
            garage.CarBoostDatabase = Content.Boosts;
            // The first car in the database is the one unlocked from the start.
            garage.DefaultUnlockedCar = Content.Cars.Cars[0];
            Placeholders.Fill(garage, 2, "BuyCarMessageBoxContent", "TestCarPrefab");
            // This is cleared after the fill, so the garage ends up with no test car prefab.
            garage.TestCarPrefab = null;

            Root("MissionManager").AddComponent<OcMissionManager>();

            GameServices(Root("GameServiceManager").AddComponent<GameServiceManager>());

            SettingsManager settings = Root("SettingsManager").AddComponent<SettingsManager>();
            Placeholders.Fill(settings, 1);

            TutorialManager tutorial = Root("TutorialManager").AddComponent<TutorialManager>();
            tutorial.PersistAcrossScenes = true;
            Placeholders.Fill(tutorial, 2, "ToolTipPrefab", "WelcomeMessageBox", "FinishedMessageBox", "ArrowPrefab");
            tutorial.WelcomeMessageBox.TextMessage.text = "Welcome to Demolition Derby!\n\nLet's start with the tutorial.";
            tutorial.FinishedMessageBox.TextMessage.text = "You have finished the tutorial.";

            Root("GameModeManager").AddComponent<GameModeManager>();
            HudManager hud = Root("HudManager").AddComponent<HudManager>();
            hud.HudRoot = Hud(hud.transform);

            OcMenuManager menus = Root("Menus").AddComponent<OcMenuManager>();
            // UpgradeInstallerNotifier must be filled here, before GarageMenus reads it.
            Placeholders.Fill(menus, 2, "UpgradeInstallerNotifier");
            // The bar is made before the main menu so the setup below can hand it to the menu.
            PlayerProfileBar bar = Child<PlayerProfileBar>(menus.MenuTransform, "PlayerProfileBar");
            OcMainMenu main = Menu<OcMainMenu>(menus, m => { m.PlayerProfileBar = bar; m.EndlessMission = Content.EndlessMission; });
            Child<PlayerProfileBarSmall>(main.SmallPlayerProfileBarRoot, "PlayerProfileBarSmall");
            menus.StartMenu = main;
            Menu<MessageBox>(menus, "DefaultContent", "BuyConfirmationContent", "RewardReceivedContent");
            Menu<MissionSelectMenu>(menus);
            // GarageMenus must run before ServiceParts, which looks for the CarSelectionMenu among
            // the main menu's siblings to attach the career indicator.
            GarageMenus(menus);
            BoostShop(Menu<BoostShopMenu>(menus, m => m.BoostDisplaySlotTitles = new[] { Sprite("Slot1"), Sprite("Slot2"), Sprite("Slot3") },
                "BoostSlotDisplayPrefab", "BoostDisplayPrefab", "RewardedMessageBoxContent"));
            ShopBoxes(Menu<ShopMenu>(menus));
            Menu<QuickGameMenu>(menus);
            // Both run last, after every menu exists and the settings manager has been filled.
            MainMenuParts(main, settings);
            ServiceParts(main);
            return menus;
        }

        private static T Menu<T>(MenuManager menus, params string[] prefabFields) where T : Menu
        {
            // A null setup leaves the menu as Create makes it.
            return Menu<T>(menus, null, prefabFields);
        }

        private static T Menu<T>(MenuManager menus, Action<T> setup, params string[] prefabFields) where T : Menu
        {
            // The menu's object is named after its type, for example OcMainMenu, and placed under
            // the manager's menu transform.
            T menu = Placeholders.Create<T>(typeof(T).Name, menus.MenuTransform, setup, prefabFields);
            // The menu is deactivated after setup, so every menu begins hidden whatever state
            // Create leaves it in.
            menu.gameObject.SetActive(false);
            return menu;
        }

        private static SfAd Ad(string name, string placement, SfAd.AdType type)
        {
            SfAd ad = Placeholders.Prefab<SfAd>(name);
            ad.placement = placement;
            ad.adType = type;
            // Only placement and type differ between the three ads; the show mode is manual for
            // each.
            ad.adShowMode = SfAd.AdShowMode.Manual;
            return ad;
        }
    }
}
