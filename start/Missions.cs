using System.Collections.Generic;
using System.Linq;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating;
using RenviRel.AI.Agents.Derby.Racing;
using RenviRel.AI.Profiles;
using RenviRel.Gameplay.GameModes.Derby;
using RenviRel.Gameplay.GameModes.Derby.Destruction;
using RenviRel.Gameplay.GameModes.Derby.MainMenu;
using RenviRel.Gameplay.GameModes.Derby.Racing;
using RenviRel.Gameplay.Missions;
using UnityEngine;

namespace DerbyStart
{
    /// <summary>
    /// The missions and what they are played with: the AI's drivers and racing settings, and each mission's game
    /// mode, a prefab holding its track (spawn points, and for a race its checkpoints, AI path and cameras).
    /// </summary>
    public static partial class Content
    {
        public static DriverDatabase Drivers;
        public static RaceCarAISettingsDatabase RaceSettings;
        /// <summary>The race behind the main menu.</summary>
        public static DerbyMission MenuMission;
        /// <summary>The career's groups of missions, in the order they unlock.</summary>
        public static DerbyMission[][] Career;
        /// <summary>Every mission played in an arena of its own (one scene per level name).</summary>
        public static List<DerbyMission> Arenas;

        public static void LoadMissions()
        {
            Load();
            if (Drivers != null) return;
            Drivers = ScriptableObject.CreateInstance<DriverDatabase>();
            Drivers.DriverProfiles = new List<DriverProfile>
            {
                Driver("Viper", 0, AggressivenessLevel.Aggressive, new UpgradeLevels { Engine = 1 }),
                Driver("Hammer", 1, AggressivenessLevel.Normal, new UpgradeLevels { Armor = 1 }),
                Driver("Rookie", 0, AggressivenessLevel.Mild, new UpgradeLevels()),
                Driver("Crusher", 1, AggressivenessLevel.Aggressive, new UpgradeLevels { Engine = 1, Armor = 1 }),
                Driver("Jinx", 0, AggressivenessLevel.Normal, new UpgradeLevels { Handling = 1 }),
            };

            RaceSettings = ScriptableObject.CreateInstance<RaceCarAISettingsDatabase>();
            RaceSettings.MinimumSettings = new RaceCarAISettings { EtaResponseTime = 9, BrakeAtAggro = 1000 };
            RaceSettings.MaximumSettings = new RaceCarAISettings { EtaResponseTime = 5, BrakeAtAggro = 1800 };

            MenuMission = Mission<DerbyRaceMenuGameMode>("MENU_RACE", "Main menu race", Scenes.MainMenu, 4, 0.5f);
            MenuMission.Laps = 3;
            Track((DerbyRaceMenuGameMode)MenuMission.GameMode, 60f);

            Career = new[]
            {
                new[] { Derby(1, "Dust Bowl", "DustBowl", 3, 100, 0.2f), Derby(2, "Scrapyard", "Scrapyard", 4, 250, 0.35f) },
                new[] { Derby(3, "Night Pit", "NightPit", 4, 500, 0.5f), Derby(4, "Crusher Ring", "CrusherRing", 5, 800, 0.7f) },
                new[] { Race(5, "Oval", "Oval", 3, 2, 300, 0.3f, 50f), Race(6, "Speedway", "Speedway", 4, 3, 600, 0.6f, 80f) },
            };
            Career[1][0].Conditions = DerbyMission.DayTime.Night;
            Arenas = new List<DerbyMission>(Career.SelectMany(group => group));
        }

        /// <summary>A destruction derby of the career.</summary>
        private static DerbyMission Derby(int number, string name, string levelName, int opponents, int entryFee, float difficulty)
        {
            DerbyMission mission = Mission<DestructionDerbyGameMode>("DERBY_" + number, name, levelName, opponents, difficulty);
            mission.Number = number;
            mission.EntryFee = entryFee;
            return mission;
        }

        private static DriverProfile Driver(string name, int car, AggressivenessLevel aggressiveness, UpgradeLevels levels)
        {
            DriverProfile driver = Placeholders.Prefab<DriverProfile>(name);
            driver.Name = name;
            driver.CarPrefab = Cars.Cars[car];
            driver.Aggressiveness = aggressiveness;
            driver.Levels = levels;
            return driver;
        }

