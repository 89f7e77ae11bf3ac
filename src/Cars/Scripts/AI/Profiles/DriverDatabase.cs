/*
 * ScriptableObject asset holding a list of driver profiles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RenviRel.AI.Profiles {
    public class DriverDatabase : ScriptableObject {
        public List<DriverProfile> DriverProfiles;
    }
}
