// Stand-in additions for the Sparrow/SDK scripts: Unity 4's GameObject.renderer shortcut.
namespace UnityEngine
{
    public partial class GameObject
    {
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
    }
}
