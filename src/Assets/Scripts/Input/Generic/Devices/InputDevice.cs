/*
 * Base class for input sources that report a single pointer. Update first lets the subclass set
 * Phase, then reads the position only when Phase is not Void, so InputPosition keeps its last
 * value while nothing is pressed.
 */
using UnityEngine;

namespace RenviRel.Input.Generic.Devices
{
    public abstract class InputDevice
    {
        public InputPhase Phase
        {
            get; protected set;
        }

        public bool HasInput
        {
            get { return Phase != InputPhase.Void; }
        }

        public Vector2 InputPosition
        {
            get; protected set;
        }

        public void Update()
        {
            UpdatePhase();
            if (HasInput)
            {
                UpdateInputPosition();
            }
        }

        protected abstract void UpdatePhase();
        protected abstract void UpdateInputPosition();
    }
}
