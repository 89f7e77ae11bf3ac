using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AwesomeEngine.Core;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Gameplay.Mission;
using AwesomeEngine.Gui.Menu;
using AwesomeEngine.World;
using RenviRel.AI.Agents.City;
using RenviRel.Gameplay.GameModes.ChunkDefault;
using RenviRel.Gameplay.GameModes.Default;
using RenviRel.Gameplay.Missions;
using RenviRel.Gui.Hud.Parts;
using RenviRel.Gui.Menus;
using RenviRel.Management;
using RenviRel.World.Streaming;
using RenviRel.World.Streaming.Meta;
using RenviRel.World.Traffic;
using RenviRel.World.Traffic.Roads;
using UnityEngine;

namespace DerbyStart
{
    /// <summary>
    /// The quick game: a scene whose menus start on QuickGameMenu, the streamed city "TheCity" its missions are
    /// played in, and the city's chunk scenes (a straight road, a junction, a block), each 100 m square.
    /// </summary>
    public static partial class Scenes
    {
        public const string QuickGame = "QuickGame";
        public const string City = "TheCity";

        private static void AddCity()
        {
            Add(QuickGame, BuildQuickGame);
            Add(City, BuildCity);
            Add("Chunk0", () => BuildChunk(ChunkStraight));
            Add("Chunk1", () => BuildChunk(chunk => Placeholders.NewObject("Intersection", chunk, true).AddComponent<Intersection>()));
            Add("Chunk2", () => BuildChunk(chunk => Block(chunk, new Vector3(0f, 10f, 0f), new Vector3(60f, 20f, 60f))));
        }

        /// <summary>The boot scene's Sparrow, staying on this scene, with the quick game's menu and the core manager that loads the city.</summary>
        private static void BuildQuickGame()
        {
            BuildBoot();
            Sparrow.GetInstance().startScene = null;
            Root("AwesomeCore").AddComponent<AwesomeCore>();
            Gui();
            MenuManager menus = Root("Menus").AddComponent<MenuManager>();
            menus.StartMenu = Menu<QuickGameMenu>(menus, QuickGameMissions);
            Activate();
        }

        private static void QuickGameMissions(QuickGameMenu menu)
        {
            Content.LoadCity();
            menu.BankRobberClassicMission = Content.CityMission;
            menu.BankRobberEasyMission = Content.CityEasyMission;
        }

        /// <summary>The city: the core with the pause menu, the world, the chunk streaming of the city's layout, and its
        /// traffic. The HUD's camera button, which switches a derby's cameras, is not shown.</summary>
        private static void BuildCity()
        {
            OcMenuManager menus = Core();
            menus.StartMenu = null;
            PauseMenu(menus);
            roots.Find(r => r.name == "HudManager").GetComponentInChildren<DerbyHudPart>(true).ButtonSwitchCamera.gameObject.SetActive(false);
            World();
            ChunkStreamingManager streaming = Root("ChunkStreamingManager").AddComponent<ChunkStreamingManager>();
            streaming.LevelLayout = Content.CityLayout;
            streaming.ChunkMetadataDB = Content.CityChunks;
            Root("TrafficManager").AddComponent<CityTrafficManager>().SpawnJobPrefabs.Add(Content.CityTraffic);
            Activate();
        }

        /// <summary>A chunk scene: its root, the ground, and what the chunk holds.</summary>
        private static void BuildChunk(Action<Transform> content)
        {
            Transform chunk = Root("Chunk").transform;
            Block(chunk, new Vector3(0f, -0.05f, 0f), new Vector3(100f, 0.1f, 100f)).name = "Ground";
            content(chunk);
            chunk.gameObject.AddComponent<Chunk>();
            Activate();
        }

        private static GameObject Block(Transform chunk, Vector3 center, Vector3 size)
        {
            GameObject block = Placeholders.NewObject("Block", chunk, true);
            block.transform.localPosition = center;
            block.AddComponent<MeshRenderer>();
            block.AddComponent<BoxCollider>().size = size;
            return block;
        }

        /// <summary>A road along the chunk's z axis: a lane each way, on the right-hand side.</summary>
        private static void ChunkStraight(Transform chunk)
        {
            StraightRoad road = Placeholders.NewObject("Road", chunk, true).AddComponent<StraightRoad>();
            road.Lanes.Add(Lane(road, "LaneNorth", 3f, -50f, 50f));
            road.Lanes.Add(Lane(road, "LaneSouth", -3f, 50f, -50f));
        }

        private static Lane Lane(Road road, string name, float x, float fromZ, float toZ)
        {
            Lane lane = Placeholders.NewObject(name, road.transform, true).AddComponent<Lane>();
            foreach (float z in new[] { fromZ, toZ })
            {
                Transform node = Placeholders.NewObject("Node", lane.transform, true).transform;
                node.localPosition = new Vector3(x, 0f, z);
                node.localRotation = Quaternion.LookRotation(new Vector3(0f, 0f, toZ - fromZ));
            }
            return lane;
        }

