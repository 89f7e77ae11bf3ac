/*
 * GUI component that exposes its text mesh and background sprite to TutorialManager.
 */
using AwesomeEngine.Gui.Components;
using UnityEngine;

namespace RenviRel.Management.Tutorial
{
    public class TutorialToolTip : GuiComponent
    {
        public TextMesh TextMesh;
        public SpriteRenderer Background;
    }
}
