using UnityEngine;

namespace RenviRel.Management.CarManagement.Upgrading
{
    /// <summary>
    /// Holds references to available car upgrades.
    /// </summary>
    public class CarUpgradeDatabase : ScriptableObject
    {
        /// <summary>
        /// Contains the armor upgrades.
        /// </summary>
        public CarUpgrade[] Armor;
        /// <summary>
        /// Contains the brakes upgrades.
        /// </summary>
        public CarUpgrade[] Brakes;
        /// <summary>
        /// Contains the engine upgrades.
        /// </summary>
        public CarUpgrade[] Engine;
        /// <summary>
        /// Contains the wheel upgrades.
        /// </summary>
        public CarUpgrade[] Wheels;
        /// <summary>
        /// Contains the available skins.
        /// </summary>
        public CarUpgrade[] Skins;
    }
}
