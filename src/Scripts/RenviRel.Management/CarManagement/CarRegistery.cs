/*
 * CarSkin pairs an ID and a material with the part of a car it targets, and applies that material
 * through the car's visuals component. Apply(car) fetches VehicleVisuals and hands it to
 * Apply(visuals), which picks the body, driver or wheel setter from Target.
 */
using UnityEngine;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Components;

namespace RenviRel.Management.CarManagement
{
    public class CarSkin
    {
        public string ID;
        public Material Material;
        public CarSkinTarget Target;
        public void Apply(AdvancedCarVisuals visuals)
        {
            // A Target with no matching case leaves the visuals unchanged.
            switch (Target)
            {
                case CarSkinTarget.Body:
                    visuals.SetBodySkin(Material);
                    break;
                case CarSkinTarget.Driver:
                    visuals.SetDriverSkin(Material);
                    break;
                case CarSkinTarget.Wheels:
                    visuals.SetWheelSkin(Material);
                    break;
            }
        }

        public void Apply(AdvancedCar car)
        {
            AdvancedCarVisuals visuals = car.VehicleVisuals;
            Apply(visuals);
        }
    }

}