        /// <summary>The city on the screen: the player's car and chunk, the chunks loaded (those asleep apart), the traffic.</summary>
        public static string CityStatus()
        {
            ChunkStreamingManager streaming = ChunkStreamingManager.Instance;
            if (streaming == null || streaming.Level == null) return string.Empty;
            StringBuilder sb = new StringBuilder();
            Player player = WorldManager.Instance.MainPlayer;
            Transform car = player != null && player.Controllable != null ? player.Controllable.transform : null;
            sb.Append("city: chunk ").Append(Raster(streaming.TargetPosOnRaster));
            if (car != null) sb.Append(", car at ").Append(Position(car)).Append(" heading ").Append(Mathf.RoundToInt(car.eulerAngles.y) % 360);
            // A chunk the manager has not placed yet (its scene just loaded) is neither active nor asleep
            IEnumerable<Chunk> chunks = UnityEngine.Object.FindObjectsOfType<Chunk>().OrderBy(c => c.transform.position.z).ThenBy(c => c.transform.position.x);
            sb.Append("\nchunks: ").Append(string.Join(" ", chunks.Where(c => streaming.GetChunk(RasterOf(c)) == c).Select(c => Raster(RasterOf(c)))));
            string asleep = string.Join(" ", chunks.Where(c => !c.Renderers[0].enabled).Select(c => Raster(RasterOf(c))));
            if (asleep.Length > 0) sb.Append(" asleep: ").Append(asleep);
            CivilianCarAI[] traffic = UnityEngine.Object.FindObjectsOfType<CivilianCarAI>();
            sb.Append("\ntraffic: ").Append(traffic.Length == 0 ? "-" : string.Join(", ", traffic.Select(t => t.name.Replace("(Clone)", "") + " at " + Position(t.transform))));
            return sb.Append('\n').ToString();
        }

        private static Vector2 RasterOf(Chunk chunk)
        {
            return ChunkStreamingManager.Instance.Level.GetRasterPosition(chunk.transform.position);
        }

        private static string Raster(Vector2 p)
        {
            return p.x + ":" + p.y;
        }

        private static string Position(Transform t)
        {
            return "(" + Mathf.RoundToInt(t.position.x) + ", " + Mathf.RoundToInt(t.position.z) + ")";
        }
    }

    /// <summary>The city's data: its chunks' metadata, its layout, its traffic, and the quick game's missions.</summary>
    public static partial class Content
    {
        public static ChunkMetadataDB CityChunks;
        public static TextAsset CityLayout;
        public static TrafficSpawnJob CityTraffic;
        public static Mission CityMission;
        public static Mission CityEasyMission;

        public static void LoadCity()
        {
            Load();
            if (CityChunks != null) return;
            CityChunks = ScriptableObject.CreateInstance<ChunkMetadataDB>();
            CityChunks.Chunks.Add(Chunk("Straight", new Vector2(0f, 1f), new Vector2(0f, -1f)));
            CityChunks.Chunks.Add(Chunk("Junction", new Vector2(0f, 1f), new Vector2(1f, 0f), new Vector2(0f, -1f)));
            CityChunks.Chunks.Add(Chunk("Block"));

            // One raster row a line, from the south; a chunk's index, and its turn in degrees: a road north from
            // the start, with a junction to a road east.
            CityLayout = new TextAsset(Encoding.UTF8.GetBytes("0 2 2\n0 2 2\n1 0:90 0:90\n0 2 2\n0 2 2\n"));

            CityTraffic = Placeholders.Prefab<TrafficSpawnJob>("Civilians");
            CityTraffic.Name = "Civilians";
            CityTraffic.MaxCars = 4;
            CityTraffic.DriveAlongRoads = true;
            CityTraffic.CarPrefabs.Add(Car("CIVILIAN_SEDAN", "Sedan", 1000f, 60f, 80f));
            CityTraffic.CarPrefabs.Add(Car("CIVILIAN_VAN", "Van", 1200f, 50f, 120f));
            List<Vector3> mask = new List<Vector3>();
            for (int x = -1; x <= 1; x++)
                for (int z = -1; z <= 1; z++)
                    mask.Add(new Vector3(x, 0f, z));
            CityTraffic.SpawnMask = mask.ToArray();

            CityGameMode city = CityMode<CityGameMode>();
            city.WaypointPositions = new[] { new Vector2(0f, 2f), new Vector2(2f, 2f) };
            CityMission = QuickMission("QUICK_CITY", "City", Difficulty.Medium, city);
            CityEasyMission = QuickMission("QUICK_CITY_EASY", "City (easy)", Difficulty.Easy, CityMode<DefaultGameMode>());
        }

        private static ChunkMetadata Chunk(string name, params Vector2[] connections)
        {
            return new ChunkMetadata { Name = name, Connections = new List<Vector2>(connections) };
        }

        /// <summary>A city game mode, its spawn point on the road north from the start.</summary>
        private static T CityMode<T>() where T : GameMode
        {
            T mode = Placeholders.Prefab<T>(typeof(T).Name);
            mode.SpawnPoints = new[] { Placeholders.NewObject("SpawnPoint1", mode.transform, true).transform };
            mode.SpawnPoints[0].position = new Vector3(3f, 0f, 0f);
            return mode;
        }

        /// <summary>A derby mission without a fee, as the pause menu's restart loads the selected one.</summary>
        private static Mission QuickMission(string id, string name, Difficulty difficulty, GameMode mode)
        {
            Mission mission = ScriptableObject.CreateInstance<DerbyMission>();
            mission.name = mission.ID = id;
            mission.Name = name;
            mission.LevelName = Scenes.City;
            mission.Difficulty = difficulty;
            mission.GameMode = mode;
            return mission;
        }
    }
}
