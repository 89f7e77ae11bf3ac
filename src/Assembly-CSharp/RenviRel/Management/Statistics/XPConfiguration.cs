using System;
using UnityEngine;

namespace RenviRel.Management.Statistics
{
    /// <summary>
    /// XP configuration, defined by an animation curve.
    /// Used to define the required XP to advance each level.
    /// </summary>
    [Serializable]
	public class XPConfiguration
    {
        /// <summary>
        /// The XP curve, should be set in the editor.
        /// Can be used to customize the required XP to advance each level.
        /// </summary>
        public AnimationCurve XPCurve;

        /// <summary> 
        /// A scale factor to readjust the relative XP required for the higher levels.
        /// </summary>
		public float XPScale = 1.0f;

        /// <summary>
        /// Gets the start level.
        /// </summary>
        /// <value>
        /// The start level.
        /// </value>
        public int MinLevel { get; private set; }

        /// <summary>
        /// Gets the end level.
        /// </summary>
        /// <value>
        /// The end level.
        /// </value>
        public int MaxLevel { get; private set; }
        
        /// <summary>
        /// Gets the max level XP.
        /// </summary>
        /// <value>
        /// The max level XP.
        /// </value>
        public int MaxLevelXP { get; private set; }
        
        /// <summary>
        /// Gets the first level XP.
        /// </summary>
        /// <value>
        /// The first level XP.
        /// </value>
        public int MinLevelXP { get; private set; }

        /// <summary>
        /// Initialize the configuration, should be called before use.
        /// 
        /// Analyzes the XP curve and assigns MaxLevel, MaxLevelXP and
        /// other initial XPConfiguration values.
        /// </summary>
		public void Initialize()
        {
			// precalculate some of the configuration values for fast retrieval
			Keyframe[] keys = XPCurve.keys;
            // The curve needs at least one key, or this throws. AnimationCurve keeps keys sorted
            // by time, so the first and last keys hold the lowest and highest level.
            Keyframe firstKey = keys[0];
            Keyframe lastKey = keys[keys.Length - 1];

			// Key times are rounded to whole levels, so a key placed at 0.6 counts as level 1.
			MinLevel = Mathf.RoundToInt(firstKey.time);
			MaxLevel = Mathf.RoundToInt(lastKey.time);

            // This only warns; a different start level is still accepted.
            if (MinLevel != 1)
            {
                Debug.LogWarning("Minimum player level is not 1 (not recommended).");
            }

			MinLevelXP = GetXP(MinLevel);
            MaxLevelXP = GetXP(MaxLevel);
        }

        /// <summary>
        /// Gets the level XP.
        /// </summary>
        /// <returns>
        /// The XP.
        /// </returns>
        /// <param name='level'>
        /// Level.
        /// </param>
        public int GetXP(int level)
        {
            // The curve is sampled at the whole level, scaled, then rounded. For example, a curve
            // value of 150.4 with scale 2 gives 300.8, which returns 301. Exact halves round to
            // the even integer.
            return Mathf.RoundToInt(XPCurve.Evaluate(level) * XPScale);
        }
    }
}
