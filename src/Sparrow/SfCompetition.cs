/*
 * Opens leaderboard and achievement screens and unlocks achievements, either from code or from one
 * configured action. showMode picks when DoAction runs: at Start, on an OnClick message, or never
 * on its own. actionMode picks what DoAction does. The config lookups are static dictionaries
 * filled lazily from every SfLeaderboardConfig and SfAchievementConfig found in the scene, keyed
 * by their GameObject names.
 */
using UnityEngine;
using System.Collections.Generic;

public class SfCompetition : MonoBehaviour
{
	public enum ShowMode
	{
		Manual,
		Start,
		OnClick
	}

	public enum ActionMode
	{
		Manual,
		ShowLeaderboards,
		ShowLeaderboard,
		ShowAchievements,
		UnlockAchievement
	}

	public ShowMode showMode = ShowMode.Manual;
	public ActionMode actionMode = ActionMode.Manual;
	public string leaderboardID;
	public string unlockAchievement;

	/// <summary>
	/// These are static and filled only once, so config objects loaded later are never added.
	/// </summary>
	private static Dictionary<string, SfLeaderboardConfig> _lbConfig;
	private static Dictionary<string, SfAchievementConfig> _acConfig;

	/// <summary>
	/// The last instance to run Awake wins. OnDestroy clears the field even when a newer instance
	/// replaced it.
	/// </summary>
	private static SfCompetition _instance = null;
	public static SfCompetition GetInstance()
	{
		return _instance;
	}

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		_instance = null;
	}

	/// <summary>
	/// Stays null until some instance's Start runs, and until then ShowLeaderboards and
	/// ShowAchievements do nothing.
	/// </summary>
	private static Sparrow _sf;

	void Start()
	{
		_sf = Sparrow.GetInstance();

		if (showMode == ShowMode.Start)
		{
			DoAction();
		}
    }

	void OnClick()
	{
		if (showMode == ShowMode.OnClick)
		{
			DoAction();
		}
	}

	private void DoAction()
	{
		if (actionMode == ActionMode.ShowLeaderboards)
		{
			ShowLeaderboards();
		}
		else if (actionMode == ActionMode.ShowAchievements)
		{
			ShowAchievements();
		}
		else if (actionMode == ActionMode.ShowLeaderboard && leaderboardID != null && leaderboardID.Length > 0)
		{
			ShowLeaderboard(leaderboardID);
		}
		else if (actionMode == ActionMode.UnlockAchievement && unlockAchievement != null && unlockAchievement.Length > 0)
		{
			UnlockAchievement(unlockAchievement);
		}
	}

	public void SubmitScore(int score, string leaderboardID)
	{
		if (_lbConfig == null)
		{
			GetConfigLeaderboards();
		}

		if (_lbConfig != null && _lbConfig.Count > 0)
		{
			SfLeaderboardConfig lbcfg;
			// TryGetValue leaves lbcfg null for an unknown id, and it throws for a null id.
			_lbConfig.TryGetValue(leaderboardID, out lbcfg);
			if (lbcfg != null)
			{
			}
		}
	}

	public void ShowLeaderboards()
	{
		if (_sf != null)
		{
			_sf.TrackEvent("sf.showLeaderboards");
		}
	}

	public void ShowLeaderboard(string leaderboardID)
	{
		if (_lbConfig == null)
		{
			GetConfigLeaderboards();
		}

		if (_lbConfig != null && _lbConfig.Count > 0)
		{
			SfLeaderboardConfig lbcfg;
			_lbConfig.TryGetValue(leaderboardID, out lbcfg);
			if (lbcfg != null)
			{
			}
		}
	}

	public void ShowAchievements()
	{
		if (_sf != null)
		{
			_sf.TrackEvent("sf.showAchievements");
		}
	}

	public void UnlockAchievement(string achievementID)
	{
		if (_acConfig == null)
		{
			GetConfigAchievements();
		}

		if (_acConfig != null && _acConfig.Count > 0)
		{
			SfAchievementConfig acfg;
			_acConfig.TryGetValue(achievementID, out acfg);
			if (acfg != null)
			{
			}
		}
	}

    public static Dictionary<string, SfLeaderboardConfig> GetConfigLeaderboards()
	{
		if (_lbConfig == null)
		{
			_lbConfig = new Dictionary<string, SfLeaderboardConfig>();
			// FindObjectsOfType returns only active objects, so a config on an inactive GameObject
			// is left out.
			SfLeaderboardConfig[] obj = FindObjectsOfType(typeof(SfLeaderboardConfig)) as SfLeaderboardConfig[];

			foreach (SfLeaderboardConfig lbc in obj)
			{
				// Dictionary.Add throws when two config objects share a GameObject name. The
				// dictionary is already assigned at that point, so it stays half-filled.
				_lbConfig.Add(lbc.gameObject.name, lbc);
			}
		}
		return _lbConfig;
	}

    public static Dictionary<string, SfAchievementConfig> GetConfigAchievements()
	{
		if (_acConfig == null)
		{
			_acConfig = new Dictionary<string, SfAchievementConfig>();
			SfAchievementConfig[] obj = FindObjectsOfType(typeof(SfAchievementConfig)) as SfAchievementConfig[];

			foreach (SfAchievementConfig acfg in obj)
			{
				_acConfig.Add(acfg.gameObject.name, acfg);
			}
		}
		return _acConfig;
	}
}
