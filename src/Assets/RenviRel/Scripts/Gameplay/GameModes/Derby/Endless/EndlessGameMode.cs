/*
 * Turns the destruction derby into endless waves: the player fights three AI opponents per wave,
 * and each wave is tougher. On the first run the game pauses on a tutorial whose closing starts
 * play. SpawnWave then plays an intro cutscene, and when it ends the game hands back control and
 * starts a fresh WaveResult. When only the player's car remains, time slows and a result menu adds
 * a multiplier bonus. Closing that menu moves up the wave and plays an outro cutscene. When the
 * outro ends, the wrecks are destroyed, the player is partly healed and the next wave spawns.
 * OpenGameOverMenu reroutes the result menu to the game-over screen and submits the score.
 */
namespace RenviRel.Gameplay.GameModes.Derby.Endless
{
    using System.Collections.Generic;

    using UnityEngine;

    using AwesomeEngine.Camera;
    using AwesomeEngine.Core;
    using AwesomeEngine.Core.Managers;
    using AwesomeEngine.Gameplay.Mission;
    using AwesomeEngine.Gui.Hud;
    using AwesomeEngine.Gui.Menu;
    using AwesomeEngine.Props.Vehicles.BaseVehicle.Components;
    using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating;

    using RenviRel.AI;
    using RenviRel.AI.Agents.Derby.Base;
    using RenviRel.AI.Agents.Derby.Endless;
    using RenviRel.AI.Profiles;

    using RenviRel.Cars.DerbyCar;
    using RenviRel.Cars.DerbyCar.Components;
    using RenviRel.Cinematics;

    using RenviRel.Gameplay.Missions;
    using RenviRel.Gameplay.GameModes.Derby.Destruction;
    using RenviRel.Gameplay.GameModes.Derby.Endless.Multipliers;

    using RenviRel.Gui.Hud.Parts;
    using RenviRel.Gui.Menus;
    using RenviRel.Gui.Menus.GameModes.Endless;

    using RenviRel.Social.Services;
    using RenviRel.Social;


    using AdvancedCarClass = AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.AdvancedCar;

    public class EndlessGameMode : DestructionDerbyGameMode
    {
        /// <summary>
        /// Stored in PlayerPrefs as 1 or 0.
        /// </summary>
        private const string ppKeyTutorialCompleted = "ENDLESS_TUTORIAL_COMPLETED";
        /// <summary>
        /// Example: a smash dealing 4.2 damage earns RoundToInt(42) = 42 points.
        /// </summary>
        private const int scorePerDamage = 10;
        private const int scorePerCarWrecked = 500;
        private const int rewardCoinsPerWave = 200;
        private const int rewardXPPerWave = 150;

        private Cutscene SpawnOpponentCutscene;
        private Cutscene OpponentDestroyedCutscene;
        private Cutscene activeCutscene;
        /// <summary>
        /// Opponents of the current wave. The list is replaced by each SpawnWave and emptied after
        /// the outro cutscene.
        /// </summary>
        private List<DerbyEndlessCarAI> spawnedAI;
        /// <summary>
        /// The most recently broken car. OnWaveCompleted points the camera at it.
        /// </summary>
        private AdvancedCarClass brokenCar;
        private FovTuner camFovTuner;

        private List<ScoreMultiplier> scoreMultipliers;

        public float StartingDifficulty = 0.05f;

        [Range(0f, 1f)]
        public float DifficultyIncreasePerWave = 0.05f;

        /// <summary>
        /// Fraction of max health added back after each wave.
        /// </summary>
        [Range(0f, 1f)]
        public float PlayerHealthRestore = 0.25f;

        private ScoreTracker scoreTracker;
        private int currentWave;
        public EndlessWaveResult WaveResult;
        /// <summary>
        /// Stays false until StartEndless, so UpdateGameMode skips everything, including the base
        /// updates, while the tutorial is open.
        /// </summary>
        private bool started;

        private TextMesh TextWave;
        private string TextWaveFormat = "ROUND: {0}";

