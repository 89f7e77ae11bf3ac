/*
 * Extends GuiManager so that while an SfAd ad is active, the GUI camera is switched off and the
 * base GUI update is skipped. Once no ad is active, the camera returns and the base update runs.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui;
using UnityEngine;

namespace RenviRel.Gui
{
    public class OcGuiManager : GuiManager
    {
        protected override void UpdateManager()
        {
            SetCameraEnabled(!SfAd.IsAdActive());
            if (SfAd.IsAdActive()) return;

            base.UpdateManager();
        }

        public void SetCameraEnabled(bool enabled)
        {
            // The flag is written only when it actually changes.
            if (GuiCamera.enabled && !enabled)
            {
                GuiCamera.enabled = false;
            }
            else if (!GuiCamera.enabled && enabled)
            {
                GuiCamera.enabled = true;
            }
        }
    }
}
