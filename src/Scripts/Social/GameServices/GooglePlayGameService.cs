/*
 * Google Play Games implementation of GameService. While it exists, it subscribes to the plugin's
 * authentication and achievement events, and it turns event-based sign-in into callbacks. Each
 * Authenticate call queues its callback and asks the plugin to sign in. The next success or
 * failure event then runs all queued callbacks and clears the queue. Scores and leaderboard and
 * achievement screens are forwarded to PlayGameServices using each leaderboard's remote ID, and
 * the service applies when Sparrow reports Google Play as the Android store.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prime31;


using AwesomeEngine.Core.Managers;

namespace RenviRel.Social.Services
{
    public class GooglePlayGameService : GameService
    {
        /// <summary>
        /// Callbacks waiting for the next authentication result. Several Authenticate calls made
        /// before a result arrives all receive that one result.
        /// </summary>
        private List<Action<bool>> linkedAuthHandlers = new List<Action<bool>>();

        //////////////////////////////////////////////////////////////////////////////////////////////
        #region Unity Callbacks
        //////////////////////////////////////////////////////////////////////////////////////////////
        protected override void Awake()
        {
            // Events are bound in Awake and unbound in OnDestroy, so a destroyed service stops
            // receiving plugin events.
            BindEvents();
        }
        #endregion

        public override bool AppliesToCurrentPlatform()
        {
            Sparrow sparrow = Sparrow.GetInstance();
            // Requires a Sparrow instance, because the result is read straight from it.
            return sparrow.androidStore == Sparrow.AndroidStore.GooglePlay;
        }

        void OnDestroy()
        {
            UnbindEvents();
        }

        private void BindEvents()
        {            
            GPGManager.authenticationSucceededEvent += OnAuthenticationSucceeded;
            GPGManager.authenticationFailedEvent += OnAuthenticationFailed; 

            GPGManager.unlockAchievementSucceededEvent += OnUnlockAchievementSucceeded;
            GPGManager.unlockAchievementFailedEvent += OnUnlockAchievementFailed;
        }

        private void UnbindEvents()
        {
            GPGManager.authenticationSucceededEvent -= OnAuthenticationSucceeded;
            GPGManager.authenticationFailedEvent -= OnAuthenticationFailed;

            GPGManager.unlockAchievementSucceededEvent -= OnUnlockAchievementSucceeded;
            GPGManager.unlockAchievementFailedEvent -= OnUnlockAchievementFailed;
        }

        public override void Authenticate(Action<bool> callback)
        {
            // The callback is queued before sign-in is requested, so it is already waiting when
            // the authentication event fires.
            linkedAuthHandlers.Add(callback);
            PlayGameServices.authenticate();
        }

        protected override bool GetIsSignedIn()
        {
            return PlayGameServices.isSignedIn();
        }

        public override void SubmitScore(int score, Leaderboard leaderboard)
        {
            // The plugin takes the remote leaderboard ID first and the score second, the reverse
            // of this method's parameters.
            PlayGameServices.submitScore(leaderboard.GetRemoteID(), score);
        }

        public override void ShowLeaderboard(Leaderboard leaderboard)
        {
            PlayGameServices.showLeaderboard(leaderboard.GetRemoteID());
        }

        public override void ShowLeaderboards()
        {
            PlayGameServices.showLeaderboards();
        }

        public override void ShowAchievements()
        {
            PlayGameServices.showAchievements();
        }

        public override void UnlockAchievement(string id)
        {
        }

        public override bool IsAchievementUnlocked(string id)
        {
            return false;
        }

        private void OnAuthenticationSucceeded(string userID)
        {
            Debug.Log("Successfully authenticated user \"" + userID + "\".");
            FireAuthCallbacks(true);
        }

        private void OnAuthenticationFailed(string error)
        {
            Debug.LogWarning("Failed to authenticate user. Error: " + error);
            FireAuthCallbacks(false);
        }

        private void OnUnlockAchievementSucceeded(string achievementID, bool wasNewlyUnlocked)
        {
            Debug.Log("Achievement unlocking succeeded for achievement ID \"" + achievementID + "\". Newly unlocked: " + wasNewlyUnlocked);
        }

        private void OnUnlockAchievementFailed(string achievementID, string error)
        {
            Debug.LogWarning("Failed to unlock achievement with ID \"" + achievementID + "\". Error: " + error);
        }

        private void FireAuthCallbacks(bool wasSuccessful)
        {
            // Null entries are skipped because Authenticate queues whatever callback it receives.
            for (int i = 0; i < linkedAuthHandlers.Count; i++)
            {
                Action<bool> callback = linkedAuthHandlers[i];
                if (callback != null)
                    callback(wasSuccessful);
            }
            // Clearing after the loop means each queued callback runs once per authentication
            // result.
            linkedAuthHandlers.Clear();
        }
    }
}
