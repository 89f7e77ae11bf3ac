/*
 * Runs a lap race. Awake spawns cars, creates a CarRaceInfo for each spawned car and subscribes to
 * every Checkpoint under CheckpointsRoot, whose hierarchy order sets the lap order. A checkpoint
 * event moves a car on only when it hits its expected checkpoint; the last one wraps to 0 and
 * counts a lap, and after mission.Laps laps the car is ranked as finished. Every half second, each
 * car's distance to its next checkpoint becomes a fractional progress value, the infos are sorted
 * and the player's place goes to the HUD. A player wreck or player finish ends the mode, and the
 * player's car then gets a racing AI.
 */
using System.Collections.Generic;
using UnityEngine;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Gui.Hud;
using AwesomeEngine.Gui.Menu;
using AwesomeEngine.Props.Vehicles.BaseVehicle.Components;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using RenviRel.AI.Agents.Derby;
using RenviRel.AI.Pathing;
using RenviRel.Gameplay.Missions;
using RenviRel.Gui.Hud.Parts;
using RenviRel.World;
using System;
using AwesomeEngine.Gameplay.Mission;
using RenviRel.AI.Agents.Derby.Racing;
using AwesomeEngine.Audio;
using RenviRel.Cars.DerbyCar;


namespace RenviRel.Gameplay.GameModes.Derby.Racing
{
    public class DerbyRaceGameMode : DerbyGameMode
    {
        /// <summary>
        /// Standings are recomputed at most every 0.5 s of fixed time, not on every step.
        /// </summary>
        private const float positionUpdateInterval = .5f;

        public Path Path;
        public Transform CheckpointsRoot;

        private Checkpoint[] checkpoints;

        private Dictionary<AdvancedCar, CarRaceInfo> raceInfosByCar;
        private List<CarRaceInfo> raceInfos;
        private List<AdvancedCar> brokenCars = new List<AdvancedCar>();

        /// <summary>
        /// Entry i is the distance from checkpoint i-1 to checkpoint i, with entry 0 measured from
        /// the last checkpoint; it is the span a car covers to reach checkpoint i.
        /// </summary>
        private float[] checkpointDistances;
        private float currentPositionUpdateInterval;

        private bool showingPlayerLapTime;
        protected override void AwakeGameMode()
        {
            base.AwakeGameMode();

            // Cars must exist before the loop below builds race infos from SpawnedCars, and
            // subclasses override SpawnCars to choose which cars appear.
            SpawnCars();

            hudDerby.SetDisplayMode(RenviRel.Gui.Hud.Parts.DerbyHudPart.DisplayMode.Race);
            hudDerby.Lap = 1;
            hudDerby.TotalLaps = this.mission.Laps;

            raceInfosByCar = new Dictionary<AdvancedCar, CarRaceInfo>();
            raceInfos = new List<CarRaceInfo>();

            foreach (AdvancedCar car in this.SpawnedCars)
            {
                var raceInfo = new CarRaceInfo(car);
                raceInfosByCar[car] = raceInfo;
                raceInfos.Add(raceInfo);
            }
            
            ConfigureCheckpoints();
        }

        public override void StartGameMode()
        {
            base.StartGameMode();
            HudManager.Instance.SetHudEnabled(true);

            // Starting the accumulator at the interval makes the call below update positions right
            // away instead of after half a second.
            currentPositionUpdateInterval = positionUpdateInterval;
            UpdateCheckpointProgress();
        }

        private void FixedUpdate()
        {
            UpdateLapTimes();
            UpdateCheckpointProgress();

            if (showingPlayerLapTime)
            {
                var playerRaceInfo = raceInfosByCar[PlayerCar];
                hudDerby.SetLapTime(playerRaceInfo.CurrentLapTime);
            }
        }

        private void UpdateLapTimes()
        {
            // This is needed because sometimes this function gets called when
            // raceInfos was not initialized.
            if (raceInfos == null)
                return;

            for(int i = 0; i < raceInfos.Count; i++)
            {
                var raceInfo = raceInfos[i];
                // Every car's lap clock keeps running, including finished and wrecked cars, until
                // OnLapCompleted resets it.
                raceInfo.CurrentLapTime += Time.deltaTime;
            }
        }

