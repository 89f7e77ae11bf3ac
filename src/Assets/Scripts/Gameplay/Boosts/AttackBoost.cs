/*
 * Sets the car's attack damage multiplier to AttackMultiplier, replacing the previous value rather
 * than adding to it.
 */
using UnityEngine;
using RenviRel.Cars.DerbyCar;

namespace RenviRel.Gameplay.Boosts
{
	public class AttackBoost : CarBoost
	{
		public float AttackMultiplier = 1.2f;
		
		public override void ApplyToCar(DerbyCar car)
		{
			car.VehicleDamage.AttackDamageMultiplier = AttackMultiplier;
		}
	}
}
