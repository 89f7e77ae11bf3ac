/*
 * Asset that holds a list of AdvancedCar prefabs.
 */
using System.Collections.Generic;
using UnityEngine;
using AwesomeEngine.Props.Vehicles.Cars.AdvancedCar;

namespace RenviRel.Management.CarManagement
{
    public class CarDatabase : ScriptableObject
    {
        public List<AdvancedCar> Cars;
    }
}
