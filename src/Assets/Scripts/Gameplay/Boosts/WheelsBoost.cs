/*
 * Makes the car's wheels invulnerable by setting a flag on its vehicle damage component.
 */
using RenviRel.Cars.DerbyCar;

namespace RenviRel.Gameplay.Boosts
{
	public class WheelsBoost : CarBoost
	{
		public override void ApplyToCar(DerbyCar car)
		{
			car.VehicleDamage.AreWheelsInvulnerable = true;
		}
	}
}
