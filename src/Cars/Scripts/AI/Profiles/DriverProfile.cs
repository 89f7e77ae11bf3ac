/*
 * Describes one AI driver: name, car prefab, body, wheel and driver materials, indicator sprite
 * and colour, aggressiveness and upgrade levels. The racing and derby AI read Aggressiveness.
 */
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating;
using UnityEngine;

namespace RenviRel.AI.Profiles {
    public class DriverProfile : MonoBehaviour {
        public string Name;

        public AdvancedCar CarPrefab;

        public Material SkinBody;
        public Material SkinWheels;
        public Material SkinDriver;

        public Sprite IndicatorSprite;
        public Color IndicatorColor;

        public AggressivenessLevel Aggressiveness;

        public UpgradeLevels Levels;
    }
}
