/*
 * Works out score bonuses from an EndlessWaveResult assigned to Result. Each multiplier reports
 * whether it applies and what fraction it adds. GetCombinedMultiplier starts at 1 and adds the
 * fraction of every multiplier that passes. Example: full health (0.5) plus a best smash of 7.5
 * damage (0.15) gives 1.65 from these two alone.
 */
namespace RenviRel.Gameplay.GameModes.Derby.Endless.Multipliers
{
    using System.Collections.Generic;

    using UnityEngine;

    public class BestSmashScoreMultiplier : ScoreMultiplier
    {
        const float maxMultiplier = 0.3f;
        const float maxSmashDamage = 15f;

        public override bool GetPassed()
        {
            return Result.HighestSmashDamage > 0f;
        }

        public override float GetMultiplier()
        {
            // The smash is capped at 15 damage, so any hit of 15 or more earns the full 0.3.
            return Mathf.Clamp(Result.HighestSmashDamage / maxSmashDamage, 0f, 1f) * maxMultiplier;
        }

        public override string ToString()
        {
            return "Best smash bonus";
        }
    }

    public class HealthScoreMultiplier : ScoreMultiplier
    {
        const float maxMultiplier = 0.5f;

        public override bool GetPassed()
        {
            // Always applies. The amount scales linearly with the health left, from 0 to 0.5.
            return true;
        }

        public override float GetMultiplier()
        {
            return Result.HealthLeftNormalized * maxMultiplier;
        }

        public override string ToString()
        {
            return "Health bonus";
        }
    }

    public abstract class ScoreMultiplier
    {
        public EndlessWaveResult Result { get; set; }
        /// <summary>
        /// Reads GetPassed each time it is accessed, so it follows the current Result.
        /// </summary>
        public bool Passed { get { return GetPassed(); } }

        public abstract bool GetPassed();
        public abstract float GetMultiplier();

        public abstract override string ToString();

        public static float GetCombinedMultiplier(List<ScoreMultiplier> scoreMultipliers)
        {
            var multi = 1f;

            for (int i = 0; i < scoreMultipliers.Count; i++)
            {
                var scoreMulti = scoreMultipliers[i];

                if (scoreMulti.Passed)
                {
                    multi += scoreMulti.GetMultiplier();
                }
            }

            return multi;
        }
    }
}
