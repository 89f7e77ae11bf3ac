using AwesomeEngine.Gui.Components;
using UnityEngine;

namespace RenviRel.Management.Tutorial
{
    /// <summary>
    /// The placement of a GuiComponent before the tutorial moved it to the front.
    /// </summary>
    public class ComponentInfo
    {
        public GuiComponent GuiComponent;
        public Vector3 LocalPosition;
        public bool UseScreenPosition;
    }
}