        private void UpdateCheckpointProgress()
        {
            // This is needed because sometimes this function gets called when
            // raceInfos was not initialized.
            if (raceInfos == null)
                return;

            // The time is added inside the comparison, so skipped steps still count toward the
            // next update.
            if ((currentPositionUpdateInterval += Time.deltaTime) < positionUpdateInterval)
                return;

            currentPositionUpdateInterval = 0f;

            for (int i = 0; i < raceInfos.Count; i++)
            {
                var raceInfo = raceInfos[i];
                var checkpoint = raceInfo.Checkpoint;

                var targetCheckpoint = checkpoints[checkpoint];
                var targetCheckpointDistance = checkpointDistances[checkpoint];

                var distance = Vector3.Distance(raceInfo.Car.transform.position, targetCheckpoint.transform.position);
                // With a 100 m span and the car 25 m from its target, percentage = 1 - 25/100 =
                // 0.75; a car farther away than the span gets a negative value.
                var percentage = 1 - distance / targetCheckpointDistance;
                raceInfo.CheckpointProgressCurrent = percentage;
                // For example, lap 1 with 8 checkpoints, next index 3 and fraction 0.75 gives 8 +
                // 3 + 0.75 = 11.75; a higher value means further ahead.
                raceInfo.CheckpointProgress = (raceInfo.Lap * checkpoints.Length) + raceInfo.Checkpoint + percentage;
            }

            // Sort
            raceInfos.Sort();

            // Determine positions
            if (PlayerCar != null)
            {
                var playerRaceInfo = raceInfosByCar[PlayerCar];
                // FindIndex is zero-based, so adding 1 gives the place shown on the HUD, e.g.
                // index 0 shows 1.
                var playerRaceInfoIndex =
                    this.raceInfos.FindIndex(ri => ri == playerRaceInfo) + 1;
                
                this.hudDerby.TextRacePosition.text =
                    playerRaceInfoIndex.ToString();
            }
        }

        private void OnCarEnteredCheckpoint(AdvancedCar car, Checkpoint checkpoint)
        {
            var raceInfo = raceInfosByCar[car];
            var currentIndex = raceInfo.Checkpoint;
            // Only the car's expected checkpoint counts; entering any other one is ignored, so
            // checkpoints must be hit in order.
            var targetCheckpoint = checkpoints[currentIndex];

            if (checkpoint == targetCheckpoint)
            {
                // Check whether player even has entered the last lap checkpoint.
                // If so, show his lap time.
                if (car == this.PlayerCar && !showingPlayerLapTime && this.checkpoints.Length >= 2 &&
                    raceInfo.Checkpoint == this.checkpoints.Length - 2)
                {
                    // The flag limits the fade-in to once per lap; OnLapCompleted clears it.
                    showingPlayerLapTime = true;
                    hudDerby.FadeInLapTime(raceInfo.CurrentLapTime);
                }

                // Increment checkpoint to check for the next one.
                var isLast = (currentIndex == checkpoints.Length - 1);
                if(isLast)
                {
                    // The lap is counted before the index wraps back to 0.
                    OnLapCompleted(car);
                    raceInfo.Checkpoint = 0;
                }
                else
                {
                    raceInfo.Checkpoint = currentIndex + 1;
                }
            }
        }

        private void ConfigureCheckpoints()
        {
            // Hierarchy order under CheckpointsRoot is the driving order, and entering the last
            // child completes a lap.
            checkpoints = CheckpointsRoot.GetComponentsInChildren<Checkpoint>();
            checkpointDistances = new float[checkpoints.Length];

            for (int i = 0; i < checkpoints.Length; i++)
            {
                var checkpoint = checkpoints[i];
                checkpoint.OnCarEntered += OnCarEnteredCheckpoint;

                // Calculate the distance to the previous checkpoint
                var previousCheckpoint = i == 0 ? checkpoints[checkpoints.Length - 1] : checkpoints[i - 1];
                // With checkpoints A, B and C, entry 0 is C to A, entry 1 is A to B and entry 2 is
                // B to C.
                checkpointDistances[i] = Vector3.Distance(previousCheckpoint.transform.position, checkpoint.transform.position);
            }
        }
        
        public CarRaceInfo GetRaceInfo(AdvancedCar car)
        {
            CarRaceInfo raceInfo;
            // Returns null for cars this mode did not register, where the indexer used elsewhere
            // would throw.
            if (this.raceInfosByCar.TryGetValue(car, out raceInfo))
                return raceInfo;

            return null;
        }

