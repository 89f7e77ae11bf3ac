/*
 * Game service built on Unity's Social API: authentication, sign-in state, score reporting and the
 * built-in leaderboard and achievement screens all go through UnityEngine.Social.
 * AppliesToCurrentPlatform returns false, so GameServiceManager does not select it.
 */
using System;
using UnityEngine;

using AwesomeEngine.Core.Managers;

using UnityEngine.SocialPlatforms;

namespace RenviRel.Social.Services
{
    public class GameCenterGameService : GameService
    {
        public override bool AppliesToCurrentPlatform()
        {
            return false;
        }        

        public override void Authenticate(Action<bool> callback)
        {
            UnityEngine.Social.localUser.Authenticate(callback);
        }

        protected override bool GetIsSignedIn()
        {
            return UnityEngine.Social.localUser.authenticated;
        }

        public override void SubmitScore(int score, Leaderboard leaderboard)
        {
            // Reports under the leaderboard's remote ID; the lambda captures the leaderboard and
            // score so OnScoreSubmitted can log which submission succeeded or failed.
            UnityEngine.Social.ReportScore(score, leaderboard.GetRemoteID(), wasSuccessful => OnScoreSubmitted(leaderboard, score, wasSuccessful));
        }

        public override void ShowLeaderboard(Leaderboard leaderboard)
        {
            // Opens the general leaderboard screen; the leaderboard argument is not passed on.
            UnityEngine.Social.ShowLeaderboardUI();
        }

        public override void ShowLeaderboards()
        {
            UnityEngine.Social.ShowLeaderboardUI();
        }

        public override void ShowAchievements()
        {
            UnityEngine.Social.ShowAchievementsUI();
        }

        public override void UnlockAchievement(string id)
        {
            
        }

        public override bool IsAchievementUnlocked(string id)
        {
            return false;
        }

        /// <summary>
        /// Virtual so subclasses can react to the submission result beyond logging it.
        /// </summary>
        protected virtual void OnScoreSubmitted(Leaderboard leaderboard, int score, bool wasSuccessful)
        {
            if (wasSuccessful)
                Debug.Log("Successfully submitted score \"" + score + "\" to leaderboard with local ID \"" + leaderboard.LocalID + " and remote ID \"" + leaderboard.GetRemoteID() + "\".");
            else
                Debug.Log("Failed to submit score \"" + score + "\" to leaderboard with local ID \"" + leaderboard.LocalID + " and remote ID \"" + leaderboard.GetRemoteID() + "\".");
        }
    }
}
