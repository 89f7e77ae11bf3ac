/*
 * Grid index of lanes on the XZ plane. A world position is floored into a cell of size RasterSize,
 * and each cell holds a Bucket keyed by transform. itemPositions records the cell each transform
 * was filed under, and Remove uses that stored cell instead of the current position, so an item is
 * still found after it moves.
 */
using System.Collections.Generic;
using RenviRel.World.Traffic.Roads;
using UnityEngine;

namespace RenviRel.World.Traffic
{
    public class SpatiallyPartitionedCollection
    {
        private Vector2 rasterSize = new Vector2(10f, 10f);
        public Dictionary<Vector2, Bucket<Lane>> Buckets = new Dictionary<Vector2, Bucket<Lane>>();
        private Dictionary<Transform, Vector2> itemPositions = new Dictionary<Transform, Vector2>();

        // Neighbouring raster cells, including the center cell
        public List<Vector2> Mask = new List<Vector2>
        {
            new Vector2(-1f, 0f),
            new Vector2(0f, 0f),
            new Vector2(1f, 0f),
            new Vector2(-1f, 1f),
            new Vector2(0f, 1f),
            new Vector2(1f, 1f),
            new Vector2(-1f, -1f),
            new Vector2(0f, -1f),
            new Vector2(1f, -1f)
        };

        public SpatiallyPartitionedCollection(Vector2 rasterSize)
        {
            RasterSize = rasterSize;
        }

        public Vector2 RasterSize
        {
            get { return rasterSize; }
            private set { rasterSize = value; }
        }

        public void Add(Lane item)
        {
            Add(item, item.transform);
        }

        /// <summary>
        /// A transform that is already in its target bucket is ignored, so adding it twice does not
        /// create a duplicate.
        /// </summary>
        public void Add(Lane item, Transform transform)
        {
            var rasterPosition = GetPositionOnRaster(transform.position);
            var bucket = GetBucket(rasterPosition);
            if (!bucket.Items.ContainsKey(transform))
            {
                bucket.Items.Add(transform, item);
                itemPositions[transform] = rasterPosition;
            }
        }

        public void Remove(Lane item, Transform transform)
        {
            // The transform must have been added first; the dictionary indexer throws otherwise.
            var rasterPosition = itemPositions[transform];
            Bucket<Lane> bucket;
            if (Buckets.TryGetValue(rasterPosition, out bucket))
            {
                bucket.Items.Remove(transform);
            }
            itemPositions.Remove(transform);
        }

        public void ClearBucket(Vector2 rasterPosition)
        {
            Buckets.Remove(rasterPosition);
        }

        /// <summary>
        /// Creates and stores an empty bucket for a cell not seen before, so a lookup can also add
        /// an entry to Buckets.
        /// </summary>
        public Bucket<Lane> GetBucket(Vector2 rasterPosition)
        {
            if (!Buckets.ContainsKey(rasterPosition))
            {
                Buckets[rasterPosition] = new Bucket<Lane>();
            }
            return Buckets[rasterPosition];
        }

        public Vector2 GetPositionOnRaster(Vector3 position)
        {
            // With a 10x10 raster, (25, 3, -4) maps to cell (2, -1) because Floor(-0.4) is -1; the
            // y coordinate is ignored.
            return new Vector2(Mathf.Floor(position.x / RasterSize.x), Mathf.Floor(position.z / RasterSize.y));
        }

        public Vector3 GetPositionInWorld(Vector2 rasterPosition)
        {
            // Returns the cell's minimum corner at height zero: cell (2, -1) gives (20, 0, -10).
            return new Vector3(rasterPosition.x * RasterSize.x, 0f, rasterPosition.y * RasterSize.y);
        }
    }
}
