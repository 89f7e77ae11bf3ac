/*
 * Turns device positions into movement per frame. Each Update first advances the device.
 * PixelMovement then becomes the change from the previous frame with input, and ViewportMovement
 * is the same change divided by the screen size. Without input, the stored position is dropped and
 * movement is zero, so the first frame of a new press produces no jump.
 */
using RenviRel.Input.Generic.Devices;
using UnityEngine;

namespace RenviRel.Input.Generic
{
    public class InputResolver
    {
        public Vector2 Deadzone = new Vector2(.01f, .01f);

        private Vector2 pixelMovement;

        private Vector2? previousInputPosition;

        public InputResolver()
        {
            IsTouchDevice = true;
            if (IsTouchDevice)
            {
                InputDevice = new TouchScreen();
            }
            else
            {
                InputDevice = new Mouse();
            }
        }

        public bool IsTouchDevice
        {
            get; private set;
        }

        public InputDevice InputDevice
        {
            get; set;
        }

        public Vector2 PixelMovement
        {
            get { return pixelMovement; }
            // Goes through SetMovement, so ViewportMovement always matches the pixel value.
            set { SetMovement(value); }
        }

        public Vector2 ViewportMovement
        {
            get; private set;
        }

        public InputPhase Phase
        {
            get { return InputDevice.Phase; }
        }

        public Vector2 InputPosition
        {
            get { return InputDevice.InputPosition; }
        }

        public void Update()
        {
            InputDevice.Update();
            UpdateMovement();
        }

        private void UpdateMovement()
        {
            if (!InputDevice.HasInput)
            {
                if (previousInputPosition != null)
                {
                    previousInputPosition = null;
                }
                PixelMovement = Vector2.zero;
                return;
            }
            
            // On the first frame of a press nothing is set here, so movement stays at the zero
            // left by the previous frame without input. From (100,200) to (110,195) gives (10,-5).
            if (previousInputPosition != null)
            {
                PixelMovement = InputPosition - previousInputPosition.Value;
            }
            previousInputPosition = InputPosition;
        }

        private void SetMovement(Vector2 movement)
        {
            this.pixelMovement = movement;
            // A 1000 by 500 screen turns (10,-5) into (0.01,-0.01).
            ViewportMovement = new Vector2(movement.x / Screen.width, movement.y / Screen.height);
        }
    }
}
