/*
 * Abstract base for a platform game service. Subclasses supply authentication, sign-in state,
 * score submission and the native screens. The base adds overloads that look up a leaderboard by
 * local ID through GameServiceManager, and Safe variants that sign the user in first through
 * EnsureAuthorized. The Safe variants report the outcome through a bool callback that is true only
 * when the user ended up authorized.
 */
using System;
using UnityEngine;

using AwesomeEngine.Core.Managers;

namespace RenviRel.Social.Services
{
    public abstract class GameService : MonoBehaviour
    {
        public string ScreenName;
        public Sprite Icon;

        public abstract bool AppliesToCurrentPlatform();

        public abstract void Authenticate(Action<bool> callback);

        /// <summary>
        /// Resolved on every access through the manager singleton rather than stored.
        /// </summary>
        public GameServiceManager GameServiceManager { get { return Manager<GameServiceManager>.Instance; } }
        public bool IsSignedIn { get { return GetIsSignedIn(); } }
        protected abstract bool GetIsSignedIn();

        /// <summary>
        /// Does nothing when no leaderboard has that local ID.
        /// </summary>
        public void SubmitScore(int score, string leaderboardID)
        {
            Leaderboard leaderboard = GameServiceManager.GetLeaderboard(leaderboardID);
            if (leaderboard != null)
            {
                SubmitScore(score, leaderboard);
            }
        }

        public abstract void SubmitScore(int score, Leaderboard leaderboard);

        public void ShowLeaderboard(string leaderboardID)
        {
            Leaderboard leaderboard = GameServiceManager.GetLeaderboard(leaderboardID);
            if (leaderboard != null)
            {
                ShowLeaderboard(leaderboard);
            }
        }

        public abstract void ShowLeaderboard(Leaderboard leaderboard);
        public abstract void ShowLeaderboards();
        public abstract void ShowAchievements();
        public abstract void UnlockAchievement(string id);
        public abstract bool IsAchievementUnlocked(string id);

        /// <summary>
        /// Unlike the other Safe methods, this one calls wasSuccessful without a null check, so
        /// callers must pass a callback.
        /// </summary>
        public void SafeShowLeaderboards(Action<bool> wasSuccessful)
        {
            EnsureAuthorized(isAuthorized =>
            {
                if (isAuthorized)
                {
                    ShowLeaderboards();
                }
                wasSuccessful(isAuthorized);
            });
        }

        public void SafeShowLeaderboard(string leaderboardID, Action<bool> wasSuccessful)
        {
            Leaderboard leaderboard = GameServiceManager.GetLeaderboard(leaderboardID);
            // Uses UnityEngine.Object's bool conversion, which is false both for null and for a
            // destroyed leaderboard. An unknown ID reports false right away, without trying to
            // sign in.
            if (leaderboard)
            {
                SafeShowLeaderboard(leaderboard, wasSuccessful);
            }
            else if (wasSuccessful != null)
            {
                wasSuccessful(false);
            }
        }

        public void SafeShowLeaderboard(Leaderboard leaderboard, Action<bool> wasSuccessful)
        {
            EnsureAuthorized(isAuthorized =>
            {
                if (isAuthorized)
                {
                    ShowLeaderboard(leaderboard);
                }
                if (wasSuccessful != null)
                    wasSuccessful(isAuthorized);
            });
        }

        /// <summary>
        /// When the user is already signed in, the callback runs immediately with true. Otherwise
        /// it is handed to Authenticate and runs whenever the service reports the result.
        /// </summary>
        protected void EnsureAuthorized(Action<bool> authorizedCallback)
        {
            if (!IsSignedIn)
            {
                Authenticate(authorizedCallback);
            }
            else if (authorizedCallback != null)
            {
                authorizedCallback(true);
            }
        }

        #region Unity Callbacks

        /// <summary>
        /// Virtual so subclasses can hook Unity's Awake and Start; the Google Play service binds
        /// its events in Awake.
        /// </summary>
        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {

        }

        #endregion
    }
}
