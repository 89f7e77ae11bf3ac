using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Components;
using RenviRel.Management.Tutorial;

namespace DerbyStart
{
    /// <summary>The tutorial's part of the screen.</summary>
    public static partial class Scenes
    {
        /// <summary>The component the tutorial's arrow points at while a tip shows (the tip's text is among the texts).</summary>
        public static string TutorialStatus()
        {
            TutorialManager tutorial = Manager<TutorialManager>.Instance;
            if (tutorial == null || !tutorial.gameObject.activeInHierarchy) return string.Empty;
            GuiComponent target = Private<GuiComponent>(tutorial, "arrowTarget");
            return target != null ? "arrow: " + target.name + "\n" : string.Empty;
        }
    }
}
