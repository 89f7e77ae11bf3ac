/*
 * Reverses the base slider's sense: the pointer is reset and springs back to 0 instead of to the
 * resting position. Input reports deceleration, strongest just below restingPosition and falling
 * to 0 at the bottom, and it is negative above the resting point.
 */
namespace RenviRel.Gui.Hud.Components
{
    using UnityEngine;

    public class DecelerationSlider : AccelerationSlider
    {
        public override float Input
        {
            get
            {
                if (this.pointerPosition >= this.restingPosition)
                {
                    return -this.GetUpperInput();
                }
                else
                {
                    return this.GetLowerInput();
                }
            }
        }

        public override void Refresh()
        {
            this.PointerPosition = 0;
        }

        protected override void UpdateComponent()
        {
            if (!IsDown && this.resetOnRelease)
            {
                this.PointerPosition = Mathf.Lerp(this.PointerPosition, 0, Time.deltaTime * this.resetSpeed);
            }
        }

        protected override float GetLowerInput()
        {
            // Inverts the base reading after the base dead zone has been applied. With rest 0.25,
            // a pointer at 0.2 gives a base of 0.2 and so 0.8. A pointer just under rest gives a
            // base of 0 and so 1, and a pointer at 0 gives 0.
            float input = 1 - base.GetLowerInput();
            return input < this.deadZone ? 0 : input;
        }
    }
}
