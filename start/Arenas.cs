using System.Linq;
using AwesomeEngine.Camera;
using AwesomeEngine.Core.Managers;
using RenviRel.AI;
using RenviRel.Gameplay;
using RenviRel.Gameplay.Missions;
using RenviRel.Gui.Hud.Parts;
using RenviRel.Gui.Menus;
using RenviRel.Management;
using UnityEngine;
using UnityEngine.Internal;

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
            car.SteeringWheel.gameObject.AddComponent<BoxCollider>();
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

        /// <summary>The career's mission slots on MissionSelectMenu, a group of slots for each group of missions; a slot
        /// shows the stars of the best place reached.</summary>
        private static void Career(OcMenuManager menus)
        {
            Content.LoadMissions();
            MissionSelectMenu select = menus.GetMenu<MissionSelectMenu>();
            GameObject stars = Placeholders.NewObject("Stars", null, false);
            Engine.MarkAsAsset(stars);
            for (int i = 1; i <= 3; i++)
                Placeholders.NewObject("Star" + i, stars.transform, true).AddComponent<SpriteRenderer>().sprite = Sprite("Star");
            stars.SetActive(true);
            MissionSlotGroup previous = null;
            for (int g = 0; g < Content.Career.Length; g++)
            {
                MissionSlotGroup group = Placeholders.NewObject("Group" + (g + 1), select.MissionSlotsRoot, true).AddComponent<MissionSlotGroup>();
                group.PrecedingGroup = previous;
                previous = group;
                foreach (DerbyMission mission in Content.Career[g])
                    Placeholders.Create<MissionSlot>("Mission" + mission.Number, group.transform, s => { s.Mission = mission; s.StarsPrefab = stars; });
            }
        }

        /// <summary>A blank sprite of that name (the art is left out).</summary>
        private static Sprite Sprite(string name)
        {
            Sprite sprite = UnityEngine.Sprite.Create(new Texture2D(64, 64), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        /// <summary>One arena per mission that has one, under the mission's level name.</summary>
        private static void AddArenas()
        {
            Content.LoadMissions();
            foreach (DerbyMission mission in Content.Arenas)
                Add(mission.LevelName, BuildArena);
        }

        private static void BuildArena()
        {
            Arena();
            Activate();
        }

        /// <summary>
        /// An arena: the core with the game-over menus, and the world. The GameModeManager takes the selected
        /// mission's game mode, which spawns the player and the opponents at its spawn points and turns the HUD on.
        /// A mode that needs more in its arena builds this, then its own pieces, then activates the scene.
        /// </summary>
        private static OcMenuManager Arena()
        {
            OcMenuManager menus = Core();
            menus.StartMenu = null;
            Career(menus);
            PauseMenu(menus);
            Menu<GameOverCauseMenu>(menus);
            EndPositionMenu end = Menu<EndPositionMenu>(menus);
            end.EndPositionSprites = new[] { Sprite("1st"), Sprite("2nd"), Sprite("3rd"), Sprite("4th"), Sprite("5th"), Sprite("6th") };
            end.StarsBar.Slots = new SpriteRenderer[3];
            for (int i = 0; i < 3; i++)
            {
                end.StarsBar.Slots[i] = Placeholders.NewObject("Star" + (i + 1), end.StarsBar.transform, true).AddComponent<SpriteRenderer>();
                end.StarsBar.Slots[i].sprite = Sprite("Star");
            }
            Nest(end.StarsRoot, end.StarsBar);
            GameOver<GeneralGameOverMenu>(menus, "RankingsEntryTemplate");
            World();
            return menus;
        }

        /// <summary>A game-over menu, its profile bar, XP reward box and rewarded-ad button prefabs (the button tappable).</summary>
        private static T GameOver<T>(OcMenuManager menus, params string[] prefabFields) where T : GameOverMenu
        {
            T over = Menu<T>(menus, prefabFields.Concat(new[] { "PlayerProfileBar", "XPRewardMessageBoxContent", "RewardedAdButtonPrefab" }).ToArray());
            over.RewardedAdButtonPrefab.name = "RewardedAdButton";
            over.RewardedAdButtonPrefab.gameObject.AddComponent<BoxCollider>();
            return over;
        }
    }
}
