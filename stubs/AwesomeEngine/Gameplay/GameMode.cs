// Stand-in for AwesomeEngine's game modes: the GameModeManager holds the scene's game mode and drives its hooks
// (AwakeGameMode once, StartGameMode at its start, UpdateGameMode each frame; Finish marks it finished).
using System.Collections.Generic;
using AwesomeEngine.Core.Managers;
using UnityEngine;

namespace AwesomeEngine.Gameplay.GameMode
{
    using AwesomeEngine.Gameplay.Mission;

    public abstract class GameMode : MonoBehaviour
    {
        public Transform[] SpawnPoints = new Transform[0];

        private readonly HashSet<Transform> claimedSpawnPoints = new HashSet<Transform>();
        private bool isAwake;

        public bool HasFinished { get; private set; }
        public bool PlayerWon { get; protected set; }

        internal void Awaken()
        {
            if (isAwake)
                return;
            isAwake = true;
            AwakeGameMode();
        }

        private void Start()
        {
            GameModeManager manager = GameModeManager.Instance;
            if (manager != null && manager.GameMode == null)
                manager.SetGameMode(this, false);
            Awaken();
            StartGameMode();
        }

        private void Update()
        {
            UpdateGameMode();
        }

        protected virtual void AwakeGameMode() { }

        public virtual void StartGameMode() { }

        protected virtual void UpdateGameMode() { }

        protected virtual void Finish()
        {
            HasFinished = true;
        }

        /// <summary>The first spawn point not claimed yet, now claimed; null when all are taken.</summary>
        protected Transform GetAndClaimFreeSpawnPoint()
        {
            foreach (Transform spawnPoint in SpawnPoints)
            {
                if (claimedSpawnPoints.Add(spawnPoint))
                    return spawnPoint;
            }
            return null;
        }
    }

    public class GameModeManager : Manager<GameModeManager>
    {
        public GameMode GameMode { get; private set; }

        public T GetGameMode<T>() where T : GameMode
        {
            return GameMode as T;
        }

        /// <summary>Makes the game mode (or, with instantiate, a copy of it under this manager) the current one.</summary>
        public void SetGameMode(GameMode gameMode, bool instantiate)
        {
            if (instantiate)
            {
                gameMode = (GameMode)Instantiate(gameMode);
                gameMode.transform.parent = transform;
            }
            GameMode = gameMode;
            gameMode.Awaken();
        }

        /// <summary>Without a game mode set by then: the one in the scene, or else the current mission's.</summary>
        private void Start()
        {
            if (GameMode != null)
                return;

            GameMode found = FindObjectOfType<GameMode>();
            Mission mission = MissionManager.Mission;
            if (found != null)
                SetGameMode(found, false);
            else if (mission != null && mission.GameMode != null)
                SetGameMode(mission.GameMode, true);
        }
    }
}
