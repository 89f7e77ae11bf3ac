/*
 * Exposes a current-time label and a damage bar for other code to update.
 */
using UnityEngine;
using RenviRel.Gui.Hud.Components;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Hud.Parts;

namespace RenviRel.Gui.Hud.Parts {
	public class DamageAndTimeHud : HudPart {
		
		public TextMesh TextCurrentTime;
		public Bar BarDamage;
		
	}
}
