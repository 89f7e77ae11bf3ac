/*
 * Runs the shared derby match flow: it spawns bot cars and the player, runs an optional countdown,
 * watches cars for flipping, falling out of the world or standing still, and pays out rewards when
 * the match finishes. Each car is tracked in SpawnedCars and remainingCars and has its damage
 * events bound. Collisions and wrecks then feed the Rewards struct and the HUD, and they drop
 * wrecked cars from remainingCars. Finish ranks the cars through the subclass's UpdateRankings
 * before computing rank rewards, then saves money and XP to the profile and opens the game-over
 * menus. Per-frame work happens in UpdateGameMode, which refreshes the player HUD, handles
 * respawning and caches an ad once after a delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AwesomeEngine.Camera;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.Mission;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Hud;
using AwesomeEngine.Gui.Menu;
using AwesomeEngine.Props.Vehicles.BaseVehicle.Components;
using AwesomeEngine.Props.Vehicles.Cars;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating;
using AwesomeEngine.Props.Vehicles.Cars.BaseCar;
using RenviRel.AI;
using RenviRel.AI.Agents.Derby.Base;
using RenviRel.AI.Profiles;
using RenviRel.Ads;
using RenviRel.Cars.DerbyCar;
using RenviRel.Cars.DerbyCar.Components;
using RenviRel.Gameplay.Missions;
using RenviRel.Gui.Hud.Components;
using RenviRel.Gui.Hud.Parts;
using RenviRel.Gui.Menus;
using RenviRel.Management;
using RenviRel.Management.CarManagement;
using RenviRel.Management.Statistics;
using UnityEngine;

namespace RenviRel.Gameplay.GameModes.Derby
{
    /// <summary>
    /// Abstract class that handles shared functionality for GameModes like Deathmatch and IceMatch.
    /// </summary>
    public abstract class DerbyGameMode : OcGameMode
    {
        /// <summary>
        /// Any spawned car whose world Y falls below this height is teleported back to a random
        /// spawn point on the next update.
        /// </summary>
        private const float carRespawnWhenUnderY = -100f;
        /// <summary>
        /// Seconds the player car must stay flipped before the UpdateCarFlipped coroutine rights
        /// it.
        /// </summary>
        private const float respawnAutoFlipDelay = 2f;
        /// <summary>
        /// Seconds the player car must be nearly still before the manual respawn button may appear.
        /// </summary>
        private const float respawnStationaryTime = 4f;

        /// <summary>
        /// Maps the box-collider section that was hit to the name shown in collision feedback
        /// messages.
        /// </summary>
        public CollisionFeedbackSettings CollisionFeedbackSettings;
        /// <summary>
        /// When false, AwakeGameMode replaces BotCarCount with the mission's opponent count.
        /// </summary>
        public bool OverrideBotCount;

        /// <summary>
        /// Gets all spawned derby cars, including the player.
        /// </summary>
        public List<AdvancedCar> SpawnedCars { get; private set; }

        /// <summary>
        /// Gets all cars remaining in the derby, including the player.
        /// </summary>
        protected List<AdvancedCar> remainingCars { get; private set; }

        /// <summary>
        /// Gets or sets a Sorted list of the player and all bots, the winner being on index 0.
        /// </summary>
        public List<AdvancedCar> Rankings { get; protected set; }

        /// <summary>
        /// Gets whether the countdown has been started. This is set to true when StartCountdown is called.
        /// </summary>
        public bool IsCountdownStarted { get; private set; }

        /// <summary>
        /// Gets whether the countdown has finished. This is set to true when the OnCountdownFinished method is called.
        /// </summary>
        public bool IsCountdownFinished { get; protected set; }

        /// <summary>
        /// Gets or sets the cause of the current game over.
        /// </summary>
        public GameOverCause GameOverCause { get; protected set; }

        /// <summary>
        /// The DerbyHudPart object that displays derby-specific information, such as health bar.
        /// </summary>
        protected DerbyHudPart hudDerby;
        /// <summary>
        /// Handle of the running auto-flip coroutine. It is null while none is pending, so
        /// UpdateRespawning starts at most one coroutine at a time.
        /// </summary>
        private Coroutine carRespawnCoroutine;

        /// <summary>
        /// Must fill Rankings with the winner first. Finish calls it just before
        /// UpdatePlayerRewards, which reads the player's position from Rankings.
        /// </summary>
        protected abstract void UpdateRankings();

        /// <summary>
        /// The amount of bots to be spawned. Will be overridden by the DerbyMission if OverrideBotCount is false.
        /// </summary>
        public int BotCarCount = 5;

        /// <summary>
        /// Indicates whether the player car is automatically flipped when flipped over.
        /// </summary>
        public bool AutoFlipPlayerCar = true;

        /// <summary>
        /// Indicates whether respawning is allowed.
        /// </summary>
        protected bool isRespawningAllowed = true;

        /// <summary>
        /// Container struct that holds persistent player reward info between scenes.
        /// </summary>
        public struct PlayerRewards
        {
            /// <summary>
            /// Rank reward taken from the mission's RewardMoneyPerRank. It is added to the
            /// profile's dollars together with CrashMoney.
            /// </summary>
            public int CompletionMoney;
            /// <summary>
            /// Grows during the match by rounded collision damage the player deals and by a fixed
            /// amount per car the player wrecks.
            /// </summary>
            public int CrashMoney;
            public int XPGained;
            /// <summary>
            /// Set by the leveling-reward callback, which also adds the reward to VCGained and
            /// stores the new level.
            /// </summary>
            public bool ReceivedLevelUpReward;
            public int RewardLevel;
            public int NextRewardLevel;
            public int VCGained;

            public override string ToString()
            {
                // Only the money, XP and VC totals are printed. The level-up flag and the levels
                // are left out.
                return string.Format("[PlayerRewards] Rank money: {0}, crash money: {1}, XP: {2}, VC: {3}.",
                    CompletionMoney, CrashMoney, XPGained, VCGained);
            }
        }

        /// <summary>
        /// Kept as a mutable struct field so handlers can add to its members in place during the
        /// match.
        /// </summary>
        public PlayerRewards Rewards;

        /// <summary>
        /// The Mission of which this GameMode is a part.
        /// </summary>
        protected DerbyMission mission;

        /// <summary>
        /// Set in OnApplicationQuit so OnDestroy skips unsubscribing from the profile manager while
        /// the application is quitting.
        /// </summary>
        private bool isShuttingDown;

        public bool ShowDebugInfo;

        /// <summary>
        /// Gets whether the countdown is enabled (defaults to true).
        /// </summary>
        public bool UseCountdown = true;

        /// <summary>
        /// Seconds the player has been nearly stationary. It resets when the car moves, on a manual
        /// respawn and after an auto-flip.
        /// </summary>
        protected float currentRespawnStationaryTime;
        /// <summary>
        /// Time of the last manual respawn. The respawn button is hidden again until more than
        /// respawnInterval seconds have passed since then.
        /// </summary>
        private float lastRespawnTime;
        private bool showRespawnButton;
        /// <summary>
        /// Accumulates scaled delta time until it reaches adCacheDelay. After that one ad caching
        /// attempt is made.
        /// </summary>
        private float currentAdCacheDelay;
        protected float adCacheDelay = 5.0f;
        private bool adCached;

        protected override void AwakeGameMode()
        {
            base.AwakeGameMode();

            // Any later use of mission, such as the opponent count below, relies on the current
            // mission being a DerbyMission.
            mission = MissionManager.Mission as DerbyMission;

            if (!OverrideBotCount)
            {
                BotCarCount = mission.Opponents;
            }

            SpawnedCars = new List<AdvancedCar>();
            remainingCars = new List<AdvancedCar>();
            Rankings = new List<AdvancedCar>();
            // Both HUD parts are looked up once here and used for the rest of the match.
            hudDerby = HudManager.GetHudPart<DerbyHudPart>();
            hudCountdown = HudManager.GetHudPart<CountdownHudPart>();

            Minimap minimap = hudDerby.Minimap;
            if (minimap != null)
            {
                minimap.SetLevelImage(MissionManager.Mission.LevelMinimapImage);
            }

            // Subscribed here and unsubscribed in OnDestroy, so level-up rewards earned during the
            // match go into Rewards.
            var playerProfileManager = Manager<PlayerProfileManager>.Instance;
            playerProfileManager.OnPlayerLevelingRewardReceived += OnPlayerLevelingRewardReceived;

            // Make sure the player can respawn on game start
            lastRespawnTime = Time.time - respawnInterval;
        }

        /// <summary>
        /// Adds the level-up reward to VCGained rather than replacing it, so several level-ups in
        /// one match add up.
        /// </summary>
        private void OnPlayerLevelingRewardReceived(int reward, int newLevel)
        {
            Rewards.ReceivedLevelUpReward = true;
            Rewards.VCGained += reward;
            Rewards.RewardLevel = newLevel;
        }

        public override void StartGameMode()
        {
            base.StartGameMode();

            // Manual respawn requests come in through the car HUD's respawn button.
            if (hudCar != null)
            {
                hudCar.ButtonRespawn.OnClicked += OnButtonRespawnClicked;
            }

            // Called once before the countdown so the health, armor and nitro bars show real
            // values from the first frame.
            UpdatePlayerHud();

            if (hudCountdown != null)
            {
                // The countdown HUD is shown only when the countdown is used. When UseCountdown is
                // false, respawning is not held back by the countdown either.
                hudCountdown.gameObject.SetActive(UseCountdown);
            }

            if (UseCountdown)
            {
                StartCountdown();
            }
        }

        protected override void UpdateGameMode()
        {
            base.UpdateGameMode();

            // HUD refresh runs before respawn logic, so a change to showRespawnButton reaches the
            // button on the following frame.
            UpdatePlayerHud();
            UpdateRespawning();

            if (!adCached)
            {
                // Uses scaled time, so the 5 second default delay runs longer while time is slowed
                // down.
                currentAdCacheDelay += Time.deltaTime;

                if (currentAdCacheDelay >= adCacheDelay)
                {
                    // Marked done before the manager checks, so caching is tried once only, even
                    // when no ad manager or ad is available.
                    adCached = true;

                    AdManager am = Manager<AdManager>.Instance;
                    if (am != null && am.adInstGameOver != null && am.AdsEnabled)
                    {
                        Debug.Log("Caching ad...");
                        am.adInstGameOver.CacheAd();
                    }
                }
            }
        }

        /// <summary>
        /// Runs every frame. It does nothing before the countdown ends, when a countdown is used,
        /// and nothing after the match has finished.
        /// </summary>
        private void UpdateRespawning()
        {
            if ((UseCountdown && !IsCountdownFinished) || HasFinished)
            {
                return;
            }

            if (!isRespawningAllowed)
            {
                // Hides the respawn button while respawning is disallowed. The actual hiding
                // happens in UpdatePlayerHud.
                showRespawnButton = false;
                return;
            }

            if (AutoFlipPlayerCar && PlayerCar != null)
            {
                bool carFlipped = IsCarFlipped(PlayerCar);
                if (carRespawnCoroutine == null && carFlipped)
                {
                    // Started by name so that StopCoroutine with the same name below can cancel it
                    // if the car rights itself before the delay ends.
                    carRespawnCoroutine = StartCoroutine("UpdateCarFlipped");
                }
                else if (carRespawnCoroutine != null && !carFlipped)
                {
                    StopCoroutine("UpdateCarFlipped");
                    carRespawnCoroutine = null;
                }
            }

            // Respawn ANY cars that go out of bounds
            for (int i = 0; i < SpawnedCars.Count; i++)
            {
                AdvancedCar car = SpawnedCars[i];
                if (car.transform.position.y < carRespawnWhenUnderY)
                {
                    RespawnCar(car);
                }
            }

            // Player car specific
            if (PlayerCar != null)
            {
                Rigidbody playerRigidbody = PlayerCar.rigidbody;
                // A squared speed under 5 means a speed below about 2.24 units per second.
                bool playerStationary = (playerRigidbody.velocity.sqrMagnitude < 5);
                if (playerStationary)
                {
                    currentRespawnStationaryTime += Time.deltaTime;
                    // The button appears only after more than 4 seconds of standing still and more
                    // than respawnInterval seconds since the last manual respawn. Moving again
                    // resets the timer and hides the button.
                    if (currentRespawnStationaryTime > respawnStationaryTime)
                    {
                        if (Time.time - lastRespawnTime > respawnInterval)
                        {
                            showRespawnButton = true;
                        }
                    }
                }
                else
                {
                    currentRespawnStationaryTime = 0;
                    showRespawnButton = false;
                }
            }
        }

        /// <summary>
        /// Picks a random spawn point. Random.Range with integers excludes its upper bound, so
        /// every index from 0 to Length-1 can be chosen. Spawn points already used by other cars
        /// are not excluded.
        /// </summary>
        public virtual void RespawnCar(AdvancedCar car)
        {
            if (SpawnPoints.Length == 0)
            {
                Debug.LogWarning(string.Format(
                    "Can't respawn car \"{0}\" because no spawn points could be found.",
                    car.name));
                return;
            }
            Transform spawnPoint = SpawnPoints[UnityEngine.Random.Range(0, SpawnPoints.Length)];
            RespawnCar(car, spawnPoint);
        }

        public void RespawnCar(AdvancedCar car, Transform spawnPoint)
        {
            RespawnCar(car, spawnPoint.position, spawnPoint.rotation);
        }

        public void RespawnCar(AdvancedCar car, Vector3 position, Quaternion rotation)
        {
            // The car is placed one unit up, right and forward in world axes from the spawn point,
            // for example a point at (10, 0, 5) gives (11, 1, 6).
            car.transform.position = position + Vector3.one;
            car.transform.rotation = rotation;

            // Velocity and spin are cleared so the car does not keep its momentum from before the
            // teleport.
            car.rigidbody.velocity = Vector3.zero;
            car.rigidbody.angularVelocity = Vector3.zero;
        }

        /// <summary>
        /// Resets the stationary timer and the button, and records the respawn time so the button
        /// stays hidden for at least respawnInterval seconds.
        /// </summary>
        private void OnButtonRespawnClicked(GuiComponent sender)
        {
            currentRespawnStationaryTime = 0;
            showRespawnButton = false;

            lastRespawnTime = Time.time;

            RespawnCar(PlayerCar);
        }

        /// <summary>
        /// A car counts as flipped when both its speed and its spin are below 1 and at least one
        /// unbroken wheel has no ground contact. Broken wheels are skipped, so a car whose wheels
        /// are all broken is never reported as flipped.
        /// </summary>
        private bool IsCarFlipped(AdvancedCar car)
        {
            Vector3 velocity = car.rigidbody.velocity;
            Vector3 angularVelocity = car.rigidbody.angularVelocity;
            bool stationary = (velocity.magnitude < 1f && angularVelocity.magnitude < 1f);

            bool wheelsHaveGround = true;
            for (int i = 0; i < car.WheelData.Count; i++)
            {
                WheelData wheelData = car.WheelData[i];
                WheelHit hit;
                if (!wheelData.IsBroken && (!wheelData.Collider.GetGroundHit(out hit)))
                {
                    wheelsHaveGround = false;
                    break;
                }
            }

            return (stationary && !wheelsHaveGround);
        }

        /// <summary>
        /// Waits respawnAutoFlipDelay scaled seconds, rights the player car, and clears the handle
        /// so a later flip can start a new coroutine.
        /// </summary>
        private IEnumerator UpdateCarFlipped()
        {
            yield return new WaitForSeconds(respawnAutoFlipDelay);
            FlipCar(PlayerCar);
            currentRespawnStationaryTime = 0;
            carRespawnCoroutine = null;
        }

        /// <summary>
        /// Lifts the car 2 units and moves it 2 units backward along its flat heading, then sets
        /// the roll to zero while keeping pitch and yaw. A car facing +Z at (0, 0, 0) ends at (0,
        /// 2, -2). Velocity is not cleared.
        /// </summary>
        private void FlipCar(Car car)
        {
            Vector3 position = car.transform.position + Vector3.up * 2f;
            Vector3 forward = -car.transform.forward;
            forward.y = 0;
            forward.Normalize();
            position += forward * 2f;
            Vector3 euler = car.transform.rotation.eulerAngles;
            euler.z = 0;
            Quaternion rotation = Quaternion.Euler(euler);
            car.transform.position = position;
            car.transform.rotation = rotation;
        }

        /// <summary>
        /// Duplicate adds are ignored with a warning, so a car's damage events are never bound
        /// twice.
        /// </summary>
        protected virtual void AddCar(AdvancedCar car)
        {
            if (SpawnedCars.Contains(car))
            {
                Debug.LogWarning("Not adding car \"" + car.name + "\" because it has already been added.");
                return;
            }
            SpawnedCars.Add(car);
            remainingCars.Add(car);
            BindCarEvents(car);
        }

        /// <summary>
        /// Removes a car from tracking and unbinds its events once. The call to
        /// RemoveCarFromRemaining passes false so the events are not unbound a second time.
        /// </summary>
        protected virtual void RemoveCar(AdvancedCar car)
        {
            if (!SpawnedCars.Contains(car))
            {
                Debug.LogWarning("Can't remove car \"" + car.name + "\" because it has already been removed.");
                return;
            }
            SpawnedCars.Remove(car);
            if (remainingCars.Contains(car))
            {
                RemoveCarFromRemaining(car, false);
            }
            UnbindCarEvents(car);
        }

        /// <summary>
        /// Completely destroys a spawned car.
        /// </summary>
        protected virtual void DestroyCar(AdvancedCar car)
        {
            // Safe to call on a car that was already removed from SpawnedCars: the HUD is still
            // unregistered and the GameObject is still destroyed.
            if (SpawnedCars.Contains(car))
            {
                RemoveCar(car);
            }
            UnregisterCarFromMinimap(car);
            DerbyCarAI ai = car.GetComponent<DerbyCarAI>();
            // Only cars with a DerbyCarAI were registered to the health indicator in SpawnAI, so
            // only those are unregistered here.
            if (ai != null)
            {
                UnregisterCarFromHealthIndicator(ai);
            }
            Destroy(car.gameObject);
        }

        /// <summary>
        /// Used when a car is wrecked. It also unbinds the car's damage events, so a wrecked car
        /// sends no further collision or wreck callbacks to this mode.
        /// </summary>
        protected virtual void RemoveCarFromRemaining(AdvancedCar car)
        {
            RemoveCarFromRemaining(car, true);
        }

        protected virtual void RemoveCarFromRemaining(AdvancedCar car, bool unbindEvents)
        {
            if (!remainingCars.Contains(car))
            {
                Debug.LogWarning("Unable to remove car \"" + car.name + "\" from the remaining cars collection " +
                                 "because it does not exist in the remaining cars collection.");
                return;
            }
            remainingCars.Remove(car);
            if (unbindEvents)
                UnbindCarEvents(car);
        }

        /// <summary>
        /// Resets all wheel boosters upon force finishing the GameMode.
        /// </summary>
        [ContextMenu("Force finish")]
        protected override void Finish()
        {
            // Guards against paying rewards and saving twice, since this can also be run from the
            // context menu.
            if (HasFinished)
                return;

            base.Finish();

            // Stored wheel boosts are cleared and saved, so they do not carry over from this
            // match.
            GarageManager gm = Manager<GarageManager>.Instance;
            CarBoostStorage cbs = gm.BoostStorage;
            cbs.Clear();
            cbs.SaveToPlayerPrefs();

            // Rankings must be updated before UpdatePlayerRewards, which reads the player's
            // position from them.
            UpdateRankings();
            UpdatePlayerRewards();

            // Save mission progress
            Manager<MissionManager>.Instance.SaveMission();

            Debug.Log("Player reward:\n" + Rewards.ToString());
            
            // Save coin and XP information to PlayerProfile
            PlayerProfile profile = PlayerProfile.Instance;
            // Crash money earned during the match and the rank money are paid out together.
            profile.Dollars += Rewards.CrashMoney + Rewards.CompletionMoney;
            profile.XP += Rewards.XPGained;
            profile.Save();

            GameOverCauseMenu gocm = Manager<MenuManager>.Instance.GetMenu<GameOverCauseMenu>();
            // The end position menu opens only after the game-over cause menu is closed.
            gocm.OnClosed += OpenGameOverMenu;
            Manager<MenuManager>.Instance.ActivateMenu(gocm, true);
        }

        protected virtual void OpenGameOverMenu()
        {
            Manager<MenuManager>.Instance.ActivateMenu<EndPositionMenu>(true);
        }

        /// <summary>
        /// Updates the Rewards property for the player, based on their rank at the end of the match.
        /// </summary>
        protected virtual void UpdatePlayerRewards()
        {
            // FindPositionInRankings is 1-based and returns -1 when the player is not ranked. In
            // that case no rank reward or XP is set.
            int positionInRankings = FindPositionInRankings(PlayerCar);
            if (positionInRankings == -1)
                return;

            // Position 1 becomes rank 0. A player in third place gets rank 2 and reads
            // RewardMoneyPerRank[2].
            int rank = positionInRankings - 1; // Make index start at 0
            DerbyMission currentMission = MissionManager.Mission as DerbyMission;

            Sparrow sparrow = Sparrow.GetInstance();
            // Ranks 0 to 2, the top three places, register the mission number through FuseSDK, and
            // only when the Sparrow instance exists and its session has started.
            if (rank <= 2 && sparrow != null && sparrow.HasFuseSessionStarted)
            {
                Debug.Log("Registering mission completion with Fuse for mission nr. " + currentMission.Number + ".");
                FuseSDK.RegisterLevel(currentMission.Number);
            }

            int[] RewardMoneyPerRank = currentMission.RewardMoneyPerRank;
            // Ranks beyond the end of the array get no completion money. For example, with a
            // 3-element array, rank 3 keeps the previous CompletionMoney value.
            if (rank <= RewardMoneyPerRank.Length - 1)
            {
                // Increment player coins by amount rewarded for rank
                Rewards.CompletionMoney = RewardMoneyPerRank[rank];
            }

            int[] XPRewardPerRank = currentMission.XPRewardPerRank;
            // Checked on its own, so the XP and money arrays may have different lengths.
            if (rank <= XPRewardPerRank.Length - 1)
            {
                Rewards.XPGained = XPRewardPerRank[rank];
            }
        }

        /// <summary>
        /// Finds the given car's position in the rankings.
        /// </summary>
        /// <param name="car">The car to search for in the Rankings list.</param>
        /// <returns>The 1-based position of the given car in the Rankings.
        /// Does not actually check if the car is participating or still exists in the game.
        /// Returns -1 if the car is not found.</returns>
        public int FindPositionInRankings(AdvancedCar car)
        {
            // Null rankings are treated like a car that is not found.
            if (Rankings == null)
            {
                return -1;
            }
            for (int i = 0; i < Rankings.Count; i++)
            {
                if (Rankings[i] == car)
                {
                    return i + 1;
                }
            }
            return -1;
        }

        public virtual void SpawnCars()
        {
            // At least two spawn points are needed, one for the player and one for a bot. With
            // fewer, the mode disables itself and spawns nothing.
            if (SpawnPoints.Length <= 1)
            {
                Debug.LogWarning("Not enough spawn points have been configured. A minimum of 2 spawn points is required for derby gameplay. Disabling GameMode.");
                enabled = false;
                return;
            }

            // The bot count is reduced to fit the spawn points minus one for the player. With 4
            // spawn points and 5 bots requested, 3 bots are spawned.
            if (BotCarCount + 1 > SpawnPoints.Length)
            {
                int botSpawns = SpawnPoints.Length - 1;
                Debug.LogWarning("Not enough spawn points are available to spawn " + BotCarCount + " bots and the player (found " + SpawnPoints.Length + " spawn points, required " + (BotCarCount + 1) + "). Spawning the player and " + botSpawns + " bots.");
                BotCarCount = botSpawns;
            }

            // Bots are spawned before the player.
            SpawnAICars();
            SpawnPlayer(true);
        }

        public void SpawnAICars()
        {
            // Any missing AI setup (manager, database or profiles) means no bots are spawned,
            // while the player is still spawned by SpawnCars.
            if (AIManager.Instance == null)
            {
                Debug.Log("AIManager not found. Unable to spawn bots.");
                return;
            }
            else if (AIManager.Instance.DriverDatabase == null)
            {
                Debug.Log("No DriverDatabase has been configured in AIManager. Unable to spawn bots.");
                return;
            }

            AIManager aiManager = AIManager.Instance;
            DriverDatabase driverDB = aiManager.DriverDatabase;
            List<DriverProfile> drivers = driverDB.DriverProfiles;

            if (drivers.Count == 0)
            {
                Debug.LogWarning("No AI driver profiles found. Unable to spawn bots.");
                return;
            }

            // BotCarCount is reduced to the profile count, so later code sees the number of bots
            // actually spawned.
            if (BotCarCount > drivers.Count)
            {
                Debug.LogWarning("GameMode wants to spawn " + BotCarCount + " bots, but only " + drivers.Count + " AI driver profiles are available. Will only spawn " + drivers.Count + " bots.");
                BotCarCount = drivers.Count;
            }
            // Takes the first BotCarCount profiles in database order, one car per profile.
            for (int i = 0; i < drivers.Count && i < BotCarCount; i++)
            {
                DriverProfile profile = drivers[i];
                SpawnAI(profile);
            }
        }

        /// <summary>
        /// Spawns the car for the given AI driver profile.
        /// </summary>
        public virtual DerbyCarAI SpawnAI(DriverProfile profile)
        {
            // Each bot takes a spawn point from GetAndClaimFreeSpawnPoint.
            Transform spawnpoint = GetAndClaimFreeSpawnPoint();
            return SpawnAI(profile, spawnpoint);
        }

        /// <summary>
        /// Spawns the car for the given AI driver profile at the given spawn point.
        /// </summary>
        public virtual DerbyCarAI SpawnAI(DriverProfile profile, Transform spawnpoint)
        {
            // Spawn car
            AdvancedCar car = SpawnAICar(profile.CarPrefab, spawnpoint, profile.Levels);

            // Attach AI
            DerbyCarAI ai = car.GetComponent<DerbyCarAI>();
            // Without a DerbyCarAI the car stays spawned, tracked and on the minimap, but null is
            // returned and no profile, difficulty or health indicator is set.
            if (ai != null)
            {
                ai.SetDriverProfile(profile);
            }
            else
            {
                Debug.LogWarning("Spawned an AI car that does not have an AI script. Please make sure SpawnAI is overridden in gamemode \"" + name + "\".");
                return ai;
            }

            DerbyMission currentMission = MissionManager.Mission as DerbyMission;
            Debug.Log("Setting difficulty of " + ai.name + " to " + currentMission.AIDifficulty);
            // Every bot gets the same difficulty, taken from the current mission.
            ai.SetDifficulty(currentMission.AIDifficulty);
            RegisterCarToHealthIndicator(ai);

            return ai;
        }

        /// <summary>
        /// Spawns a new AI car for derby.
        /// </summary>
        protected virtual AdvancedCar SpawnAICar(AdvancedCar prefab, Transform spawnpoint, UpgradeLevels upgradeLevels)
        {
            // The upgrade levels come from the driver profile, so each bot spawns with that
            // profile's upgrades.
            AdvancedCar car = Manager<GarageManager>.Instance.SpawnCar(prefab, spawnpoint, upgradeLevels);

            // The car is tracked and its events are bound before AttachAI, so subclasses see a car
            // that is already registered.
            AddCar(car);
            RegisterCarToMinimap(car);
            AttachAI(car);

            return car;
        }

        /// <summary>
        /// Attaches the relevant AI to the given car. Called after the AdvancedCar is spawned.
        /// </summary>
        protected virtual void AttachAI(AdvancedCar car)
        {

        }

        /// <summary>
        /// Spawns the player car using the corresponding function of the base class and afterwards registers the returned
        /// car to the <see cref="DerbyHudPart.Minimap"/> to show the player marker.
        /// </summary>
        protected override AdvancedCar SpawnPlayerCar()
        {
            // The cast expects the player car to be a DerbyCar. AddCar binds the wheel-broken
            // handler only if PlayerCar already refers to this car at this point.
            DerbyCar car = base.SpawnPlayerCar() as DerbyCar;
            car.name = "Player";
            AddCar(car);
            // The nitro bar is shown only for cars that have nitro.
            hudCar.NitroRoot.gameObject.SetActive(PlayerCar.HasNitro);
            Minimap minimap = hudDerby.Minimap;
            if (minimap != null)
            {
                minimap.SetPlayerCar(PlayerCar);
            }

            return car;
        }

        /// <summary>
        /// Registers the given car to the <see cref="DerbyHudPart.Minimap"/>.
        /// </summary>
        /// <param name="car">The car to register on the Minimap.</param>
        protected void RegisterCarToMinimap(AdvancedCar car)
        {
            // No null check here, unlike in AwakeGameMode and SpawnPlayerCar, so this needs
            // hudDerby.Minimap to be present.
            hudDerby.Minimap.RegisterCar(car);
        }

        /// <summary>
        /// Unregisters the given car from the <see cref="DerbyHudPart.Minimap"/>.
        /// </summary>
        /// <param name="car">The car to unregister on the Minimap.</param>
        protected void UnregisterCarFromMinimap(AdvancedCar car)
        {
            hudDerby.Minimap.UnregisterCar(car);
        }

        /// <summary>
        /// Registers the given car to the <see cref="DerbyHudPart.CarHealthIndicator"/>.
        /// </summary>
        /// <param name="carAI">The corresponding DerbyCarAI script.</param>
        protected void RegisterCarToHealthIndicator(DerbyCarAI carAI)
        {
            hudDerby.CarHealthIndicator.RegisterCar(carAI);
        }

        /// <summary>
        /// Unregisters the given car from the <see cref="DerbyHudPart.CarHealthIndicator"/>.
        /// </summary>
        /// <param name="carAI">The corresponding DerbyCarAI script.</param>
        protected void UnregisterCarFromHealthIndicator(DerbyCarAI carAI)
        {
            hudDerby.CarHealthIndicator.UnregisterCar(carAI);
        }

        /// <summary>
        /// Compared with the current health in UpdatePlayerHud. Its start value of -1 differs from
        /// any real health, so the first update writes the health text and bars.
        /// </summary>
        private float prevPlayerHealth = -1f;
        /// <summary>
        /// Ten second cooldown after a manual respawn. AwakeGameMode also uses it to set
        /// lastRespawnTime back by one interval, so the button can show soon after the start.
        /// </summary>
        private float respawnInterval = 10f;

        /// <summary>
        /// Updates the HUD to reflect player car health, armor, etc.
        /// </summary>
        private void UpdatePlayerHud()
        {
            if (PlayerCar == null)
            {
                return;
            }

            DerbyCarDamage dcd = PlayerCar.VehicleDamage;

            // Fractions for the bar progress. Armor falls back to 0 when MaxArmor is 0, to avoid
            // dividing by zero.
            float healthBarWidth = dcd.Health / dcd.MaxHealth;
            float armorBarWidth = dcd.MaxArmor > 0f ? dcd.Armor / dcd.MaxArmor : 0f;

            // Health text and both bars are written only when health differs from
            // prevPlayerHealth. The armor bar is updated only on this path.
            if (dcd.Health != prevPlayerHealth)
            {
                hudDerby.HealthText.text = Mathf.RoundToInt(dcd.Health).ToString();
                hudDerby.HealthBar.Progress = healthBarWidth;
                hudDerby.ArmorBar.Progress = armorBarWidth;
            }

            if (PlayerCar.HasNitro)
            {
                // Shows the nitro that is left. With NitroTime 3 and MaxNitroTime 12, progress is
                // 1 - 0.25 = 0.75, clamped to the range 0 to 1.
                float progress = Mathf.Clamp(1f - (PlayerCar.NitroTime / PlayerCar.NitroBoost.MaxNitroTime), 0f, 1f);
                hudCar.SetNitroBarProgress(progress);
            }

            // Update respawn button
            if (showRespawnButton != hudCar.IsRespawnButtonEnabled)
            {
                hudCar.SetRespawnButtonEnabled(showRespawnButton);
            }
        }

        public void SwitchCamera()
        {
            CameraManager cm = Manager<CameraManager>.Instance;
            var camInterface = cm.CameraInterface;
            // First person switches to third person. Any other camera type switches to first
            // person.
            CameraType newType = (camInterface.CameraType == CameraType.FirstPerson ? CameraType.ThirdPerson : CameraType.FirstPerson);
            camInterface.SetCameraByType(newType);
        }

        /// <summary>
        /// Enables or disables the scripts that control each car.
        /// </summary>
        public void SetCarsEnabled(bool enabled)
        {
            // Toggles AI scripts on and off. BrakeInput is set to 1 in both cases, so cars start
            // braked when they are enabled and must release the brake through their own input.
            foreach (AdvancedCar car in SpawnedCars)
            {
                // If fresh from a respawn, we may not have enabled the AI yet
                DerbyCarAI ai = car.GetComponent<DerbyCarAI>();
                if (ai)
                {
                    ai.enabled = enabled;
                }
                car.BrakeInput = 1f;
            }

            // The player is controlled through MainPlayer's input flag rather than an AI script.
            WorldManager wm = Manager<WorldManager>.Instance;
            if (wm.MainPlayer != null)
            {
                wm.MainPlayer.ProcessInput = enabled;
            }
        }

        private void OnDestroy()
        {
            // OnApplicationQuit runs before objects are destroyed on quit, so this skips reaching
            // the profile manager during shutdown.
            if (isShuttingDown)
            {
                return;
            }

            var playerProfileManager = Manager<PlayerProfileManager>.Instance;
            playerProfileManager.OnPlayerLevelingRewardReceived -= OnPlayerLevelingRewardReceived;
        }

        private void OnApplicationQuit()
        {
            isShuttingDown = true;
        }

        /// <summary>
        /// Handles damage dealt between vehicles.
        /// </summary>
        protected virtual void OnCarCollision(DamageInformation dmgInfo)
        {
            // Only show car damage when player inflicted it
            if (dmgInfo.Inflicter == PlayerCar && dmgInfo.Damage > 5 && !dmgInfo.Receiver.VehicleDamage.IsBroken)
            {
                // Show how much damage you've inflicted on the enemy
                if (dmgInfo.BoxColliderSection != null)
                {
                    CollisionFeedbackDisplay cfd = hudDerby.CollisionFeedbackDisplay;
                    string screenName = CollisionFeedbackSettings.GetScreenName(dmgInfo.BoxColliderSection);
                    cfd.EnqueueMessage(screenName, Mathf.RoundToInt(dmgInfo.Damage), false);
                    // The rounded damage is also paid as crash money. A hit of 12.6 damage shows
                    // 13 and adds 13 to CrashMoney.
                    Rewards.CrashMoney += Mathf.RoundToInt(dmgInfo.Damage);
                }
            }
        }

        /// <summary>
        /// Empty hook, bound to every car's contact event, for subclasses to override.
        /// </summary>
        protected virtual void OnCarContact(DamageInformation dmgInfo)
        {
            
        }

        /// <summary>
        /// Handles a car being wrecked.
        /// </summary>
        protected virtual void OnCarBroke(DamageInformation dmgInfo)
        {
            // Only reward the player when they wrecked the car
            if (dmgInfo.Inflicter != null && dmgInfo.Inflicter == PlayerCar)
            {
                AddCarWreckedReward(dmgInfo);
            }
            AdvancedCar car = dmgInfo.Receiver as AdvancedCar;
            if (car != null)
            {
                RemoveCarFromRemaining(car);
            }
        }

        /// <summary>
        /// The amount of money for wrecking a car.
        /// </summary>
        protected int rewardCoinsWreckCar = 100;

        /// <summary>
        /// Rewards the player with coins for wrecking a car.
        /// </summary>
        protected void AddCarWreckedReward(DamageInformation dmgInfo)
        {
            Rewards.CrashMoney += rewardCoinsWreckCar;

            // The wrecked car needs a DerbyCarAI with a driver profile to supply the name shown in
            // the message.
            DerbyCarAI carAI = dmgInfo.Receiver.GetComponent<DerbyCarAI>();
            CollisionFeedbackDisplay cfd = hudDerby.CollisionFeedbackDisplay;
            cfd.EnqueueMessage(carAI.DriverProfile.Name, rewardCoinsWreckCar, true);
        }

        protected virtual void OnPlayerWheelBroken(WheelPart wheelPart, AdvancedCar owner)
        {
            // Ignores wheel breaks once the player car is already wrecked, so disqualification
            // cannot start twice through this path.
            if (PlayerCar == null || PlayerCar.VehicleDamage.IsBroken)
            {
                return;
            }

            // Losing the wheels at indices 2 and 3 counts as immobilized.
            if (PlayerCar.WheelData[2].IsBroken && PlayerCar.WheelData[3].IsBroken)
            {
                OnPlayerCarImmobilized();
            }
        }

        protected virtual void OnPlayerCarImmobilized()
        {
            Debug.Log("Player car immobilized, disqualifying.");
            // Sets the game-over cause, then sends the player through the wreck path. With no
            // inflicter no reward is paid, and the player is removed from remainingCars.
            GameOverCause = GameOverCause.PlayerRearWheelsGone;
            OnCarBroke(new DamageInformation { Receiver = PlayerCar });
        }

        /// <summary>
        /// Every tracked car gets collision, contact and wreck handlers. Only the player car also
        /// gets the wheel-broken handler.
        /// </summary>
        protected virtual void BindCarEvents(AdvancedCar car)
        {
            if (car == null)
            {
                return;
            }

            car.VehicleDamage.OnDamagedByVehicle += OnCarCollision;
            car.VehicleDamage.OnVehicleContact += OnCarContact;
            car.VehicleDamage.OnBroken += OnCarBroke;

            if (car == PlayerCar)
            {
                car.VehicleDamage.OnWheelBroken += OnPlayerWheelBroken;
            }
        }

        /// <summary>
        /// Mirrors BindCarEvents. The wheel handler is removed only if the car is still PlayerCar
        /// when this runs.
        /// </summary>
        protected virtual void UnbindCarEvents(AdvancedCar car)
        {
            if (car == null)
            {
                return;
            }

            car.VehicleDamage.OnDamagedByVehicle -= OnCarCollision;
            car.VehicleDamage.OnVehicleContact -= OnCarContact;
            car.VehicleDamage.OnBroken -= OnCarBroke;

            if (car == PlayerCar)
            {
                car.VehicleDamage.OnWheelBroken -= OnPlayerWheelBroken;
            }
        }

        /// <summary>
        /// Fetched in AwakeGameMode. UpdateCountdown and ShowCountdownGo use it without a null
        /// check.
        /// </summary>
        protected CountdownHudPart hudCountdown;

        /// <summary>
        /// Runs once. It freezes all cars and player input until OnCountdownFinished enables them
        /// again.
        /// </summary>
        protected virtual void StartCountdown()
        {
            if (IsCountdownStarted)
            {
                return;
            }

            IsCountdownStarted = true;
            SetCarsEnabled(false);

            StartCoroutine(UpdateCountdown());
        }

        protected IEnumerator UpdateCountdown()
        {
            // Let the player see the cars for a bit
            for (int i = 2; i >= 0; i--)
            {
                hudCountdown.ShowSpriteNumber(i + 1);

                yield return new WaitForSeconds(1f);
            }

            ShowCountdownGo();
            OnCountdownFinished();

            yield return new WaitForSeconds(1f);

            hudCountdown.gameObject.SetActive(false);
        }

        protected virtual void ShowCountdownGo()
        {
            hudCountdown.ShowSpriteGo();
        }

        /// <summary>
        /// Setting IsCountdownFinished lets UpdateRespawning start working.
        /// </summary>
        protected virtual void OnCountdownFinished()
        {
            IsCountdownFinished = true;
            SetCarsEnabled(true);
        }

        public void SlowDownTime(float duration, float changeSpeed)
        {
            SlowDownTime(duration, changeSpeed, null);
        }

        public void SlowDownTime(float duration, float changeSpeed, Action onSlowdownFinished)
        {
            // The target time scale is fixed at 0.3.
            StartCoroutine(UpdateTimeSlowDown(0.3f, duration, changeSpeed, onSlowdownFinished));
        }

        /// <summary>
        /// Eases Time.timeScale toward the target using unscaled delta time, holds it, runs the
        /// callback, then eases back and snaps to 1. With changeSpeed 5 and a 0.02 s frame, each
        /// step moves timeScale 10% of the way, from 1 to 0.93.
        /// </summary>
        private IEnumerator UpdateTimeSlowDown(float targetTimeScale, float stayDuration, float timeChangeSpeed, Action onSlowdownFinished)
        {
            // Stops once the scale is within 5% of the target, that is below 0.315 for a target of
            // 0.3, since the lerp never quite reaches it.
            while (Time.timeScale >= targetTimeScale * 1.05f)
            {
                yield return null;
                Time.timeScale = Mathf.Lerp(Time.timeScale, targetTimeScale, Time.unscaledDeltaTime * timeChangeSpeed);
            }

            // WaitForSeconds runs on scaled time, so the duration is multiplied by the target
            // scale. A duration of 2 waits 0.6 scaled seconds, about 2 real seconds at scale 0.3.
            yield return new WaitForSeconds(stayDuration * targetTimeScale);

            if (onSlowdownFinished != null)
            {
                onSlowdownFinished();
            }

            // Returns to about 0.98 before snapping to exactly 1, because the lerp only approaches
            // 1.
            while (Time.timeScale <= (1 - 0.02f))
            {
                yield return null;
                Time.timeScale = Mathf.Lerp(Time.timeScale, 1, Time.unscaledDeltaTime * timeChangeSpeed);
            }

            Time.timeScale = 1;
        }
    }
}
