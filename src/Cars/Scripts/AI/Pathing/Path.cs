/*
 * Lazily builds a TransformCollection from this object's transform on first access and reuses it
 * as the path's nodes.
 */
using AwesomeEngine.Tools;
using UnityEngine;

namespace RenviRel.AI.Pathing {
    public class Path : MonoBehaviour {
        private TransformCollection nodes;

        public TransformCollection Nodes {
            get { return nodes ?? (nodes = new TransformCollection(transform)); }
        }
    }
}