        /// <summary>A mission and its game mode (a prefab of T), with a spawn point for the player and each opponent.</summary>
        private static DerbyMission Mission<T>(string id, string name, string levelName, int opponents, float difficulty) where T : DerbyGameMode
        {
            DerbyMission mission = ScriptableObject.CreateInstance<DerbyMission>();
            mission.name = mission.ID = id;
            mission.Name = name;
            mission.LevelName = levelName;
            mission.Opponents = opponents;
            mission.AIDifficulty = difficulty;
            mission.LevelMinimapImage = Sprite.Create(new Texture2D(256, 256), new Rect(0f, 0f, 256f, 256f), new Vector2(0.5f, 0.5f));
            T mode = Placeholders.Prefab<T>(typeof(T).Name);
            mode.CollisionFeedbackSettings.Settings = new List<CollisionFeedbackSettings.CollisionFeedbackSetting>
            {
                Feedback("Front", "Head-on"), Feedback("Rear", "Rear hit"), Feedback("Left", "Side hit"), Feedback("Right", "Side hit"),
            };
            mission.GameMode = mode;
            mode.SpawnPoints = new Transform[opponents + 1];
            for (int i = 0; i < mode.SpawnPoints.Length; i++)
            {
                // In a ring around the middle, facing it
                float angle = 360f * i / mode.SpawnPoints.Length;
                Transform point = Placeholders.NewObject("SpawnPoint" + (i + 1), mode.transform, true).transform;
                point.rotation = Quaternion.Euler(0f, angle + 180f, 0f);
                point.position = Quaternion.Euler(0f, angle, 0f) * Vector3.forward * 30f;
                mode.SpawnPoints[i] = point;
            }
            return mission;
        }

        private static CollisionFeedbackSettings.CollisionFeedbackSetting Feedback(string collider, string screenName)
        {
            return new CollisionFeedbackSettings.CollisionFeedbackSetting { ColliderName = collider, ScreenName = screenName };
        }

        /// <summary>
        /// A round track of that radius, driven counterclockwise: the spawn points on a grid behind the start, eight
        /// AI path nodes around it, a checkpoint at every second node (the last one at the start closes a lap), and
        /// a static, a following and an in-car camera.
        /// </summary>
        private static void Track(DerbyRaceGameMode mode, float radius)
        {
            for (int i = 0; i < mode.SpawnPoints.Length; i++)
            {
                mode.SpawnPoints[i].position = new Vector3(radius + (i % 2 == 0 ? -3f : 3f), 0f, -10f - 8f * (i / 2));
                mode.SpawnPoints[i].rotation = Quaternion.identity;
            }
            for (int i = 1; i <= 8; i++)
            {
                Vector3 position = Quaternion.Euler(0f, -45f * i, 0f) * Vector3.right * radius;
                Placeholders.NewObject("Node" + i, mode.Path.transform, true).transform.position = position;
                if (i % 2 == 1) continue;
                Checkpoint checkpoint = Placeholders.NewObject("Checkpoint" + i / 2, mode.CheckpointsRoot, true).AddComponent<Checkpoint>();
                checkpoint.transform.position = position;
                checkpoint.transform.rotation = Quaternion.Euler(0f, -45f * i, 0f);
                checkpoint.GetComponent<BoxCollider>().size = new Vector3(20f, 5f, 2f);
            }
            if (!(mode is DerbyRaceMenuGameMode)) return;

            Transform cameras = ((DerbyRaceMenuGameMode)mode).CamerasRoot;
            CinematicCamera overview = Cinematic("CameraOverview", cameras, CinematicCamera.CinematicCameraType.Static, new Vector3(0f, 40f, -radius * 2f));
            overview.transform.rotation = Quaternion.LookRotation(-overview.transform.position);
            Cinematic("CameraTrackside", cameras, CinematicCamera.CinematicCameraType.LookAt, new Vector3(radius + 15f, 3f, 30f));
            Cinematic("CameraInCar", cameras, CinematicCamera.CinematicCameraType.FirstPerson, Vector3.zero);
        }

        private static CinematicCamera Cinematic(string name, Transform parent, CinematicCamera.CinematicCameraType type, Vector3 position)
        {
            CinematicCamera camera = Placeholders.NewObject(name, parent, true).AddComponent<CinematicCamera>();
            camera.CameraType = type;
            camera.transform.position = position;
            return camera;
        }
    }
}
