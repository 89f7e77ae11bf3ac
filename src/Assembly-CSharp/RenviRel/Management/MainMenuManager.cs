using RenviRel.Gameplay.Missions;
using AwesomeEngine.Core;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Gameplay.Mission;
using UnityEngine;

namespace RenviRel.Management
{
    public class MainMenuManager : Manager<MainMenuManager>
    {
        #region Fields
        
        /// <summary>
        /// The mission asset for the player car preview during the main menu.
        /// </summary>
        public DerbyMission     Mission;
        /// <summary>
        /// The music to play on the main menu.
        /// </summary>
        public AudioSource      MusicSource;

        #endregion
        #region Methods
        
        private void Start()
        {
            // Mission and MusicSource must be assigned. The static mission is set before the game
            // mode is switched from it.
            this.MusicSource.Play();
            MissionManager.Mission = this.Mission;
            GameModeManager gameModeMgr = Manager<GameModeManager>.Instance;
            gameModeMgr.SetGameMode(this.Mission.GameMode, true);
        }
        
        #endregion
    }
}
