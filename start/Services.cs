using System.Collections.Generic;
using System.Linq;
using AwesomeEngine.Gameplay.Achievement;
using AwesomeEngine.Gameplay.Mission;
using AwesomeEngine.Gui.Components;
using RenviRel.Gameplay;
using RenviRel.Gui.Menus;
using RenviRel.Gui.Menus.Garage;
using RenviRel.Social;
using RenviRel.Social.Services;
using UnityEngine;

namespace DerbyStart
{
    public static partial class Content
    {
        private static Leaderboard endlessLeaderboard;
        private static MissionAchievement careerAchievement;

        /// <summary>The endless mode's leaderboard, a prefab that the game-service manager and the endless mission share.</summary>
        public static Leaderboard EndlessLeaderboard
        {
            get
            {
                if (endlessLeaderboard == null)
                {
                    endlessLeaderboard = Placeholders.Prefab<Leaderboard>("ENDLESS_LEVEL_1");
                    endlessLeaderboard.LocalID = endlessLeaderboard.GooglePlayRemoteID = "ENDLESS_LEVEL_1";
                }
                return endlessLeaderboard;
            }
        }

        /// <summary>The achievement of having finished every mission of the career.</summary>
        public static MissionAchievement CareerAchievement
        {
            get
            {
                if (careerAchievement == null)
                {
                    LoadMissions();
                    careerAchievement = ScriptableObject.CreateInstance<MissionAchievement>();
                    careerAchievement.name = "CAREER";
                    careerAchievement.Missions = Career.SelectMany(g => g).ToList<Mission>();
                }
                return careerAchievement;
            }
        }
    }

    /// <summary>
    /// Game services and Sparrow's parts as the scenes hold them: the services a build carries (the manager picks the
    /// platform's), the leaderboards, the achievements, and Sparrow's debug state, Facebook page, competition shim and
    /// event tracking.
    /// </summary>
    public static partial class Scenes
    {
        private static void GameServices(GameServiceManager manager)
        {
            GameService gameCenter = Placeholders.Prefab<GameCenterGameService>("GameCenter");
            gameCenter.ScreenName = "Game Center";
            GameService googlePlay = Placeholders.Prefab<GooglePlayGameService>("GooglePlay");
            googlePlay.ScreenName = "Google Play Games";
            manager.GameServices = new List<GameService> { gameCenter, googlePlay };
            manager.Leaderboards = new[] { Content.EndlessLeaderboard };
        }

        /// <summary>Sparrow's own children: its debug state (it switches itself off) and the Facebook page's config.</summary>
        private static void SparrowParts(GameObject sparrow)
        {
            Child<SfDebugState>(sparrow.transform, "Debug State");
            Child<SfFacebookConfig>(sparrow.transform, "Facebook").fabebookPageUrl = "https://www.facebook.com/demolitionderby";
        }

        /// <summary>The main menu's Sparrow parts: the competition shim on the leaderboard button, the Facebook icon;
        /// the endless mission's leaderboard; the achievements, with the car selection's indicator of the career's
        /// achievement; a tracked event for each scene with the core.</summary>
        private static void ServiceParts(OcMainMenu main)
        {
            main.EndlessMission.Leaderboard = Content.EndlessLeaderboard;
            SfCompetition competition = main.ButtonGameService.gameObject.AddComponent<SfCompetition>();
            competition.showMode = SfCompetition.ShowMode.OnClick;
            competition.actionMode = SfCompetition.ActionMode.ShowLeaderboards;
            Child<Button>(main.transform, "ButtonFacebook").gameObject.AddComponent<SfFacebookIcon>();
            Root("AchievementManager").AddComponent<AchievementManager>();
            CarUnlockIndicator indicator = Child<CarUnlockIndicator>(main.transform.parent.GetComponentInChildren<CarSelectionMenu>(true).transform, "CarUnlockIndicator");
            indicator.CarAchievement = Content.CareerAchievement;
            Root("SceneEvent").AddComponent<SfTrackEvent>().eventName = Application.loadedLevelName;
        }
    }
}
