/*
 * Gives a round bonus that grows by 0.25 for each wave after the first, and always counts as
 * passed.
 */
using UnityEngine;

namespace RenviRel.Gameplay.GameModes.Derby.Endless.Multipliers
{
	public class WaveScoreMultiplier : ScoreMultiplier
	{
		private const float multAddPerWave = .25f;
        
		public override bool GetPassed()
		{
			return true;
		}

        // wave 0 = (0 - 1) * 0.25 = -0.25
        // wave 1 = (1 - 1) * 0.25 =  0
		public override float GetMultiplier()
		{
			// Wave 5 gives (5 - 1) * 0.25 = 1.
			return (Result.WaveReached -1) * multAddPerWave;
		}

		public override string ToString()
		{
			return "Round bonus";
		}
	}
}
