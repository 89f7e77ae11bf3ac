/*
 * Reads and writes per-level progress through SfLibUserData. Level keys have the form
 * "sf.<kind>.<group>.<level>", group totals "sf.<kind>.<group>" and global totals "sf.<kind>".
 * LevelComplete and LevelFailed update play counts, score and stars, may unlock the next level,
 * then notify Sparrow if present. Navigation methods change levelNr, groupId and config in place,
 * so later keys refer to the new position. Lock state stores 1 for unlocked and 0 for locked.
 */
using UnityEngine;

/// <summary>
/// A support class used to wrap around the different calls required
/// for storing and fetching user state for levels.
/// We want to abstract as much as possible, so this is the minimum
/// we need in our calls.
/// This parses states based on level and group id.
/// </summary>
public class SfLibLevelUserState
{
    #region Protected vars
    /**
     * Ok, We cache these, this is not ideal, but a work-around in
     * case the sparrow instance goes away while we have a reference
     * to this instance (e.g. more games etc.)
     */
    private int       levelNr;
    /// <summary>
    /// Taken from the group config's GameObject name, so renaming that object changes which stored
    /// keys are read.
    /// </summary>
    private string    groupId;
    private SfLevelGroupConfig config;
    #endregion

    /// <summary>
    /// Seeds the lock value only when none is stored, using -1 as the missing sentinel. Example
    /// with lockLevels and firstLevelIsUnlocked: level 0 stores 1 and level 3 stores 0.
    /// </summary>
    public SfLibLevelUserState (SfLevelGroupConfig groupConfig, int level)
    {
        groupId = groupConfig.gameObject.name;
        levelNr = level;
        config = groupConfig;

		if(SfLibUserData.GetInt("sf.score.locked." + this.groupId + "." + this.levelNr, -1) == -1) {
			bool locked = false;
			if(config.lockLevels) {
				if(config.firstLevelIsUnlocked && levelNr == 0) {
					locked = false;
				}
				else {
					locked = true;
				}
			}
	        SfLibUserData.SetInt ("sf.score.locked." + groupId + "." + levelNr, locked ? 0 : 1);
		}
    }

    #region Public API
    /// <summary>
    /// Stars and score are saved before the auto-unlock, which moves this object forward and back.
    /// Listeners are then notified with it at its original level.
    /// </summary>
    public void LevelComplete (int stars, int score)
    {
        IncreasPlayCount(true);
        UpdateStars(stars);
        UpdateScore(score);
        CheckForAutoUnlock();
        NotifyLevelComplete();
    }

    /// <summary>
    /// Failures record the score but never change stars or unlock anything.
    /// </summary>
    public void LevelFailed (int score)
    {
        IncreasPlayCount(false);
        UpdateScore(score);
        NotifyLevelFailed();
    }

    /**
     * Unlock a level with our name for it.
     */
    public void Unlock (bool unlockLevel) 
    {
        // Unlock(false) writes 0 and re-locks the level. The event fires only on a
        // locked-to-unlocked change.
        if(HasValidLevel())
        {
            // Send unlock event?
            bool sendUnlock = IsLocked() && unlockLevel;

            SfLibUserData.SetInt ("sf.score.locked." + groupId + "." + levelNr, 
                     (unlockLevel ? 1 : 0));

            // Fire event if wasn't unlocked.
            if(sendUnlock) {
                Sparrow instance = Sparrow.GetInstance();
                if(instance != null) {
                    instance.FireLevelUnlock(this);
                }
            }
        }
    }

    #region Support funcs
    /// <summary>
    /// Read-increment-write, with each write saved at once by SfLibUserData.
    /// </summary>
    private void IncreasPlayCount(bool completed)
    {
        if (HasValidLevel())
        {
            if(completed)
            {
                SfLibUserData.SetInt("sf.completed." + groupId + "." + levelNr, 
                                     SfLibUserData.GetInt("sf.completed." + groupId + "." + levelNr, 0) + 1);
            }
            else
            {
                SfLibUserData.SetInt("sf.failed." + groupId + "." + levelNr, 
                                     SfLibUserData.GetInt("sf.failed." + groupId + "." + levelNr, 0) + 1);
            }
        }
    }
    #endregion

    #region Getters
    /// <summary>
    /// PlayerPrefs.GetInt without a default returns 0 for a missing key, so an unseeded level reads
    /// as locked.
    /// </summary>
    public bool IsLocked ()
    {
        // Note: This is simple for now, we wouldn't want a more
        // complex calculation here at all.
		return ( SfLibUserData.GetInt("sf.score.locked." + groupId + "." + levelNr) == 0);
    }

    /// <summary>
    /// Global totals across all groups, unlike the group-scoped getters below.
    /// </summary>
    public int GetAggregatedStars()
    {
        return SfLibUserData.GetInt("sf.stars", 0);
    }

    public int GetAggregatedHighestScore()
    {
        return SfLibUserData.GetInt("sf.score.high", 0);
    }

    public int GetAggregatedLowestScore()
    {
        return SfLibUserData.GetInt("sf.score.low", 0);
    }