        private bool TutorialCompleted
        {
            get
            {
                // An unset key reads as 0, so the tutorial shows on the first run.
                return PlayerPrefs.GetInt(ppKeyTutorialCompleted) == 1;
            }
            set
            {
                PlayerPrefs.SetInt(ppKeyTutorialCompleted, value == true ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// The setter goes through SetCurrentWave so the wave texts stay in sync, even for the
        /// increment in OnWaveResultMenuClosed.
        /// </summary>
        private int CurrentWave
        {
            get
            {
                return currentWave;
            }
            set
            {
                SetCurrentWave(value);
            }
        }

        protected override void AwakeGameMode()
        {
            // Must be set before base.AwakeGameMode so no full field of cars is spawned. The
            // player is spawned at the end of this method, and opponents are spawned per wave.
            autoSpawnCars = false;

            base.AwakeGameMode();

            rewardCoinsWreckCar = 15;

            scoreTracker = new ScoreTracker();
            scoreTracker.ResetMultiplierAfterBufferFlush = false;
            scoreTracker.ScoreBufferFlushDelay = 3f;

            hudDerby.SetDisplayMode(DerbyHudPart.DisplayMode.Endless);
            hudDerby.SetScoreTracker(scoreTracker);
            hudDerby.SetDestructionPositionEnabled(false);

            // Cutscenes are found by scene object name. When an object is missing, its completion
            // handler is never subscribed.
            var obj = GameObject.Find("OpponentDestroyedCutscene");

            if (obj)
            {
                OpponentDestroyedCutscene = obj.GetComponent<Cutscene>();
                OpponentDestroyedCutscene.OnCompleted += OnOpponentDestroyedCutscenedCompleted;
            }

            obj = GameObject.Find("SpawnOpponentCutscene");

            if (obj)
            {
                SpawnOpponentCutscene = obj.GetComponent<Cutscene>();
                SpawnOpponentCutscene.OnCompleted += OnSpawnOpponentCutsceneCompleted;
            }

            obj = GameObject.Find("TextWave");

            if (obj)
            {
                TextWave = obj.GetComponent<TextMesh>();

                TextWave.text = string.Format(TextWaveFormat, 1);
            }

            var menuCutsceneControl = MenuManager.Instance.GetMenu<CutsceneControlMenu>();

            if (menuCutsceneControl)
                menuCutsceneControl.ButtonSkip.OnClicked += OnButtonSkipCutsceneClicked;

            // Combined in ShowWaveResult to work out each wave's bonus.
            scoreMultipliers = new List<ScoreMultiplier>()
            {
                new HealthScoreMultiplier(),
                new TimeScoreMultiplier(),
                new BestSmashScoreMultiplier(),
                new WaveScoreMultiplier()
            };

            var waveResultMenu = MenuManager.Instance.GetMenu<EndlessWaveResultMenu>();
            // Closing the result menu normally moves on to the next wave. OpenGameOverMenu swaps
            // this handler out.
            waveResultMenu.OnClosed += OnWaveResultMenuClosed;

            var tutorialMenu = MenuManager.Instance.GetMenu<EndlessTutorialMenu>();
            tutorialMenu.OnClosed += OnTutorialMenuClosed;

            SpawnPlayer(true);
        }

        public override void StartGameMode()
        {
            base.StartGameMode();

            camFovTuner = Camera.main.GetComponent<FovTuner>();

            // When the tutorial is unfinished, the game stays paused until OnTutorialMenuClosed
            // unpauses it, marks the tutorial done and starts play.
            if (TutorialCompleted)
            {
                StartEndless();
            }
            else
            {
                AwesomeCore.Instance.SetPaused(true);
                MenuManager.Instance.ActivateMenu<EndlessTutorialMenu>(true);
            }
        }

        protected override void UpdateGameMode()
        {
            if (!started)
                return;

            base.UpdateGameMode();

            // WaveResult is replaced when each intro cutscene ends, so a wave's ElapsedTime counts
            // from that point.
            WaveResult.ElapsedTime += Time.deltaTime;
        }

        private void OnTutorialMenuClosed()
        {
            AwesomeCore.Instance.SetPaused(false);

            TutorialCompleted = true;
            StartEndless();
        }

        private void StartEndless()
        {
            started = true;
            CurrentWave = 1;
            SpawnWave();
        }

        protected override void UpdateRankings()
        {
            // Don't allow rankings
        }

        protected override void UpdatePlayerRewards()
        {
            // Example: reaching wave 4 gives 800 coins and 600 XP.
            Rewards.CompletionMoney = CurrentWave * rewardCoinsPerWave;
            Rewards.XPGained = CurrentWave * rewardXPPerWave;
        }

        void SetCutsceneModeEnabled(bool enabled)
        {
            var hudManager = HudManager.Instance;
            // Every setting is the inverse of the flag. Entering a cutscene hides the HUD, stops
            // the player camera and the FOV tuner, turns off the AI, auto-flip and respawning, and
            // makes the player invincible.
            hudManager.SetHudEnabled(!enabled);
            
            SetPlayerCameraEnabled(!enabled);
            // camFovTuner is assigned in StartGameMode, so cutscene mode is only toggled after the
            // game mode has started.
            camFovTuner.enabled = !enabled;

            SetAIEnabled(!enabled);

            AutoFlipPlayerCar = !enabled;
            PlayerCar.VehicleDamage.IsInvincible = enabled;
            isRespawningAllowed = !enabled;

            var menuManager = MenuManager.Instance;

            if(enabled)
            {
                menuManager.ActivateMenu<CutsceneControlMenu>(true);
            }
            else if(menuManager.ActiveMenu is CutsceneControlMenu)
            {
                menuManager.DeactivateMenu();
            }

            menuManager.UseHardwareButtons = !enabled;
        }

        private void PlayCutscene(Cutscene cutscene)
        {
            SetCutsceneModeEnabled(true);

            // Kept so the skip button knows which cutscene to skip.
            activeCutscene = cutscene;

            cutscene.Play();
        }

        private void OnSpawnOpponentCutsceneCompleted(Cutscene cutscene)
        {
            // Leaving cutscene mode re-enables the opponents, which SpawnOpponent left disabled.
            SetCutsceneModeEnabled(false);

            WaveResult = new EndlessWaveResult();
            currentRespawnStationaryTime = 0f;
        }

        private void OnOpponentDestroyedCutscenedCompleted(Cutscene cutscene)
        {
            SetCutsceneModeEnabled(false);

            // Clean up wrecked cars
            for(int i=0; i<spawnedAI.Count; i++)
            {
                var ai = spawnedAI[i];
                // Every opponent is destroyed here, because the wave only ends once all of them
                // have broken.
                DestroyCar(ai.Car);
            }

            spawnedAI.Clear();

            // Restore Player health for next wave
            var playerDamage = PlayerCar.VehicleDamage;

            var maxHealth = playerDamage.MaxHealth;

            // Example: with a max health of 100 and the default 0.25, the player gains 25 health.
            playerDamage.Health += (PlayerHealthRestore * maxHealth);

            PlayerCar.VehicleDamage.RepairWheels();

            SpawnWave();
        }

        private DerbyCarAI SpawnOpponent()
        {
            var spawnTransform = SpawnPoints[1];
            return SpawnOpponent(spawnTransform);
        }

        private DerbyEndlessCarAI SpawnOpponent(Transform spawnPoint)
        {
            var aiManager = AIManager.Instance;
            var database = aiManager.DriverDatabase;

            // Copies the database list and removes the drivers already used in this wave, so
            // opponents in one wave get different profiles. The integer Random.Range excludes its
            // upper bound, so the index is always in range.
            var driverProfiles = new List<DriverProfile>(database.DriverProfiles);

            for(var i=0; i<spawnedAI.Count; i++)
            {
                var opponent = spawnedAI[i];
                driverProfiles.Remove(opponent.DriverProfile);
            }

            var randomIndex = Random.Range(0, driverProfiles.Count);
            var driverProfile = driverProfiles[randomIndex];

            var aiCar = SpawnAI(driverProfile, spawnPoint) as DerbyEndlessCarAI;

            // Set Difficulty
            var difficulty = StartingDifficulty + ((CurrentWave - 1) * DifficultyIncreasePerWave);
            // Example with the defaults: wave 1 gives 0.05 and wave 3 gives 0.05 + 2 × 0.05 =
            // 0.15.
            aiCar.SetDifficulty(difficulty);
            aiCar.SetupRelationships(); // Setup relationships AFTER difficulty "mods" were set.

            aiCar.enabled = false; // By default turn off. Cutscene will enable it.

            Debug.Log("Difficulty of " + aiCar.name + " set to " + difficulty);

            var aiInstance = aiCar.Car;

            // The name is built before the car is added to spawnedAI, which gives OpponentCar1,
            // OpponentCar2 and OpponentCar3.
            aiInstance.name = "OpponentCar" + (spawnedAI.Count + 1);

            // AI Car visual information

            var aiVisuals = aiInstance.VehicleVisuals;

            aiVisuals.SetRoofNumberPlateEnabled(true);
            aiVisuals.SetRoofNumberPlateText(CurrentWave.ToString());

            var aiDamage = aiInstance.VehicleDamage;
            // Example: wave 5 gives 0.3 + 4 × 0.05 = 0.5.
            var damageMultiplier = 0.3f + ((CurrentWave - 1) * 0.05f);
            aiDamage.AttackDamageMultiplier = damageMultiplier;

            spawnedAI.Add(aiCar);

            return aiCar;
        }

        private List<DerbyEndlessCarAI> SpawnWave()
        {
            spawnedAI = new List<DerbyEndlessCarAI>();

            // Opponents use SpawnPoints[1] to SpawnPoints[3], and SpawnPoints[0] is kept for
            // respawning the player. This needs at least four spawn points.
            int spawnCount = 3;

            for (int i = 0; i < spawnCount; i++)
            {
                SpawnOpponent(SpawnPoints[1 + i]);
            }

            // A second pass runs once all three opponents exist, because the call in SpawnOpponent
            // ran while the wave was still incomplete.
            for(var i=0; i<spawnedAI.Count; i++)
            {
                spawnedAI[i].SetupRelationships();
            }

            PlayCutscene(SpawnOpponentCutscene);

            return spawnedAI;
        }

        protected override void OnCarCollision(DamageInformation dmgInfo)
        {
            base.OnCarCollision(dmgInfo);

            if (dmgInfo.Inflicter == PlayerCar)
            {
                // Only hits made by the player that deal more than 1 damage score. Example: 3.46
                // damage scores RoundToInt(34.6) = 35.
                if (dmgInfo.Damage > 1f)
                {
                    var score = Mathf.RoundToInt(dmgInfo.Damage * scorePerDamage);

                    AddScore(score);

                    // This peak value feeds BestSmashScoreMultiplier.
                    if (dmgInfo.Damage > WaveResult.HighestSmashDamage)
                    {
                        WaveResult.HighestSmashDamage = dmgInfo.Damage;
                    }
                }
            }
        }

        public override void RespawnCar(AdvancedCarClass car)
        {
            if (car == PlayerCar)
            {
                // The player always respawns at the first spawn point.
                RespawnCar(car, SpawnPoints[0]);
            }
            else
                base.RespawnCar(car);
        }

        void AddScore(int score)
        {
            // The tracker keeps the running total across waves. WaveResult.Score keeps only this
            // wave's part, which the multipliers scale.
            scoreTracker.AddScore(score);
            WaveResult.Score += score;
        }
        
        [ContextMenu("Show wave result")]
        void ShowWaveResult()
        {
            var playerDamage = PlayerCar.VehicleDamage;
            WaveResult.WaveReached = currentWave;
            WaveResult.HealthLeftNormalized = Mathf.Clamp(playerDamage.Health / playerDamage.MaxHealth, 0f, 1f);

            

            for (int i = 0; i < scoreMultipliers.Count; i++)
            {
                var multiplier = scoreMultipliers[i];
                // Every multiplier reads the current wave's result before the values are combined.
                multiplier.Result = WaveResult;
            }

            var scoreNoMultipliers = WaveResult.Score;
            var scoreMultipliedFactor = WaveResult.Score * ScoreMultiplier.GetCombinedMultiplier(scoreMultipliers);
            var scoreMultipliedDifference = scoreMultipliedFactor - scoreNoMultipliers;

            var scoreBefore = scoreTracker.Score;
            var scoreFinal = Mathf.CeilToInt(scoreTracker.Score + scoreMultipliedDifference);

            scoreTracker.SetScore(scoreFinal, false);

            Debug.Log("Wave score without multipliers: " + scoreNoMultipliers);
            Debug.Log("Wave score with multipliers: " + scoreMultipliedFactor);
            Debug.Log("Difference (bonus score): " + scoreMultipliedDifference);
            Debug.Log("Highscore: " + scoreBefore + " > " + scoreFinal);

            var waveResultMenu = MenuManager.Instance.ActivateMenu<EndlessWaveResultMenu>(true);
            // scoreBefore is passed so the menu can show the total before the bonus.
            waveResultMenu.Show(scoreBefore, WaveResult, scoreMultipliers);
        }

        void OnWaveResultMenuClosed()
        {
            // The wave number goes up before the outro cutscene, so the next SpawnWave uses the
            // new number for difficulty, damage and the roof plate.
            CurrentWave++;
            PlayCutscene(OpponentDestroyedCutscene);
        }

        /// <summary>
        /// Does not call the base version. This override handles removal, rewards and wave
        /// completion itself.
        /// </summary>
        protected override void OnCarBroke(DamageInformation damageInformation)
        {
            // If Player was already wrecked while the AI crashes after an collision: Ignore
            if (HasFinished)
                return;

            brokenCar = damageInformation.Receiver as DerbyCar;

            RemoveCar(brokenCar);

            if (brokenCar == PlayerCar)
            {
                // AI threw the Player into a wall
                Finish();
                return;
            }

            // The wreck reward is given for every AI wreck, but the score bonus only when the
            // player caused it.
            AddCarWreckedReward(damageInformation);

            if (damageInformation.Inflicter != null)
                if (damageInformation.Inflicter == PlayerCar)
                    AddScore(scorePerCarWrecked);

            // The player's own break returned earlier, so a count of 1 means only the player's car
            // is left.
            if (remainingCars.Count == 1)
            {
                OnWaveCompleted();
            }
        }

        protected override void OpenGameOverMenu()
        {
            var waveResultMenu = MenuManager.Instance.GetMenu<EndlessWaveResultMenu>();

            // From now on, closing the result menu opens the game-over menu instead of starting
            // another wave.
            waveResultMenu.OnClosed -= OnWaveResultMenuClosed;
            waveResultMenu.OnClosed += OnWaveResultMenuClosedFinish;

            ShowWaveResult();
            
            var derbyMission = MissionManager.Mission as DerbyMission;

            if(derbyMission != null)
            {
                if(derbyMission.Leaderboard != null)
                {
                    var leaderboard = derbyMission.Leaderboard;
                    var gameServiceManager = GameServiceManager.Instance;
                    var gameService = gameServiceManager.GameService;

                    if(gameService != null && gameService.IsSignedIn)
                    {
                        // The submitted score is taken after ShowWaveResult has added the final
                        // wave's bonus.
                        var score = scoreTracker.Score;

                        Debug.Log("Submitting " + score + " score to leaderboard " + leaderboard.ToString());

                        gameService.SubmitScore(score, leaderboard);
                    }
                }
            }
        }

        void OnWaveResultMenuClosedFinish()
        {
            var gameoverMenu = MenuManager.Instance.ActivateMenu<EndlessGameOverMenu>(true);
            gameoverMenu.Fill(Rewards, CurrentWave, scoreTracker.Score);
        }

        void OnWaveCompleted()
        {
            if (HasFinished)
                return;

            // The player cannot be wrecked during the slow-motion. The result menu appears in the
            // callback after the slowdown.
            PlayerCar.VehicleDamage.IsInvincible = true;

            var cameraManager = CameraManager.Instance;
            var cameraIfac = cameraManager.CameraInterface;

            cameraIfac.SetTarget(brokenCar.COM);

            SlowDownTime(2f, 5f, () =>
            {
                ShowWaveResult();
            });
        }

        protected override void Finish()
        {
            base.Finish();

            // Unbinds the events of the cars still in play once the match has finished.
            for(var i=0; i< remainingCars.Count; i++)
            {
                UnbindCarEvents(remainingCars[i]);
            }
        }

        private void SetAIEnabled(bool enabled)
        {
            for(int i=0; i<spawnedAI.Count; i++)
            {
                spawnedAI[i].enabled = enabled;
            }
        }

        protected override void AttachAI(AdvancedCarClass car)
        {
            // Unlike the base version, this does not add to AICars, so the inherited StartGameMode
            // loop has nothing to set up. Opponents are tracked in spawnedAI instead.
            car.gameObject.AddComponent<DerbyEndlessCarAI>();
        }

        void SetPlayerCameraEnabled(bool enabled)
        {
            var cameraManager = CameraManager.Instance;
            var cameraIfac = cameraManager.CameraInterface;

            // The camera is aimed back at the player before it is re-enabled.
            if (enabled)
            {
                cameraIfac.SetTarget(PlayerCar.COM);
            }

            cameraIfac.SetEnabled(enabled);
        }

        protected override string GetKeyPrefix()
        {
            return "DERBY_ENDLESS";
        }

        void OnButtonSkipCutsceneClicked(AwesomeEngine.Gui.Components.GuiComponent sender)
        {
            activeCutscene.Skip();
        }

        void SetCurrentWave(int value)
        {
            currentWave = value;

            // Updates the in-world TextMesh when one was found, and always updates the HUD wave
            // text.
            if (TextWave != null)
            {
                TextWave.text = string.Format(TextWaveFormat, CurrentWave);
            }

            hudDerby.TextWave.text = currentWave.ToString();
        }
    }
}
