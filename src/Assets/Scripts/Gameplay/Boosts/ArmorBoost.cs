/*
 * Gives the car armor equal to the share of its max health above 1x; with 100 max health and a
 * multiplier of 1.2, armor and max armor both become 20.
 */
using UnityEngine;
using RenviRel.Cars.DerbyCar;

namespace RenviRel.Gameplay.Boosts
{
	public class ArmorBoost : CarBoost
	{
		public float ArmorMultiplier = 1.2f;
		
		public override void ApplyToCar (DerbyCar car)
		{
			float maxHealth = car.VehicleDamage.MaxHealth;
			float armorAmount = maxHealth * (ArmorMultiplier - 1);
			
			car.VehicleDamage.Armor = armorAmount;
			car.VehicleDamage.MaxArmor = armorAmount;
		}
	}
}