    public int GetGroupAggregatedStars()
    {
        if (HasValidLevel())
        {
            return SfLibUserData.GetInt("sf.stars." + groupId, 0);
        }
        return 0;
    }

    public int GetGroupAggregatedHighestScore()
    {
        if (HasValidLevel())
        {
            return SfLibUserData.GetInt("sf.score.high." + groupId, 0);
        }
        return 0;
    }

    public int GetGroupAggregatedLowestScore()
    {
        if (HasValidLevel())
        {
            return SfLibUserData.GetInt("sf.score.low." + groupId, 0);
        }
        return 0;
    }



    public int GetLastLevelScore ()
    {
        if (HasValidLevel()) 
        {
            return SfLibUserData.GetInt("sf.score.last." + groupId + "." + levelNr, 0);
        }
        return 0;
    }

    public int GetLastLevelStars ()
    {
        if (HasValidLevel()) 
        {
            return SfLibUserData.GetInt("sf.stars.last." + groupId + "." + levelNr, 0);
        }
        return 0;
    }

    public int GetHighestLevelScore()
    {
        if (HasValidLevel())
        {
            return SfLibUserData.GetInt("sf.score.high." + groupId + "." + levelNr, 0);
        }
        return 0;
    }

    public int GetLowestLevelScore()
    {
        if (HasValidLevel())
        {
            return SfLibUserData.GetInt("sf.score.low." + groupId + "." + levelNr, 0);
        }
        return 0;
    }

    public int GetLevelStars()
    {
        if (HasValidLevel())
        {
            return SfLibUserData.GetInt("sf.stars." + groupId + "." + levelNr, 0);
        }
        return 0;
    }

    public int GetLevelFailedCount()
    {
        if (HasValidLevel())
        {
            return SfLibUserData.GetInt("sf.failed." + groupId + "." + levelNr, 0);
        }
        return 0;
    }

    public int GetLevelCompletedCount()
    {
        if (HasValidLevel())
        {
            return SfLibUserData.GetInt("sf.completed." + groupId + "." + levelNr, 0);
        }
        return 0;
    }

    /// <summary>
    /// The sum of the two stored counters, with no separate play counter.
    /// </summary>
    public int GetLevelPlayedCount()
    {
        return GetLevelCompletedCount() + GetLevelFailedCount();
    }

    /// <summary>
    /// Read from the current group config. UpdateStars uses it to cap the stars it records.
    /// </summary>
    public int GetLevelMaxStars ()
    {
        if(HasValidLevel())
        {
            return config.maxStars;
        }
        return 0;
    }



    // Core getters, these work on the expected ctor phase
    public SfLevelGroupConfig GetGroupConfig ()
    {
        return config;
    }

    public int GetCurrentLevel ()
    {
        return levelNr;
    }

    public string GetCurrentGroup ()
    {
        return groupId;
    }

    public bool HasValidLevel ()
    {
        return true;
    }
    #endregion

    #region Navigation
    /// <summary>
    /// Example with nrOfLevels 10 at level 9 and a next group: it switches to that group's level 0.
    /// Without allowGroupSwitch, it returns false and leaves the position unchanged.
    /// </summary>
    public bool NextLevel (bool allowGroupSwitch) 
    {
        if (HasValidLevel()) 
        {
            if((levelNr + 1) < config.nrOfLevels) {
                levelNr++;
                return true;
            }
            else if(allowGroupSwitch && config.GetNextGroup() != null) {
                config = config.GetNextGroup();
                groupId = config.gameObject.name;
                levelNr = 0;
                return HasValidLevel();
            }
        }

        return false;
    }
    public bool NextLevel ()
    {
        return NextLevel(false);
    }

    /// <summary>
    /// Crossing backward lands on the previous group's last level, nrOfLevels - 1.
    /// </summary>
    public bool PrevLevel (bool allowGroupSwitch)
    {
        if (HasValidLevel()) 
        {
            if((levelNr) > 0) {
                levelNr--;
                return true;
            }
            else if(allowGroupSwitch && config.GetPrevGroup() != null) {
                config = config.GetPrevGroup();
                groupId = config.gameObject.name;
                levelNr = config.nrOfLevels -1;
                return HasValidLevel();
            }
        }

        return false;
    }
    public bool PrevLevel ()
    {
        return PrevLevel(false);
    }


    public bool NextGroup ()
    {
        if(HasValidLevel() && config.GetNextGroup() != null) {
            config = config.GetNextGroup();
            groupId = config.gameObject.name;
            levelNr = 0;
            return HasValidLevel();
        }

        return false;
    }

    /// <summary>
    /// Lands on level 0 of the previous group, unlike PrevLevel(true), which lands on its last
    /// level.
    /// </summary>
    public bool PrevGroup ()
    {
        if(HasValidLevel() && config.GetPrevGroup() != null) {
            config = config.GetPrevGroup();
            groupId = config.gameObject.name;
            levelNr = 0;
            return HasValidLevel();
        }
        
        return false;
    }


