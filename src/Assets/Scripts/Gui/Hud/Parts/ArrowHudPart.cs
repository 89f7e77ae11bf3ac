/*
 * Exposes a distance label and an objective pointer for other code to update.
 */
using UnityEngine;
using AwesomeEngine.Gui.Hud.Parts;
using AwesomeEngine.Gui.Hud.Components;
using AwesomeEngine.Gui.Components;

namespace RenviRel.Gui.Hud.Parts {
	public class ArrowHudPart : HudPart {
		
		public TextMesh TextDistance;
		public ObjectivePointer Pointer;
	}
}
