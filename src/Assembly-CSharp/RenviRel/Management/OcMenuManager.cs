/*
 * Adds game-specific behaviour to the menu manager: an upgrade notifier is spawned under the menu
 * transform at awake, and a visible message box is closed before another menu activates. The
 * message box menu itself never raises the menu-changed event.
 */
using RenviRel.Gui.Components;
using RenviRel.Gui.MessageBox;
using AwesomeEngine.Core;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.Mission;
using AwesomeEngine.Gui.Menu;
using UnityEngine;

namespace RenviRel.Management
{
	public class OcMenuManager : MenuManager
	{
		public UpgradeInstalledNotifier UpgradeInstallerNotifier;
		
		protected override void AwakeManager ()
		{
			base.AwakeManager();
			
			UpgradeInstalledNotifier notifier = Instantiate(this.UpgradeInstallerNotifier, this.MenuTransform.position, this.MenuTransform.rotation) as UpgradeInstalledNotifier;
			notifier.transform.parent = this.MenuTransform;
		}
		
		public override Menu ActivateMenu (Menu menu, bool hideCurrentMenu)
		{
			// Message box is visible. Close:
			MessageBox messageBox = MessageBox.Instance;
			if (messageBox != null && messageBox.IsActive)
				messageBox.Close();
			
			return base.ActivateMenu (menu, hideCurrentMenu);
		}
		
		protected override void FireOnChangedEvent (Menu menu)
		{
			// Activating the message box is therefore not reported to change listeners.
			if (MessageBox.Instance != null && menu == MessageBox.Instance)
				return;
			
			base.FireOnChangedEvent (menu);
		}
	}
}
