/*
 * Describes a derby race mission and keeps its best finishing position in PlayerPrefs under a key
 * built from the mission ID. Save reads the player's ranking position from the current
 * DerbyGameMode. It stores that position only when no record exists yet or the new one is lower,
 * so a smaller number means a better place. The read-only helpers report that record, or -1 when
 * there is none. A context-menu action folds the entry fee into the rewards.
 */
using System;
using RenviRel.Gameplay.GameModes.Derby;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.GameMode;
using UnityEngine;
using RenviRel.Social;

namespace RenviRel.Gameplay.Missions
{
	public class DerbyMission : AwesomeEngine.Gameplay.Mission.Mission
	{
		// The key to save the highest position in the rankings within PlayerPrefs.
		protected const string ppKeySegHighestPlace = "RANKING_HIGHESTPLACE";

		/// <summary>
		/// Money paid per finishing place, index 0 being first place.
		/// </summary>
		public int[] RewardMoneyPerRank = new int[] { 800, 500, 300 };

		public int[] XPRewardPerRank = new int[] { 500, 300, 150 };

		public int Number;

		public int Laps;

		public int Opponents;

		public DayTime Conditions;

		public int EntryFee;

		[Range(0f, 1f)]
		public float AIDifficulty;

		public Leaderboard Leaderboard;

		public bool EntryFeeRemoved;
		
		public override void Save()
		{
			base.Save();

			var gameModeManager = Manager<GameModeManager>.Instance;

			if (gameModeManager == null)
			{
				Debug.LogWarning("Unable to save mission rankings: GameModeManager could not be found.");
				return;
			}


			var derbyGameMode = Manager<GameModeManager>.Instance.GameMode as DerbyGameMode;
			var playerPosition = derbyGameMode.FindPositionInRankings(derbyGameMode.PlayerCar);

			var highestPositionPrefsKey = GetBestPositionPPKey();
			// -1 comes back when nothing has been saved for this mission yet.
			var previousHighestPosition = PlayerPrefs.GetInt(highestPositionPrefsKey, -1);

			if (playerPosition == -1)
			{
				Debug.LogWarning("Can't save player ranking because player position is -1."); //This isn't so much a problem for unsuccessful missions, where the player is not added to the rankings.
				return;
			}

			// HasKey is checked first because the -1 default could never be beaten: no valid
			// position is less than -1.
			if (!PlayerPrefs.HasKey(highestPositionPrefsKey))
			{
				PlayerPrefs.SetInt(highestPositionPrefsKey, playerPosition);
				Debug.Log("Saved new best position in rankings (position: " + playerPosition + ")");
			}

			// Only override the best position if the player achieved a better one
			else if (playerPosition < previousHighestPosition)
			{
				// Example: with a previous best of 3, a current position of 2 is stored, while a
				// current 4 leaves 3 in place.
				PlayerPrefs.SetInt(highestPositionPrefsKey, playerPosition);
				Debug.Log("Saved new best position in rankings. " + "Previous best: " + previousHighestPosition + ", " + "current: " + playerPosition + ".");
			}
		}


		public int GetHighestPositionInRankings()
		{
			var positionPrefsKey = GetBestPositionPPKey();
			return PlayerPrefs.GetInt(positionPrefsKey, -1);
		}
		

		public bool HasFinishedInRankings()
		{
			return PlayerPrefs.HasKey(GetBestPositionPPKey());
		}

		private string GetBestPositionPPKey()
		{
			return GetPlayerPrefsKey(ppKeySegHighestPlace + "_" + ID);
		}
		
		[ContextMenu("Remove entry fee")]
		public void DeveloperRemoveEntryFee()
		{
			// Returns at once after the fee has been removed.
			if (EntryFeeRemoved)
				return;

			// Subtracts the fee from every reward, clamped at zero; with EntryFee 200 the default
			// rewards 800, 500, 300 become 600, 300, 100.
			for (var i = 0; i < RewardMoneyPerRank.Length; i++)
			{
				RewardMoneyPerRank[i] = Mathf.Clamp(RewardMoneyPerRank[i] - EntryFee, 0, int.MaxValue);
			}

			EntryFee = 0;

			EntryFeeRemoved = true;
		}

		public enum DayTime
		{
			Day,
			Night
		}
	}
}
