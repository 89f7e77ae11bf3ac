/*
 * Starts the statically selected mission: StartMission checks the entry fee against the player's
 * dollars, deducts it, saves the profile and then loads the mission's level. RestartMission marks
 * an ad as pending before doing the same. Awake in the MainMenu scene clears the selection before
 * the base awake runs.
 */
using RenviRel.Gameplay.Missions;
using RenviRel.Ads;
using RenviRel.Gui.MessageBox;
using RenviRel.Management.Statistics;
using AwesomeEngine.Core;
using AwesomeEngine.Gameplay.Mission;
using UnityEngine;

namespace RenviRel.Management
{
    public class OcMissionManager : MissionManager
    {
        protected override void AwakeManager ()
        {
            if (Application.loadedLevelName == "MainMenu")
            {
                MissionManager.Mission = null;
            }
            
            base.AwakeManager ();
        }
        
        public static void StartMission(bool ignoreFee = false)
        {
            if (Mission == null)
            {
                Debug.LogWarning("Selected mission is null. Was the boost shop menu activated from a menu other than MissionSelectMenu?);");
                return;
            }

            DerbyMission mission = Mission as DerbyMission;
            PlayerProfile pp = PlayerProfile.Instance;
            // Example: 100 dollars against a fee of 150 shows the insufficient-fee box and charges
            // nothing; ignoreFee skips both the check and the deduction.
            if (!ignoreFee && pp.Dollars < mission.EntryFee)
            {
                // Insufficient coins!
                MessageBox.ShowInsufficientCurrencyForFee();
            }
            else
            {
	            if (!ignoreFee)
	            {
	                pp.Dollars -= mission.EntryFee;
	                pp.Save ();
	            }

                // Load the mission
                AwesomeCore.Instance.LoadLevel(mission.LevelName);  
            }
        }
        
        public static void RestartMission(bool ignoreFee = false)
        {
            // Set before the call, so it stays set even when the fee check stops the start.
            AdManager.IsAdPending = true;
            OcMissionManager.StartMission(ignoreFee);
        }
    }
}
