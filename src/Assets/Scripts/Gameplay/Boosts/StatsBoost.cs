/*
 * Adds this boost's upgrade levels to the configurator's current levels, then reapplies the
 * upgrades so the car reflects the summed levels.
 */
using UnityEngine;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating;
using RenviRel.Cars.DerbyCar;

namespace RenviRel.Gameplay.Boosts
{
	public class StatsBoost : CarBoost
	{
		public UpgradeLevels UpgradeLevels;
		
		public override void ApplyToCar (DerbyCar car)
		{
			CarConfigurator configurator = car.Configurator;
			configurator.UpgradeLevels += UpgradeLevels;
			configurator.ApplyUpgrades();
		}
	}
}