        private void OnLapCompleted(AdvancedCar car)
        {
            var raceInfo = raceInfosByCar[car];
            raceInfo.Lap++;

            var lapTime = raceInfo.CurrentLapTime;
            raceInfo.LapTimes.Add(lapTime);
            raceInfo.CurrentLapTime = 0f;

            if (car == PlayerCar)
            {
                var currentLap = raceInfo.Lap;
                // raceInfo.Lap counts completed laps, so the HUD shows the lap now being driven,
                // e.g. 1 completed shows lap 2.
                hudDerby.Lap = currentLap + 1;
                hudDerby.FadeOutLapTime(lapTime);
                showingPlayerLapTime = false;
            }
            
            // Equality means this fires once, on the lap that reaches the mission's lap count.
            if (raceInfo.Lap == mission.Laps)
            {
                OnCarFinished(car);
            }
        }

        protected override void AttachAI(AdvancedCar car)
        {
            // Opponent AI follows the shared Path rather than the checkpoints.
            var ai = car.gameObject.AddComponent<DerbyRacingCarAI>();
            ai.Path = this.Path;
        }
        
        private void OnCarFinished(AdvancedCar car)
        {  
            // A car that is already ranked, or no longer in remainingCars after a wreck, is
            // ignored, so no car is ranked twice.
            if(this.Rankings.Contains(car) || !remainingCars.Contains(car))
            {
                Debug.LogWarning("Received OnCarFinished event for car " + car.name + " even though said car has already finished. Ignoring.");
                return;
            }

            RemoveCarFromRemaining(car);
            Rankings.Add(car);

            // Stop mode if the player has finished.
            if (car == PlayerCar)
            {
                Finish();
            }
        }

        protected override void Finish()
        {
            base.Finish();

            // Add AI
            var ai = PlayerCar.gameObject.AddComponent<DerbyRacingCarAI>();
            // The player's car gets the same kind of AI, on the same Path, as the opponents.
            ai.Path = this.Path;
        }        
        
        protected override void OnCarBroke(DamageInformation dmgInfo)
        {
            var car = dmgInfo.Receiver as AdvancedCar;

            // Don't do anything when the broken car was already added to the rankings.
            if (!remainingCars.Contains(car))
                return;

            // If player broke down, end game.
            base.OnCarBroke(dmgInfo);
            // brokenCars keeps wreck order, and the reversal below ranks the newest wreck above
            // the earlier ones.
            brokenCars.Add(car);
            
            if (car == this.PlayerCar)
            {
                if (this.GameOverCause == GameOverCause.None)
                    this.GameOverCause = GameOverCause.PlayerWrecked;

                // Cars still in remainingCars are ranked next, then wrecked cars newest first;
                // e.g. wrecks of A and then the player append the player before A.
                Rankings.AddRange(remainingCars);
                brokenCars.Reverse();
                Rankings.AddRange(brokenCars);
                remainingCars.Clear();

                Finish();
            }
        }

        /// <summary>
        /// The empty override turns off the base ranking pass, so Rankings is filled only by
        /// OnCarFinished and OnCarBroke.
        /// </summary>
        protected override void UpdateRankings()
        {
            // Rankings are updated on checkpoint basis
        }

        protected override string GetKeyPrefix()
        {
            return "DERBY_RACE";
        }

        protected override void OnCountdownFinished()
        {
            base.OnCountdownFinished();

            // Not sure why this should happen but otherwise not all cars start at 'lap' 1.
            for (int i = 0; i < this.raceInfos.Count; i++)
            {
                // UpdateLapTimes runs in FixedUpdate during the countdown as well, so every clock
                // is cleared here to start timing from the go signal.
                raceInfos[i].CurrentLapTime = 0f;
            }
        }

        public override void RespawnCar(AdvancedCar car)
        {
            var raceInfo = GetRaceInfo(car);
            if (raceInfo == null)
            {
                Debug.LogWarning(string.Format("Can't respawn car \"{0}\" because no race info for said car could be found.", car.name));
                return;
            }

            // Find the previous checkpoint.
            var currentCheckpointIndex = raceInfo.Checkpoint;
            // A car is respawned at the last checkpoint it passed; next index 0 maps to the final
            // checkpoint, e.g. index 0 of 8 gives checkpoint 7.
            var previousCheckpointIndex = (currentCheckpointIndex == 0) ?
                checkpoints.Length - 1 :
                currentCheckpointIndex - 1;

            var checkpoint = checkpoints[previousCheckpointIndex];
            var position = checkpoint.transform.position;
            var rotation = checkpoint.transform.rotation;

            // The race info is left unchanged, so the car still has to reach the same target
            // checkpoint.
            RespawnCar(car, position, rotation);
        }

        [ContextMenu("Force finish player")]
        void DeveloperForcePlayerFinish()
        {
            // Ranks the player and ends the mode at once, without laps being completed.
            OnCarFinished(PlayerCar);
        }
    }
}