    #endregion



    #endregion


    #region Global events
    private void NotifyLevelFailed ()
    {
        Sparrow instance = Sparrow.GetInstance();
        if(instance != null) {
            instance.FireLevelFailed(this);
        }
    }

    private void NotifyLevelComplete ()
    {
        Sparrow instance = Sparrow.GetInstance();
        if(instance != null) {
            instance.FireLevelComplete(this);
        }
    }
    #endregion

    #region Support funcs

    /// <summary>
    /// Level low and high are read with the score as default, so the first score sets both.
    /// lastLow's -1 default marks a level with no low yet. Group and global highs swap the old
    /// level high for the new one. Example: a first score of 50 adds 50, and a later 80 adds 30.
    /// Lows add the first score, then swap in improvements: a later 30 after 50 subtracts 20.
    /// </summary>
    private void UpdateScore(int score)
    {
        if(HasValidLevel())
        {           
            int lastHigh = SfLibUserData.GetInt ("sf.score.high." + groupId + "." + levelNr, 0);
            int lastLow = SfLibUserData.GetInt ("sf.score.low." + groupId + "." + levelNr, -1);

            SfLibUserData.SetInt ("sf.score.last." + groupId + "." + levelNr,
                         score);
                int newLevelLow = SfLibUserData.GetInt ("sf.score.low." + groupId + "." + levelNr,
                                               score);

                // Update lowest local
                if (score <= newLevelLow) 
                {
                    SfLibUserData.SetInt ("sf.score.low." + groupId + "." + levelNr,
                                 score);
                    newLevelLow = score;
                }


                int newLevelHigh = SfLibUserData.GetInt ("sf.score.high." + groupId + "." + levelNr, score);
                // Update highest local
                if(score >= newLevelHigh)
                {
                    SfLibUserData.SetInt ("sf.score.high." + groupId + "." + levelNr, 
                                 score);
                    newLevelHigh = score;
                }




                int tot_low = SfLibUserData.GetInt ("sf.score.low." + groupId, 0);
                int tot_high = SfLibUserData.GetInt ("sf.score.high." + groupId, 0);

                if(newLevelHigh > lastHigh)
                {
                    tot_high -= lastHigh;
                    tot_high += newLevelHigh;
                    SfLibUserData.SetInt ("sf.score.high." + groupId, tot_high);
                }

                if(lastLow == -1)
                {
                    SfLibUserData.SetInt ("sf.score.low." + groupId, tot_low + score);
                }
                else
                if(newLevelLow < lastLow)
                {
                    tot_low -= lastLow;
                    tot_low += newLevelLow;
                    SfLibUserData.SetInt ("sf.score.low." + groupId, tot_low);
                }


                // Now manage overall scores

                tot_low = SfLibUserData.GetInt ("sf.score.low", 0);
                tot_high = SfLibUserData.GetInt ("sf.score.high", 0);

                if(newLevelHigh > lastHigh)
                {
                    tot_high -= lastHigh;
                    tot_high += newLevelHigh;
                    SfLibUserData.SetInt ("sf.score.high", tot_high);
                }

                if(lastLow == -1)
                {
                    SfLibUserData.SetInt ("sf.score.low", tot_low + score);
                }
                else
                if(newLevelLow < lastLow)
                {
                    tot_low -= lastLow;
                    tot_low += newLevelLow;
                    SfLibUserData.SetInt ("sf.score.low", tot_low);
                }
        }
    }

    /// <summary>
    /// Example: best 1, new 3, max 3 gives diff 2, so the group and global totals rise by 2. A 5 is
    /// capped to 3 first. Lower results only update the last-stars value.
    /// </summary>
    private void UpdateStars(int stars)
    {
        if (HasValidLevel()) 
        {
            int oldStars = GetLevelStars();
            int maxStars = GetLevelMaxStars();

            // Make sure we don't get more stars than we can.
            if(stars > maxStars) {
                stars = maxStars;
            }

            // Always update the last stars
            SfLibUserData.SetInt("sf.stars.last." + groupId + "." + levelNr,
                                 stars);

            int diff = (stars - oldStars);
            if (diff > 0) 
            {
                SfLibUserData.SetInt ("sf.stars." + groupId + "." + levelNr, stars);
                
                // update group stars
                SfLibUserData.SetInt ("sf.stars." + groupId, 
				                      SfLibUserData.GetInt ("sf.stars." + groupId, 0) + diff);
               
                // Update global stars
                SfLibUserData.SetInt ("sf.stars",
				                      SfLibUserData.GetInt ("sf.stars", 0) + diff );
            }
        }
    }

    /// <summary>
    /// Moves forward (crossing groups if needed), unlocks, then steps back. On the last level of
    /// the last group, NextLevel fails and nothing is unlocked.
    /// </summary>
    private void CheckForAutoUnlock ()
    {
        if (HasValidLevel() && config.autoUnlockNextLevel) 
        {
            if(NextLevel(true))
            {
                Unlock(true);
                PrevLevel(true);
            }
        }
    }
    #endregion
}
