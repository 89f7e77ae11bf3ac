/*
 * Gives a time bonus that falls linearly from 1 at zero elapsed time to 0 at 120 seconds, and
 * counts as passed only below 120 seconds.
 */
using UnityEngine;

namespace RenviRel.Gameplay.GameModes.Derby.Endless.Multipliers
{
	public class TimeScoreMultiplier : ScoreMultiplier
	{
		private const float maxMultiplier = 1f;
		private const float maxTime = 120f;
        // time = 120
		public override bool GetPassed()
		{
			return Result.ElapsedTime < maxTime;
		}

        // ( 120 - 60) / 120 = 0.5
		public override float GetMultiplier()
		{
			// Past 120 seconds the ratio turns negative, and the clamp holds it at 0.
			float mul = Mathf.Clamp((maxTime - Result.ElapsedTime) / maxTime, 0f, maxMultiplier);
			return mul * maxMultiplier;
		}
		public override string ToString()
		{
			return "Time bonus";
		}
	}
}
