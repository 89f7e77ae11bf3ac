using System.Collections.Generic;
using AwesomeEngine.Gameplay.Achievement;
using AwesomeEngine.Gui.Components;
using RenviRel.Gui.Menus;
using RenviRel.Social;
using RenviRel.Social.Services;
using UnityEngine;

namespace DerbyStart
{
    public static partial class Content
    {
        private static Leaderboard endlessLeaderboard;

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
        /// the endless mission's leaderboard; the achievements; a tracked event for each scene with the core.</summary>
        private static void ServiceParts(OcMainMenu main)
        {
            main.EndlessMission.Leaderboard = Content.EndlessLeaderboard;
            SfCompetition competition = main.ButtonGameService.gameObject.AddComponent<SfCompetition>();
            competition.showMode = SfCompetition.ShowMode.OnClick;
            competition.actionMode = SfCompetition.ActionMode.ShowLeaderboards;
            Child<Button>(main.transform, "ButtonFacebook").gameObject.AddComponent<SfFacebookIcon>();
            Root("AchievementManager").AddComponent<AchievementManager>();
            Root("SceneEvent").AddComponent<SfTrackEvent>().eventName = Application.loadedLevelName;
        }
    }
}
