/*
 * Maps the left mouse button to InputPhase values. The press frame is Began, and a held button is
 * Moved or Stationary depending on whether the cursor moved since the recorded position. The
 * release frame is Ended, and every other frame is Void.
 */
using UnityEngine;

namespace RenviRel.Input.Generic.Devices
{
    public class Mouse : InputDevice
    {
        /// <summary>
        /// Updated only on frames with input, so the Moved check compares with the last frame that
        /// had input; held at (10,10) and then at (12,10) the next frame gives Moved.
        /// </summary>
        private Vector3 previousMousePosition;

        protected override void UpdatePhase()
        {
            if (UnityEngine.Input.GetMouseButtonDown(0))
                Phase = InputPhase.Began;
            else if (UnityEngine.Input.GetMouseButton(0))
            {
                if (UnityEngine.Input.mousePosition != previousMousePosition)
                {
                    Phase = InputPhase.Moved;
                }
                else
                {
                    Phase = InputPhase.Stationary;
                }
            }
            else if (UnityEngine.Input.GetMouseButtonUp(0))
                Phase = InputPhase.Ended;
            else
                Phase = InputPhase.Void;
        }

        protected override void UpdateInputPosition()
        {
            InputPosition = UnityEngine.Input.mousePosition;
            previousMousePosition = UnityEngine.Input.mousePosition;
        }
    }
}
