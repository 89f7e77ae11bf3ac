/*
 * Picks and creates the game service for the running platform and keeps the leaderboard lookup
 * that services use. At Awake it indexes Leaderboards by LocalID first. Then, unless running in
 * the editor with LoadGameServiceInEditor off, it instantiates the first GameServices entry whose
 * AppliesToCurrentPlatform returns true, as a child of this object. GameService stays null when
 * loading is skipped or no service applies, so callers need to check it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using AwesomeEngine.Core.Managers;

using Object = UnityEngine.Object;

using RenviRel.Social.Services;

namespace RenviRel.Social
{
    public class GameServiceManager : Manager<GameServiceManager>
    {
        /// <summary>
        /// When false, starting from the Unity Editor skips service creation entirely and leaves
        /// GameService null.
        /// </summary>
        public bool LoadGameServiceInEditor;
        public List<GameService> GameServices;
        private GameService gameService;
        public GameService GameService { get { return gameService; } }

        public Leaderboard[] Leaderboards;
        private Dictionary<string, Leaderboard> leaderboardsByLocalID;

        //
        // Awake
        //

        protected override void AwakeManager()
        {
            // Leaderboards are indexed before any service is created, so the lookup dictionary
            // exists by the time a service could query it.
            CacheLeaderboards();
            LoadGameService();
        }

        private void LoadGameService()
        {
            if (Application.isEditor && !LoadGameServiceInEditor)
            {
                Debug.Log("Skipping GameService loading because the game was started from the Unity Editor.");
                return;
            }

            List<GameService> eligibleServices = new List<GameService>();
            for (int i = 0; i < GameServices.Count; i++)
            {
                GameService service = GameServices[i];
                if (service.AppliesToCurrentPlatform())
                {
                    eligibleServices.Add(service);
                }
            }

            if (eligibleServices.Count > 0)
            {
                // Use the most relevant
                GameService servicePrefab = eligibleServices[0];

                // Warn if we found more than one
                if (eligibleServices.Count > 1)
                {
                    System.Text.StringBuilder messageBuilder = new System.Text.StringBuilder("More than one GameService was found for this platform. Services found: \n");
                    for (int i = 0; i < eligibleServices.Count; i++)
                    {
                        GameService service = eligibleServices[i];
                        messageBuilder.Append("-");
                        messageBuilder.AppendLine(service.ScreenName);
                    }

                    // Only logged; the first eligible service is still used.
                    messageBuilder.AppendLine("\nUsing the firstServicePrefab GameService: " + servicePrefab.ScreenName);

                    Debug.LogWarning(messageBuilder.ToString());
                }

                // Instantiate the selected GameService
                SetGameService(servicePrefab);
            }
            else
            {
                Debug.LogWarning("Unable to find a GameService for current platform.");
            }
        }

        private void SetGameService(GameService gameServicePrefab)
        {
            // Instantiates a copy of the prefab and parents it under this manager, so it is
            // destroyed along with this object.
            gameService = Object.Instantiate(gameServicePrefab) as GameService;
            gameService.transform.parent = transform;
        }

        //
        // Cache
        //

        private void CacheLeaderboards()
        {
            leaderboardsByLocalID = new Dictionary<string, Leaderboard>();
            for (int i = 0; i < Leaderboards.Length; i++)
            {
                Leaderboard leaderboard = Leaderboards[i];
                // Duplicate LocalIDs overwrite earlier entries, so the last one in the array wins.
                leaderboardsByLocalID[leaderboard.LocalID] = leaderboard;
            }
        }

        //
        // Queries
        //

        public Leaderboard GetLeaderboard(string leaderboardID)
        {
            Leaderboard leaderboard;
            // Returns null for an unknown local ID; the GameService lookups depend on this to skip
            // unknown leaderboards.
            if (leaderboardsByLocalID.TryGetValue(leaderboardID, out leaderboard))
                return leaderboard;
            return null;
        }
    }
}
