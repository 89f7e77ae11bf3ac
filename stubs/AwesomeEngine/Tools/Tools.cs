// Stand-ins for AwesomeEngine.Tools: a live list of a transform's children, gizmo drawing (nothing is drawn),
// the hinge a door part gets, and a named section of a split box collider.
using UnityEngine;

namespace AwesomeEngine.Tools
{
    /// <summary>The children of a transform, in hierarchy order.</summary>
    public class TransformCollection
    {
        private readonly Transform root;

        public TransformCollection(Transform root)
        {
            this.root = root;
        }

        public int Count { get { return root.childCount; } }

        public Transform this[int index] { get { return root.GetChild(index); } }
    }

    public static class GizmoHelper
    {
        public static void DrawBorderedCube(Vector3 position, Vector3 scale, Quaternion rotation) { }

        public static void DrawArrow(Vector3 from, Vector3 to) { }
    }
}

namespace AwesomeEngine.Tools.BoxColliderSplitter
{
    /// <summary>A section of a vehicle's split box collider, named after its object (e.g. "Front").</summary>
    public class BoxColliderSection : MonoBehaviour
    {
        public string Name { get { return name; } }
    }
}
