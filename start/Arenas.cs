using AwesomeEngine.Camera;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using RenviRel.AI;
using RenviRel.Gameplay;
using RenviRel.Gameplay.Missions;
using RenviRel.Gui.Hud.Parts;
using RenviRel.Management;
using UnityEngine;

namespace DerbyStart
{
    /// <summary>
    /// The levels where cars drive: the world every such level holds (ground, cameras, effects, the AI's drivers),
    /// the HUD with its parts, the race behind the main menu, and one arena per mission.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>The HUD prefab: the derby, driving, countdown, message and arrow parts (turned on by the game mode).</summary>
        private static Transform Hud(Transform parent)
        {
            Transform root = Placeholders.NewObject("Hud", parent, false).transform;
            DerbyHudPart derby = Child<DerbyHudPart>(root, "DerbyHudPart");
            Nest(derby.RaceDetailsRoot, derby.TextRaceLap, derby.TextRacePosition);
            Nest(derby.DestructionDetailsRoot, derby.TextDestructionPosition);
            Nest(derby.ScoreRoot, derby.TextScore, derby.TextScoreBuffer);
            Nest(derby.LapTimeRoot, derby.SpriteRendererLapTime);
            CarHudPart car = Child<CarHudPart>(root, "CarHudPart");
            car.ButtonRespawn.gameObject.AddComponent<SpriteRenderer>();
            Nest(car.SteeringButtonsRoot, car.ButtonArrowLeft, car.ButtonArrowRight);
            Nest(car.AccelPedalsRoot, car.ButtonPedalAccel, car.ButtonPedalReverse);
            Nest(car.AccelPedalsGyroRoot, car.ButtonPedalAccelGyro, car.ButtonPedalReverseGyro);
            Nest(car.SteeringWheelRoot, car.SteeringWheel);
            Nest(car.AccelSliderRoot, car.SliderAccel);
            Nest(car.NitroRoot, car.ButtonNitro);
            Child<CountdownHudPart>(root, "CountdownHudPart");
            Child<MessageHudPart>(root, "MessageHudPart");
            Child<ArrowHudPart>(root, "ArrowHudPart");
            root.gameObject.SetActive(true);
            return root;
        }

        private static void Nest(Transform root, params Component[] children)
        {
            foreach (Component child in children) child.transform.SetParent(root, false);
        }

        /// <summary>What every level with cars holds beside the core: the ground, the cameras, effects, the AI's drivers.</summary>
        private static void World()
        {
            Content.LoadMissions();
            roots.Find(r => r.name == "MainCamera").AddComponent<FovTuner>();
            WorldManager world = Root("WorldManager").AddComponent<WorldManager>();
            BoxCollider ground = Placeholders.NewObject("Ground", world.transform, true).AddComponent<BoxCollider>();
            ground.center = new Vector3(0f, -0.5f, 0f);
            ground.size = new Vector3(400f, 1f, 400f);
            world.Ground = ground;
            Root("CameraManager").AddComponent<CameraManager>();
            Placeholders.Fill(Root("EffectManager").AddComponent<EffectManager>(), 1);
            AIManager ai = Root("AIManager").AddComponent<AIManager>();
            ai.DriverDatabase = Content.Drivers;
            ai.RaceCarAISettingsDatabase = Content.RaceSettings;
        }

        /// <summary>The main menu's race: MainMenuManager sets its preview mission, whose game mode races behind the menu.</summary>
        private static void MainMenuRace()
        {
            World();
            MainMenuManager manager = Root("MainMenuManager").AddComponent<MainMenuManager>();
            manager.Mission = Content.MenuMission;
            Placeholders.Fill(manager, 0);
        }

        /// <summary>One arena per mission, under the mission's level name.</summary>
        private static void AddArenas()
        {
        }

        /// <summary>
        /// A mission's arena: the core and the world; the GameModeManager takes the mission's game mode, which
        /// spawns the cars at its spawn points. The HUD shows once the game mode turns it on.
        /// </summary>
        private static void BuildArena(DerbyMission mission)
        {
            Core().StartMenu = null;
            World();
            Activate();
        }
    }
}
