/*
 * Follows one finger across frames. When no finger is tracked, the first touch seen is locked by
 * its fingerId. Each frame the touch with that ID is looked up again, so other fingers cannot take
 * over. Phase is mapped from Unity's TouchPhase, with Canceled treated as Ended; when the tracked
 * finger is gone, Phase becomes Void and tracking resets.
 */
using UnityEngine;

namespace RenviRel.Input.Generic.Devices
{
    public class TouchScreen : InputDevice
    {
        public UnityEngine.Touch? Touch
        {
            get; private set;
        }
        
        /// <summary>
        /// -1 means no finger is tracked.
        /// </summary>
        private int fingerID = -1;

        protected override void UpdatePhase()
        {
            UpdateTouch();
            
            if (Touch == null)
            {
                Phase = InputPhase.Void;
                // This reset also covers the tracked finger lifting while other fingers remain:
                // the next UpdateTouch locks whichever touch is first then.
                fingerID = -1;
            }
            else
            {
                switch (Touch.Value.phase)
                {
                    case TouchPhase.Began:
                        Phase = InputPhase.Began;
                        break;
                    case TouchPhase.Stationary:
                        Phase = InputPhase.Stationary;
                        break;
                    case TouchPhase.Moved:
                        Phase = InputPhase.Moved;
                        break;
                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        Phase = InputPhase.Ended;
                        break;
                }
            }
        }

        private void UpdateTouch()
        {
            // A new finger is locked only when none is tracked, and it is the touch at index 0 on
            // that frame.
            if (UnityEngine.Input.touchCount > 0 && fingerID == -1)
            {
                UnityEngine.Touch touch = UnityEngine.Input.GetTouch(0);
                fingerID = touch.fingerId;
            }
            else if (UnityEngine.Input.touchCount == 0)
            {
                fingerID = -1;
            }
            Touch = GetTouchByFingerID(fingerID);
        }

        private UnityEngine.Touch? GetTouchByFingerID(int fingerID)
        {
            if (fingerID == -1) return null;

            int touchCount = UnityEngine.Input.touchCount;
            for (int i = 0; i < touchCount; ++i)
            {
                UnityEngine.Touch touch = UnityEngine.Input.GetTouch(i);
                if (touch.fingerId != this.fingerID) continue;
                return touch;
            }

            return null;
        }

        protected override void UpdateInputPosition()
        {
            // Touch has a value here, because the base Update calls this only when Phase is not
            // Void, and that requires a found touch.
            InputPosition = Touch.Value.position;
        }
    }
}
