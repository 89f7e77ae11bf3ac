using UnityEngine;

namespace RenviRel.World.Traffic.Roads
{
    /// <summary>
    /// A crossing that lanes lead into.
    /// </summary>
    public class Intersection : MonoBehaviour
    {
    }
}
