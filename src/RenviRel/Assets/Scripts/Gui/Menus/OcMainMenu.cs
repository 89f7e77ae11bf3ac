/*
 * Runs the main menu and routes each button to its destination: the garage, mission selection, the
 * endless derby flow, leaderboards, the more-games ad, an external multiplayer link, or the touch
 * input mode selector. Awake wires the buttons and lays out the screen. It hides the shop and
 * moves the profile bar and garage button when billing is off, and it shows or hides buttons from
 * configuration and ad settings. The endless and leaderboard buttons go through the game service
 * first: if the player is not signed in, Authenticate is called with a callback that resumes the
 * flow. While the menu is enabled, the large profile bar is hidden and the derby cars' audio is
 * on. Disabling the menu reverses both, except during application quit.
 */
using AwesomeEngine.Audio;
using AwesomeEngine.Core;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Gameplay.Mission;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;

using RenviRel.Ads;
using RenviRel.Cars.DerbyCar.Components;
using RenviRel.Gameplay.GameModes.Derby;
using RenviRel.Gameplay.Missions;
using RenviRel.Gui.Components;
using RenviRel.Gui.Menus.Garage;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Gui.Menus.Shop;
using RenviRel.Gui.MessageBox;
using RenviRel.Management;
using RenviRel.Management.Statistics;
using RenviRel.Management.Tutorial;
using RenviRel.Shop;
using RenviRel.Social;
using RenviRel.Social.Services;

using UnityEngine;

namespace RenviRel.Gui.Menus
{
    /// <summary>
    ///     Menu which forwards to the game modes and to the settings menu
    /// </summary>
    public class OcMainMenu : Menu
    {
        /// <summary>
        /// Config key for the multiplayer link. An empty value hides the multiplayer button in
        /// Awake and leaves nothing to open.
        /// </summary>
        private const string multiplayerUrlSettingName = "url_multiplayer";

        public Button ButtonGarage;
        public Button ButtonMoreGames;
        public Button ButtonStart;
        public Button ButtonEndless;
        public Button ButtonSettings;
        public Button ButtonGameService;
        public Button ButtonRemoveAds;
        public Button ButtonMultiplayer;
        public SoundToggle SoundToggle;
        public PlayerProfileBar PlayerProfileBar;
        public Sprite SpriteProfileBar;
        public RenviRel.Gui.Components.TouchInputModeSelector.TouchInputModeSelector TouchInputModeSelector;
        public SpriteRenderer Logo;
        public GameObject NewNotificationEndless;
        public GameObject NewNotificationMultiplayer;
        public TextMesh TextVersion;
        public TextMesh TextRemoveAdsExtraCoins;
        public Transform SmallPlayerProfileBarRoot;
        public Transform ShopButtonRoot;
        public GuiComponent MenuBarRoot;

        private bool isShuttingDown;
        /// <summary>
        /// PlayerPrefs key holding 1 once the endless flow has reached the garage. Until then the
        /// endless "new" badge stays visible.
        /// </summary>
        private string ppKeyEndlessClicked = "MAINMENU_ENDLESS_CLICKED";
        private string ppKeyMultiplayerClicked = "MAINMENU_MULTIPLAYER_CLICKED";
        /// <summary>
        /// Mission set as MissionManager.Mission just before the garage opens for endless play.
        /// </summary>
        public DerbyMission EndlessMission;
        public bool TestShowEndlessButton;
        /// <summary>
        /// Only has an effect in the editor, where it forces the multiplayer button on even without
        /// a configured link.
        /// </summary>
        public bool TestShowMultiplayerButton;

        private string multiplayerUrl
        {
            get
            {
                // Read on each access, so Awake's visibility check and the click handler both see
                // the current config value, with an empty string when the key is missing.
                return SfLibUserData.GetConfig(multiplayerUrlSettingName, string.Empty);
            }
        }

