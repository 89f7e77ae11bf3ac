using RenviRel.Cinematics;
using RenviRel.Cinematics.Actions;
using RenviRel.Gameplay.GameModes.Derby.Endless;
using RenviRel.Gameplay.Missions;
using RenviRel.Gui.Menus;
using RenviRel.Gui.Menus.GameModes.Endless;
using RenviRel.Management;
using UnityEngine;

namespace DerbyStart
{
    public static partial class Content
    {
        private static DerbyMission endlessMission;

        /// <summary>The endless mission the main menu's Endless button picks: waves of three opponents in an arena of its
        /// own, its score to the endless leaderboard. The cutscenes bring each wave in, so there is no countdown.</summary>
        public static DerbyMission EndlessMission
        {
            get
            {
                if (endlessMission == null)
                {
                    LoadMissions();
                    endlessMission = Mission<EndlessGameMode>("ENDLESS", "Endless", "EndlessArena", 3, 0f);
                    endlessMission.GameMode.GetComponent<EndlessGameMode>().UseCountdown = false;
                    endlessMission.Leaderboard = EndlessLeaderboard;
                }
                return endlessMission;
            }
        }
    }

    /// <summary>
    /// The endless mission's arena: the general arena with the endless menus (tutorial, wave result, game over, the
    /// cutscene's skip button) and the two cutscenes the game mode plays, each a camera shot of every opponent.
    /// </summary>
    public static partial class Scenes
    {
        private static void AddEndless()
        {
            Add(Content.EndlessMission.LevelName, BuildEndlessArena);
        }

        private static void BuildEndlessArena()
        {
            OcMenuManager menus = Arena();
            EndlessTutorialMenu tutorial = Menu<EndlessTutorialMenu>(menus);
            string[] pages =
            {
                "Opponents come in rounds.\nWreck them all to win a round.",
                "Every smash scores,\nand every wreck scores 500.",
                "Finish a round fast, healthy\nand with big smashes for bonuses!",
            };
            for (int i = 0; i < pages.Length; i++)
            {
                TextMesh page = Placeholders.NewObject("TextPage" + (i + 1), tutorial.TextsRoot, false).AddComponent<TextMesh>();
                page.text = pages[i];
            }
            Menu<EndlessWaveResultMenu>(menus, "MultiplierTextEntryPrefab");
            GameOver<EndlessGameOverMenu>(menus);
            Menu<CutsceneControlMenu>(menus);
            Cutscene("SpawnOpponentCutscene", 1.5f);
            Cutscene("OpponentDestroyedCutscene", 1f);
            Activate();
        }

        /// <summary>A cutscene of a step per opponent (OpponentCar1 to 3, found by name when it plays): a camera shot of it.</summary>
        private static void Cutscene(string name, float shotSeconds)
        {
            GameObject root = Root(name);
            Cutscene cutscene = root.AddComponent<Cutscene>();
            cutscene.StepsRoot = Placeholders.NewObject("Steps", root.transform, true).transform;
            for (int i = 1; i <= 3; i++)
            {
                ObjectFinder finder = Placeholders.NewObject("FindOpponentCar" + i, root.transform, true).AddComponent<ObjectFinder>();
                finder.Name = "OpponentCar" + i;
                GameObject step = Placeholders.NewObject("Step" + i, cutscene.StepsRoot, true);
                LookAtAction shot = Placeholders.NewObject("LookAtOpponent", step.transform, true).AddComponent<LookAtAction>();
                shot.Duration = shotSeconds;
                shot.Target = new DynamicTarget();
                Placeholders.Set(shot.Target, "target", finder.gameObject);
            }
        }
    }
}
