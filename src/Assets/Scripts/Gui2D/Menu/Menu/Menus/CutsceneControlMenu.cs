/*
 * Menu that holds a skip button reference and adds no behaviour of its own.
 */
using UnityEngine;

using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using AwesomeEngine.Core.Managers;

namespace RenviRel.Gui.Menus {
	public class CutsceneControlMenu : AwesomeEngine.Gui.Menu.Menu {
		public Button ButtonSkip;
	}
}
