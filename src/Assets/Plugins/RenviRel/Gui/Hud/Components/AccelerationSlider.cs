/*
 * Turns a vertical drag on a GUI component into a signed input value. The pointer position is a
 * 0..1 fraction along the slider. UpdatePressedDown converts the touch into that fraction, and
 * UpdatePointer places the pointer sprite between the two limit points taken from GetBottomRight
 * and GetTopRight. Input compares the pointer with restingPosition: above it the value is positive
 * and reaches 1 at the top, below it the value is negative and reaches -1 at the bottom. Readings
 * smaller than deadZone give 0. When the slider is released with resetOnRelease set, the pointer
 * eases back to the resting position.
 */
namespace RenviRel.Gui.Hud.Components
{
    using AwesomeEngine.Gui.Components;
    using UnityEngine;

    [RequireComponent(typeof(BoxCollider))]
    [RequireComponent(typeof(SpriteRenderer))]
    public class AccelerationSlider : GuiComponent
    {
        public enum SlideDirection
        {
            BottomToTop,
            TopToBottom,
        }

        public SlideDirection slideDirection;

        [Range(0, 10)]
        public float resetSpeed = 6;

        [Range(0, 1)]
        public float deadZone = 0.02f;
            
        public bool resetOnRelease = true;

        public Sprite pointerSprite;
        public SpriteRenderer pointer;

        [Range(0, 1)]
        public float restingPosition = 0.25f;

        /// <summary>
        /// Fraction along the slider, from the lower limit (0) to the upper limit (1).
        /// </summary>
        protected float pointerPosition;

        protected Vector2 sizeOnScreen;

        protected Vector3 lowerLimit;
        protected Vector3 upperLimit;
        protected SpriteRenderer spriteRenderer;

        /// <summary>
        /// Setting this moves the pointer sprite at once, so every change made through the property
        /// also updates the visuals.
        /// </summary>
        public float PointerPosition
        {
            get
            {
                return pointerPosition;
            }

            set
            {
                pointerPosition = value;
                UpdatePointer();
            }
        }

        public float RestingPosition
        {
            get
            {
                return restingPosition;
            }

            set
            {
                // Clamped to 0..1 here. The serialized field itself is held to that range only by
                // the inspector attribute.
                restingPosition = Mathf.Clamp(value, 0, 1);
            }
        }

        public virtual float Input
        {            
            get
            {
                // A pointer exactly at rest takes the upper branch, which gives 0.
                if (this.pointerPosition >= this.restingPosition)
                {
                    return this.GetUpperInput();
                }
                else
                {
                    return -this.GetLowerInput();
                }
            }
        }


        protected override void AwakeComponent()
        {
            if (this.pointer == null)
            {
                this.CreatePointer();
            }

            this.spriteRenderer = this.GetComponent<SpriteRenderer>();
            // The slider draws at sorting order 1 and the created pointer at 2, so the pointer
            // shows above it.
            this.spriteRenderer.sortingOrder = 1;

            this.pointer.sprite = this.pointerSprite;

            this.ResetPointer();
        }

        protected override void StartComponent()
        {
            // The limits depend on the component's size on screen and are worked out once here, so
            // later size changes are not picked up.
            this.ConfigureLimits();
        }

        private void CreatePointer()
        {
            GameObject obj = new GameObject("Pointer", typeof(SpriteRenderer));

            obj.transform.parent = this.transform;
            obj.transform.position = this.transform.position;
            obj.transform.rotation = Quaternion.identity;

            this.pointer = obj.GetComponent<SpriteRenderer>();
            this.pointer.sprite = this.pointerSprite;
            this.pointer.sortingOrder = 2;
            this.pointer.gameObject.layer = this.gameObject.layer;
        }

        private void ConfigureLimits()
        {
            this.sizeOnScreen = GetSizeOnScreen();

            if (this.slideDirection == SlideDirection.BottomToTop)
            {
                this.lowerLimit = GetBottomRight();
                this.upperLimit = GetTopRight();
            }
            else if (this.slideDirection == SlideDirection.TopToBottom)
            {
                // For TopToBottom the limits swap, so progress 0 is at the top corner and 1 at the
                // bottom.
                this.lowerLimit = GetTopRight();
                this.upperLimit = GetBottomRight();
            }
        }

        protected virtual void ResetPointer()
        {
            this.PointerPosition = this.restingPosition;
        }

        protected override void UpdateComponent()
        {
            if (!IsDown && resetOnRelease)
            {
                // Each frame covers deltaTime * resetSpeed of the gap back to rest while the
                // slider is not held.
                this.PointerPosition = Mathf.Lerp(this.PointerPosition, this.RestingPosition, Time.deltaTime * resetSpeed);
            }
        }

        public override void UpdatePressedDown(Vector3 inputPosition)
        {
            this.UpdateProgress(inputPosition);
        }

        private void UpdateProgress(Vector3 inputPosition)
        {
            Vector3 position = GetRelativeInputPosition(inputPosition);

            if (slideDirection == SlideDirection.TopToBottom)
            {
                // With an on-screen height of 200 and a relative y of 50, TopToBottom uses 150,
                // which gives progress 0.75.
                position.y = sizeOnScreen.y - position.y;
            }

            // Clamped so that a drag past either end pins the pointer at 0 or 1.
            this.PointerPosition = Mathf.Clamp(position.y / sizeOnScreen.y, 0, 1);
        }

        private void UpdatePointer()
        {
            Vector3 position = Vector3.Lerp(lowerLimit, upperLimit, this.pointerPosition);
            // The pointer is centred horizontally on the component's bounds; only its height
            // follows the limits.
            position.x = this.Bounds.center.x;

            this.pointer.transform.position = position;
        }

        protected override void UpdateBoundsAutomatic()
        {
            this.Bounds = base.GetBounds(this.gameObject);
        }

        protected virtual float GetUpperInput()
        {
            // With rest 0.25 and pointer 0.625, the offset 0.375 divided by 0.75 gives 0.5; a
            // pointer at 1 gives 1.
            float offset = this.pointerPosition - this.restingPosition;
            float input = offset / (1 - this.restingPosition);
            // With deadZone 0.02 and rest 0.25, a pointer at 0.26 gives about 0.013, which reads
            // as 0.
            return input < this.deadZone ? 0 : input;
        }
        
        protected virtual float GetLowerInput()
        {
            float offset = this.restingPosition - this.pointerPosition;
            // With rest 0.25 and pointer 0.125, this gives 0.125 / 0.25 = 0.5, which Input negates
            // to -0.5. A pointer at 0 gives 1.
            float input = offset / this.restingPosition;
            return input < this.deadZone ? 0: input;
        }
    }
}