        private bool HasEndlessBeenClicked
        {
            get
            {
                // GetInt returns 0 for a missing key, so on a fresh install both badges count as
                // not clicked and are shown.
                return PlayerPrefs.GetInt(ppKeyEndlessClicked) == 1;
            }
            set
            {
                PlayerPrefs.SetInt(ppKeyEndlessClicked, value ? 1 : 0);
                // Save writes the flag to disk right away rather than waiting for Unity to save on
                // quit.
                PlayerPrefs.Save();
            }
        }

        private bool HasMultiplayerBeenClicked
        {
            get
            {
                return PlayerPrefs.GetInt(ppKeyMultiplayerClicked) == 1;
            }
            set
            {
                PlayerPrefs.SetInt(ppKeyMultiplayerClicked, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        private void Awake()
        {
            ButtonGarage.OnClicked += OnButtonGarageClicked;
            ButtonMoreGames.OnClicked += OnButtonMoreGamesClicked;
            ButtonStart.OnClicked += OnButtonStartClicked;
            ButtonEndless.OnClicked += OnButtonEndlessClicked;
            ButtonSettings.OnClicked += OnButtonSettingsClicked;
            ButtonGameService.OnClicked += OnButtonGameServiceClicked;
            ButtonMultiplayer.OnClicked += OnButtonMultiplayerClicked;

            // Each badge stays active until its flow has been used once, and that persists across
            // launches through PlayerPrefs.
            NewNotificationEndless.gameObject.SetActive(!HasEndlessBeenClicked);
            NewNotificationMultiplayer.gameObject.SetActive(!HasMultiplayerBeenClicked);

            var shopManager = Manager<ShopManager>.Instance;

            // Without billing the shop button is hidden, the small profile bar is moved to x = 0
            // in its parent, and the garage button is moved to a fixed screen y of 0.39 and
            // refreshed to apply the new position.
            if(!shopManager.IsBillingEnabled())
            {
                ShopButtonRoot.gameObject.SetActive(false);
                var pos = SmallPlayerProfileBarRoot.localPosition;
                pos.x = 0;
                SmallPlayerProfileBarRoot.localPosition = pos;

				ButtonGarage.screenPosition.y = 0.39f;
				ButtonGarage.Refresh();
			}

            // The version label is only overwritten when a Sparrow instance exists. Otherwise it
            // keeps the text set in the scene.
            var sparrow = Sparrow.GetInstance();
            if(sparrow != null) 
                TextVersion.text = string.Format("v {0}", sparrow.GetAppVersion());

			ButtonMoreGames.gameObject.SetActive(Manager<AdManager>.Instance.CrossPromotionsEnabled);

            // && binds tighter than ||, so the button shows when a link is configured, or in the
            // editor with the test flag set. Example: empty URL, editor, flag on gives false ||
            // (true && true) = true.
            ButtonMultiplayer.gameObject.SetActive(multiplayerUrl.Length > 0 || Application.isEditor && TestShowMultiplayerButton);

			MenuBarRoot.Refresh();
        }

        /// <summary>
        /// Start On the first MainMenu
        /// </summary>
        private void Start()
        {
            var adManager = Manager<AdManager>.Instance;
            // Unity calls Start once per component, so the main menu ad is requested when the menu
            // first starts, not on every re-enable.
            adManager.ShowMainMenuAd();
        }

        public override void OnStacked()
        {
            // Runs each time the menu is stacked. Whether the intro actually appears is decided
            // inside TutorialManager.
            TutorialManager tutorialManager = Manager<TutorialManager>.Instance;
            tutorialManager.ShowTutorialIntro();
        }

        private void Update()
        {
            TutorialManager tutorialManager = Manager<TutorialManager>.Instance;

            // Escape is also what Unity reports for the Android back key. It is ignored while a
            // tutorial is active so the tutorial cannot be quit from here.
            if(UnityEngine.Input.GetKeyDown(KeyCode.Escape)
               && !tutorialManager.IsTutorialActive)
            {
                var sparrow = Sparrow.GetInstance();
                if(sparrow)
                {
                    var adManager = Manager<AdManager>.Instance;
                    // The quit notification flag is true only when ads are enabled for the
                    // platform, cross promotions are on, and ads have not been removed.
                    var needsNotification = adManager.AdsEnabledForPlatform &&
                                    adManager.CrossPromotionsEnabled &&
                                    !adManager.AdsRemoved;

                    sparrow.Quit(needsNotification);
                }
                else
                {
                    // Fallback when no Sparrow instance is available.
                    Application.Quit();
                }
            }
        }

        private void OnEnable()
        {
            // Re-registers this menu's bar as PlayerProfileBar.Instance before hiding it, since
            // other bars may have taken the static slot while this menu was inactive.
            PlayerProfileBar.AssignInstance();
            PlayerProfileBar.gameObject.SetActive(false);

            SetCarsAudioEnabled(true);
        }

        private void OnDisable()
        {
            // OnApplicationQuit runs before OnDisable at shutdown. This flag keeps shutdown from
            // re-showing the bar or touching car audio.
            if(isShuttingDown)
                return;

            // Other menus shown after this one get the large profile bar back, and the cars are
            // muted while the main menu is not active.
            PlayerProfileBar.gameObject.SetActive(true);
            SetCarsAudioEnabled(false);
        }

        private void OnApplicationQuit()
        {
            isShuttingDown = true;
        }

        private void SetCarsAudioEnabled(bool enabled)
        {
            // The loop only runs when the current game mode is a DerbyGameMode. The `as` cast
            // yields null for any other mode, and then nothing happens.
            var manager = Manager<GameModeManager>.Instance;

            // Make sure cars are not making swooshing noises in main menu when coming from garage
            var game = manager.GameMode as DerbyGameMode;
            if(game != null)
            {
                for(int i = 0; i < game.SpawnedCars.Count; i++)
                {
                    AdvancedCar car = game.SpawnedCars[i];

                    if(car == null)
                        continue;
                    else if(car.transform == null)
                        continue;  // Car was already destroyed

                    car.VehicleAudio.SetAudioEnabled(enabled);
                }
            }
        }

        private void OnButtonGarageClicked(GuiComponent sender)
        {
            var manager = Manager<MenuManager>.Instance;
            manager.ActivateMenu<CarSelectionMenu>(true);
        }

        private void OnButtonShopClicked(GuiComponent sender)
        {
            Manager<MenuManager>.Instance.ActivateMenu<ShopMenu>(true);
        }

        private void OnButtonMoreGamesClicked(GuiComponent sender)
        {
            var adManager = Manager<AdManager>.Instance;
            adManager.ShowMoreGames();
        }

        private void OnButtonStartClicked(GuiComponent sender)
        {
            Manager<MenuManager>.Instance.ActivateMenu<MissionSelectMenu>(true);
        }

        private void OnButtonSettingsClicked(GuiComponent sender)
        {
            // The settings button does not open a menu. It toggles the touch input mode selector
            // in place.
            TouchInputModeSelector.Toggle();
        }

        private void OnButtonGameServiceClicked(GuiComponent sender)
        {
            // Leaderboard flow: with no service it only logs a warning, if signed out it
            // authenticates and continues in HighscoreAuthFinished, and if signed in it opens the
            // leaderboard at once.
            var gsm = Manager<GameServiceManager>.Instance;

            var service = gsm.GameService;
            if(service != null)
            {
                if(!service.IsSignedIn)
                {
                    service.Authenticate(HighscoreAuthFinished);
                }
                else
                {
                    ShowHighscoresImmediate();
                }
            }
            else
            {
                Debug.LogWarning("No GameService available for this platform.");
            }
        }

        private void OnButtonEndlessClicked(GuiComponent sender)
        {
            var gsm = Manager<GameServiceManager>.Instance;
            var service = gsm.GameService;

            // Show login only if we are not signed in
            if(service != null && !service.IsSignedIn)
            {
                var serviceName = service.ScreenName;
                var box = RenviRel.Gui.MessageBox.MessageBox.Show("Would you like to sign in\nto " + serviceName + " to upload\nyour highscores?",
                    DefaultMessageBoxContent.MessageBoxOptions.YesNo);
                box.TextMessage.characterSize = 0.09f;

                // The handler reads gsm.GameService again when Yes is clicked instead of using the
                // local service variable. EndlessAuthFinished then continues the flow.
                box.OnYesClicked += () => { gsm.GameService.Authenticate(EndlessAuthFinished); };

                // Skip auth
                box.OnNoClicked += () => { ShowGarageForEndlessGameMode(); };
            }
            else
            {
                ShowGarageForEndlessGameMode();
            }
        }

        private void OnButtonMultiplayerClicked(GuiComponent sender)
        {
            // The flag and badge are cleared before the browser opens, so the badge stays hidden
            // on later launches even if the link fails to load.
            HasMultiplayerBeenClicked = true;
            NewNotificationMultiplayer.gameObject.SetActive(false);
            Application.OpenURL(multiplayerUrl);
        }

        /// <summary>
        /// Shared end point of the endless flow for direct entry, for declining sign-in, and for
        /// sign-in success or a failed sign-in followed by Yes. Choosing No on the failure box
        /// never reaches it, so the badge stays visible in that case.
        /// </summary>
        private void ShowGarageForEndlessGameMode()
        {
            HasEndlessBeenClicked = true;
            NewNotificationEndless.gameObject.SetActive(false);

            // The mission is set before the car selection menu opens, so that menu and the ones
            // after it see the endless mission as current.
            MissionManager.Mission = EndlessMission;

            var carSelection = Manager<MenuManager>.Instance.ActivateMenu<CarSelectionMenu>(true);
            // Configures the freshly activated car selection menu for endless play: a visible next
            // button and the Endless header.
            carSelection.SetNextButtonVisible(true);
            carSelection.SetHeaderType(CarSelectionMenu.HeaderType.Endless);
        }

        #region Highscores

        private void ShowHighscoresImmediate()
        {
            // Checks for a service again because this is also reached from the authentication
            // callback, not only from the button.
            var gsm = Manager<GameServiceManager>.Instance;
            if(gsm.GameService != null)
            {
                gsm.GameService.ShowLeaderboard("ENDLESS_LEVEL_1");
            }
        }

        /// <summary>
        /// ContextMenu adds an entry to this component's inspector menu in the Unity editor, which
        /// simulates a failed sign-in without a real service.
        /// </summary>
        [ContextMenu("Test sign in fail endless")]
        private void TestSignInFailedEndless()
        {
            EndlessAuthFinished(false);
        }

        [ContextMenu("Test sign in fail highscore")]
        private void TestSignInFailedHighscores()
        {
            HighscoreAuthFinished(false);
        }

        /// <summary>
        /// On success, the garage opens when the confirmation box is closed. On failure,
        /// ShowGameServiceLoginFailed(true) is shown and only its Yes button continues to the
        /// garage.
        /// </summary>
        private void EndlessAuthFinished(bool wasSuccessful)
        {
            if(wasSuccessful)
            {
                var box = RenviRel.Gui.MessageBox.MessageBox.Show("Successfully signed in!", DefaultMessageBoxContent.MessageBoxOptions.OK);
                box.OnClosed += ShowGarageForEndlessGameMode;
            }
            else
            {
                var box = RenviRel.Gui.MessageBox.MessageBox.ShowGameServiceLoginFailed(true);
                box.OnYesClicked += () => { ShowGarageForEndlessGameMode(); };
            }
        }

        /// <summary>
        /// On failure the login-failed box is shown with false, and no follow-up handler is
        /// attached, so the flow ends there.
        /// </summary>
        private void HighscoreAuthFinished(bool wasSuccessful)
        {
            if(wasSuccessful)
            {
                ShowHighscoresImmediate();
            }
            else
            {
                RenviRel.Gui.MessageBox.MessageBox.ShowGameServiceLoginFailed(false);
            }
        }

        #endregion Highscores
    }
}
