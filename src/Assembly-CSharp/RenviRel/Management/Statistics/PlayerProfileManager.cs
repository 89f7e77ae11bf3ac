using System.Linq;
using UnityEngine;
using AwesomeEngine.Core.Managers;
using RenviRel.Shop;

namespace RenviRel.Management.Statistics
{
	/// <summary>
	/// This object will keep the player's profile data and make sure it is properly saved and loaded
	/// </summary>
	public class PlayerProfileManager : Manager<PlayerProfileManager>
	{
        /// <summary>
        /// Guards against subscribing to Sparrow twice, because TieSparrowEvents is public and can
        /// be called again after AwakeManager.
        /// </summary>
        private bool areSparrowEventsLinked = false;

        /// <summary>
        /// Reward callback. Raised when the player receives a leveling reward
        /// </summary>
        /// <param name="reward">Reward.</param>
        public delegate void PlayerLevelingRewardEventHandler(int reward, int newLevel);
        /// <summary>
        /// Event raised when the player receives a leveling reward
        /// </summary>
        public event PlayerLevelingRewardEventHandler OnPlayerLevelingRewardReceived;

		/// <summary>
		/// The XP configuration.
		/// </summary>
        public XPConfiguration XPConfiguration;

        /// <summary>
        /// Max currency amount (VC).
        /// </summary>
        public int MaxVCAmount = 9999999;

        public int StartingDollars = 1000;

		/// <summary>
		/// How many levels until a reward is given
		/// </summary>
		public int LevelRewardInterval = 5;

		/// <summary>
		/// How much VC each reward is
		/// </summary>
		public int RewardVC = 20;

        /// <summary>
        /// Gets the player profile.
        /// </summary>
        /// <value>
        /// The player profile.
        /// </value>
        public PlayerProfile PlayerProfile { get; private set; }

        /// <summary>
        /// Awake this manager.
        /// </summary>
        protected override void AwakeManager()
        {
            // Runs first so MinLevel, MaxLevel and their cached XP are set before anything else in
            // this manager reads them.
            XPConfiguration.Initialize();

            TieSparrowEvents();

            // init and load player profile
            LoadPlayerProfile();

            // Subscribes only after LoadPlayerProfile, because that call replaces PlayerProfile
            // with a new instance, and a handler attached earlier would be lost.
            PlayerProfile.OnLeveledUp += OnPlayerLeveledUp;

            // Without billing, a reward is paid at every level at 5 VC, overriding the inspector
            // values for the interval and amount.
            if (!ShopManager.Instance.IsBillingEnabled())
            {
                // give VC for each level
                LevelRewardInterval = 1;
                RewardVC = 5;
            }
        }

        /// <summary>
        /// Loads the player profile from the save device.
        /// </summary>
        private void LoadPlayerProfile()
        {
            // load data
            PlayerProfile = new PlayerProfile();
            PlayerProfile.Load();
		}

        /// <summary>
        /// Hook up to Sparrow events.
        /// </summary>
        public void TieSparrowEvents()
        {
            Sparrow sparrow = Sparrow.GetInstance();
            // Sparrow may not exist yet. The flag stays false so a later call can still link the
            // event.
            if (sparrow == null)
            {
                return;
            }

            // hook up events - only hook them once though
            if (!areSparrowEventsLinked)
            {
                sparrow.OnChangeVC += OnSparrowVCChanged;
                areSparrowEventsLinked = true;
            }
        }

		/// <summary>
		/// The old and new amounts are ignored; the profile is only told that VC changed.
		/// </summary>
		private void OnSparrowVCChanged(int oldVC, int newVC)
		{
			// trigger callback
			PlayerProfile.TriggerSparrowVCChanged();
		}

		#region Developer functions
        [ContextMenu("Give 500 XP")]
		private void DeveloperGiveTestXP()
		{
            PlayerProfile.XP += 500;
		}

        [ContextMenu("Boost to level 5")]
        private void DeveloperBoostToLevel5()
        {
            DeveloperBoostTolevel(5);
        }

        [ContextMenu("Boost to level 15")]
        private void DeveloperBoostToLevel15()
        {
            DeveloperBoostTolevel(15);
        }

        [ContextMenu("Boost to max level")]
        private void DeveloperBoostToMaxLevel()
        {
            DeveloperBoostTolevel(XPConfiguration.MaxLevel);
        }

        private void DeveloperBoostTolevel(int level)
        {
            int xpNeeded = XPConfiguration.GetXP(level);
            int currentXp = PlayerProfile.XP;

            // Only ever raises XP, so a player already past the target level is left unchanged.
            int xpDiff = xpNeeded - currentXp;
            if (xpDiff > 0)
            {
                PlayerProfile.XP += xpDiff;
            }
        }

		#endregion

		/// <summary>
		/// When the player levels up
		/// </summary>
		/// <param name='oldLevel'>
		/// Old level.
		/// </param>
		/// <param name='newLevel'>
		/// New level.
		/// </param>
		private void OnPlayerLeveledUp(int oldLevel, int newLevel)
		{
			int reward = GetPlayerLevelingReward(oldLevel, newLevel);
			if (reward > 0)
			{
				// award player VC
                PlayerProfile.VCAmount += reward;
            	
				Debug.Log(string.Format("Leveling reward for level increase from {0} to {1}: {2} VC", oldLevel, newLevel, reward));

				// The event is null when nobody has subscribed.
				if (OnPlayerLevelingRewardReceived != null)
				{
					OnPlayerLevelingRewardReceived(reward, newLevel);
				}
			}
		}
		
		/// <summary>
		/// Gets the player's leveling reward.
		/// </summary>
		/// <returns>
		/// The reward amount of VC. Or 0 if no reward.
		/// </returns>
		/// <param name='oldLevel'>
		/// Old level.
		/// </param>
		/// <param name='newLevel'>
		/// New level.
		/// </param>
		private int GetPlayerLevelingReward(int oldLevel, int newLevel)
		{
			// Integer division counts how many interval boundaries were crossed, so a multi-level
			// jump pays once per boundary. With interval 5 and a move from level 4 to 11, the
			// indexes are 0 and 2, giving 2 × 20 = 40 VC. A drop in level gives a negative value,
			// which OnPlayerLeveledUp skips. An interval of 0 throws DivideByZeroException.
			int oldRewardIndex = oldLevel / LevelRewardInterval;
			int newRewardIndex = newLevel / LevelRewardInterval;

			int rewardDiff = newRewardIndex - oldRewardIndex;
			return rewardDiff * RewardVC;
		}

		/// <summary>
		/// Gets the next level someone should reach for a VC reward
		/// </summary>
		/// <returns>
		/// The next level for reward.
		/// </returns>
		public int GetNextLevelForReward()
		{
			int playerLevel = PlayerProfile.Level;
			// With interval 5, level 7 gives 10. An exact multiple such as level 10 gives 15, not
			// itself.
			int currentRewardIndex = playerLevel / LevelRewardInterval;
			int nextRewardIndex = currentRewardIndex + 1;
			return nextRewardIndex * LevelRewardInterval;
		}
	}
}
