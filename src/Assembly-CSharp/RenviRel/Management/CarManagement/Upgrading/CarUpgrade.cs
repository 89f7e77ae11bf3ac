using UnityEngine;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar.Configurating;

namespace RenviRel.Management.CarManagement.Upgrading
{
    /// <summary>
    /// An upgrade for cars/vehicles like a better engine, nitro etc.
    /// Also holds information which skin to target.
    /// </summary>
    public class CarUpgrade : RenviRel.Shop.ShopProduct
    {
        /// <summary>
        /// Determines which car aspects the upgrade affects.
        /// </summary>
        public UpgradeLevels Levels;
        
        /// <summary>
        /// Determines whether the upgrade is a skin or not.
        /// </summary>
        public bool IsSkin { get { return this.Skin != null; } }
        /// <summary>
        /// The skin to assign to the car if the upgrade is a skin.
        /// </summary>
        public Material     Skin;
        /// <summary>
        /// Determines which skin to target.
        /// </summary>
        public CarSkinTarget SkinTarget;
    }
}
