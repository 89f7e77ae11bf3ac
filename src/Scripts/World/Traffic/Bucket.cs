using System.Collections.Generic;
using UnityEngine;

namespace RenviRel.World.Traffic
{
    /// <summary>
    /// The items in one raster cell of a SpatiallyPartitionedCollection, by their transform.
    /// </summary>
    public class Bucket<T>
    {
        public Dictionary<Transform, T> Items = new Dictionary<Transform, T>();
    }
}
