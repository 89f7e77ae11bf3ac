/*
 * A lane of a road, stored as an ordered chain of child transforms that serve as nodes. The first
 * child is the entry, the last child is the exit, and each node's forward axis gives the driving
 * direction at that point. Awake links the lane to the Road on its parent, and the gizmos draw the
 * segments and node arrows in the scene view.
 */
using AwesomeEngine.Tools;
using UnityEngine;

namespace RenviRel.World.Traffic.Roads
{
    public class Lane : MonoBehaviour
    {
        #region Lane connections
        public Intersection ConnectedIntersection;
        #endregion

        #region Road
        /// <summary>
        /// Null when the lane has no parent or the parent has no Road component.
        /// </summary>
        public Road Road { get; private set; }

        #endregion

        #region Nodes
        /// <summary>
        /// Every child counts as a node, so any extra child placed under the lane joins the chain.
        /// </summary>
        public int NodeCount
        {
            get { return transform.childCount; }
        }
        #endregion


        void Awake()
        {
            // Setup road reference
            if (transform.parent != null)
            {
                Road = transform.parent.GetComponent<Road>();
            }
        }

        #region Node methods
        public Transform GetNode(int index)
        {
            return transform.GetChild(index);
        }

        [ContextMenu("Delete nodes")]
        public void DeleteNodes()
        {
            // The loop runs from the last child because DestroyImmediate removes a child at once;
            // going forward would skip the child that shifts into the freed index.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                var child = transform.GetChild(i);
                DestroyImmediate(child.gameObject);
            }
        }

        /// <summary>
        /// Gets the entry node of the lane.
        /// </summary>
        /// <returns></returns>
        public Transform GetEntryNode()
        {
            // Null for a lane with no nodes; with a single node, the entry and the exit are the
            // same transform.
            if (transform.childCount > 0)
            {
                return transform.GetChild(0);
            }
            return null;
        }

        /// <summary>
        /// Gets the exit node of the lane.
        /// </summary>
        /// <returns></returns>
        public Transform GetExitNode()
        {
            if (transform.childCount > 0)
            {
                return transform.GetChild(transform.childCount - 1);
            }
            return null;
        }

        public Vector3 GetEntryDirection()
        {
            var entryNode = GetEntryNode();
            if (entryNode)
            {
                return entryNode.forward;
            }
            // A zero vector means the lane has no nodes.
            return Vector3.zero;
        }

        public Vector3 GetExitDirection()
        {
            var exitNode = GetExitNode();
            if (exitNode)
            {
                return exitNode.forward;
            }
            return Vector3.zero;
        }

        #endregion

        #region Debug methods
        protected virtual void OnDrawGizmos()
        {

            // Starts at 1 so that each pass draws the segment from node i-1 to node i. Nodes at
            // (0,0,0) and (0,0,10) give a flat cube 4 wide and 10 long, centred at (0,0.1,5).
            for (int i = 1; i < NodeCount; i++)
            {
                var node = GetNode(i);
                var previousNode = GetNode(i - 1);

                var distance = Vector3.Distance(node.position, previousNode.position);

                var direction = node.position - previousNode.position;
                var rotation = Quaternion.LookRotation(direction);
                var scale = new Vector3(4, 0, distance);
                var offset = previousNode.position + (direction * 0.5f) + new Vector3(0, 0.1f, 0);
                var cubeColor = Color.cyan;
                cubeColor.a = 0.7f;
                Gizmos.color = cubeColor;
                GizmoHelper.DrawBorderedCube(offset, scale, rotation);
            }

            // Resets the gizmo matrix so the spheres below are drawn in world space.
            Gizmos.matrix = Matrix4x4.identity;
            foreach (Transform node in transform)
            {
                if (node == null)
                {
                    continue;
                }
                var nodePosition = node.position + (node.up * 0.2f);
                Gizmos.color = Color.red;
                GizmoHelper.DrawArrow(nodePosition, nodePosition + node.transform.forward * 1.5f);
                Gizmos.DrawSphere(nodePosition, 0.3f);
            }
        }
        #endregion
    }
}
