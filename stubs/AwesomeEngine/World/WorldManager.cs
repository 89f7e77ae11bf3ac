// Stand-in for AwesomeEngine's world: the players (the first is the main one) and what each controls.
using AwesomeEngine.Gameplay;
using AwesomeEngine.World;
using UnityEngine;

namespace AwesomeEngine.Gameplay
{
    /// <summary>Something a player can control, e.g. a vehicle.</summary>
    public class Controllable : MonoBehaviour { }
}

namespace AwesomeEngine.World
{
    public class Player : MonoBehaviour
    {
        public virtual Controllable Controllable { get; set; }

        /// <summary>The transform of what the player controls, else the player's own.</summary>
        public Transform GetTransform()
        {
            return Controllable != null ? Controllable.transform : transform;
        }

        /// <summary>Whether the player's input reaches what it controls.</summary>
        public bool ProcessInput { get; set; } = true;
    }
}

namespace AwesomeEngine.Core.Managers
{
    public class WorldManager : Manager<WorldManager>
    {
        /// <summary>The level's ground, whose bounds give the level's size.</summary>
        public Collider Ground;

        public Player MainPlayer { get; private set; }

        public T AddPlayer<T>() where T : Player
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.transform.parent = transform;
            T player = go.AddComponent<T>();
            if (MainPlayer == null)
                MainPlayer = player;
            return player;
        }
    }
}
