/*
 * Abstract base for roads that own a list of Lane components; subclasses decide through
 * GetConnectingLane how lanes join. A lane can be matched by the distance from another lane's exit
 * to its entry, or picked by distance and heading from a transform. CreateLane builds a new lane
 * child that is aligned with the road.
 */
using System.Collections.Generic;
using AwesomeEngine.Core;
using UnityEngine;

namespace RenviRel.World.Traffic.Roads
{
	// Base class for all roads
	// All roads contain lanes
	public abstract class Road : MonoBehaviour
	{
		public List<Lane> Lanes = new List<Lane>();
		
		protected Road()
		{
		}

        /// <summary>
        /// Returns the lane whose entry node is nearest to the given lane's exit node. Lanes
        /// without nodes are skipped, and the result is null when no lane qualifies. The given lane
        /// must have at least one node.
        /// </summary>
        protected Lane FindClosestLane(Lane lane)
        {
            float minDistance = float.MaxValue;
            Lane closestLane = null;
            foreach (Lane connectingLane in Lanes)
            {
                if (connectingLane.GetEntryNode() == null)
                {
                    continue;
                }
                float distance = Vector3.Distance(lane.GetExitNode().position, connectingLane.GetEntryNode().position);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestLane = connectingLane;
                }
            }
            return closestLane;
        }

	    /// <summary>
	    /// Gets the connecting lane to specified lane for this road.
	    /// </summary>
	    /// <param name="lane">The lane.</param>
	    /// <returns></returns>
        public abstract Lane GetConnectingLane(Lane lane);

		
		
		#region Lane creation methods
		protected Lane CreateLane(string laneName)
		{
			var laneGameObject = new GameObject(laneName);

			var laneTransform = laneGameObject.transform;
			// The parent is set before AddComponent so that Lane.Awake, which runs during
			// AddComponent while the road is active, finds this Road. The identity local transform
			// puts the lane in the road's frame.
			laneTransform.parent = transform;
			laneTransform.localPosition = Vector3.zero;
			laneTransform.localRotation = Quaternion.identity;
			laneTransform.localScale = Vector3.one;
			
			// The new lane is returned without being added to Lanes.
			return laneGameObject.AddComponent<Lane>();
		}
		#endregion

        #region Debug methods
	    protected virtual void OnDrawGizmos()
	    {
	    }

        #endregion

        #region Lane Overrides


        public Lane GetClosestLane(Transform trans)
        {
            return GetClosestFacingLane(trans, 180f);
        }

        /// <summary>
        /// A lane qualifies when its entry node lies within maxAngle of trans.forward and its
        /// rotation differs from trans.rotation by at most maxAngle; the nearest qualifying entry
        /// wins. With 180, both angle tests always pass, so the result is the nearest lane that has
        /// nodes.
        /// </summary>
        public Lane GetClosestFacingLane(Transform trans, float maxAngle)
        {
            float minDistance = float.MaxValue;
            Lane closestLane = null;
            foreach (Lane lane in Lanes)
            {
                var entryNode = lane.GetEntryNode();
                if (entryNode == null)
                {
                    continue;
                }
                var nodeToPosition = entryNode.position - trans.position;
                float nodeAngle = Vector3.Angle(nodeToPosition, trans.forward);
                float nodeDistance = Vector3.Distance(trans.position, entryNode.position);
                float facingRotation = Quaternion.Angle(entryNode.rotation, trans.rotation);

                if (nodeAngle <= maxAngle && (nodeDistance < minDistance && facingRotation <= maxAngle))
                {
                    closestLane = lane;
                    minDistance = nodeDistance;
                }
            }

            return closestLane;
        }
        #endregion
    }
}
