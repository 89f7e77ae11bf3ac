/*
 * Stores this boost on the car, so the car carries MaxNitroTime and DamageToNitroRatio along with
 * it.
 */
using UnityEngine;
using RenviRel.Cars.DerbyCar;

namespace RenviRel.Gameplay.Boosts
{
	public class NitroBoost : CarBoost
	{
		public float MaxNitroTime = 10;
		public float DamageToNitroRatio = 0.2f;
		
		public override void ApplyToCar(DerbyCar car)
		{
			car.NitroBoost = this;
		}
	}
}
