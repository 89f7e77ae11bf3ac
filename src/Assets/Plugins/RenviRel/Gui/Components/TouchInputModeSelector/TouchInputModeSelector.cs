/*
 * Lays out a set of touch-input mode option buttons that fan out from a root and fold back in.
 * Awake gathers the options under OptionsRoot and subscribes to each button's click. Toggle,
 * Expand and Contract stop any running animation, switch the option colliders on or off, and start
 * UpdateSlide, which eases SlideProgress between 0 and 1. Each change to SlideProgress goes
 * through SetProgress to UpdateVisuals, which scales the root and spaces the options along
 * SlideDirection. While enabled, the selector refreshes the options when the profile's touch input
 * mode changes, and it contracts when the GUI reports a click on nothing.
 */
namespace RenviRel.Gui.Components.TouchInputModeSelector
{
    using System.Collections;
    using AwesomeEngine.Core.Managers;
    using AwesomeEngine.Gui;
    using AwesomeEngine.Gui.Components;
    using RenviRel.Input.Touch;
    using RenviRel.Management.Statistics;
    using UnityEngine;

    public class TouchInputModeSelector : MonoBehaviour
    {
        /// <summary>
        /// Distance from the target at which UpdateSlide stops easing. Without it the Lerp would
        /// approach 0 or 1 without ever reaching it.
        /// </summary>
        private const float slideDeadZone = 0.001f;

        public Transform OptionsRoot;
        public bool UseSliding = true;

        public Vector3 SlideDirection = Vector3.up;
        public float SlideSpeed = 8f;
        public Vector3 SlideSpacing = new Vector3(0.85f, 0.85f, 0.85f);
        public Vector3 SlideStartScale = Vector3.zero;
        public Vector3 SlideEndScale = new Vector3(1.5f, 1.5f, 1.5f);

        /// <summary>
        /// Serialized with a 0..1 range so it shows in the inspector. Setting it there does not lay
        /// out the options until UpdateVisuals runs, for example from its context menu.
        /// </summary>
        [Range(0, 1)]
        [SerializeField]
        private float slideProgress;

        private TouchInputModeOption[] Options;
        private bool isExpanded;
        private bool isShuttingDown;

        public float SlideProgress
        {
            get
            {
                return this.slideProgress;
            }

            set
            {
                this.SetProgress(value);
            }
        }

        private void Awake()
        {
            // Options are gathered once, so options added under OptionsRoot later are neither laid
            // out nor bound.
            this.Options = this.OptionsRoot.GetComponentsInChildren<TouchInputModeOption>();

            for (int i = 0; i < this.Options.Length; ++i)
            {
                var option = this.Options[i];
                option.Button.OnClicked += this.OnOptionSelected;
            }

            // With sliding on, the selector starts contracted, so the option colliders stay off
            // until Expand.
            if (this.UseSliding)
            {
                this.SetButtonsEnabled(false);
            }
        }

        private void OnEnable()
        {
            this.BindEvents();
            this.UpdateButtons();
        }

        private void OnDisable()
        {
            // During application quit the unbinding is skipped, so OnDisable does not reach
            // PlayerProfile.Instance or the GuiManager instance then.
            if (this.isShuttingDown)
            {
                return;
            }
            this.UnbindEvents();
        }

        private void OnApplicationQuit()
        {
            this.isShuttingDown = true;
        }

        [ContextMenu("Toggle")]
        public void Toggle()
        {
            if (this.isExpanded)
            {
                this.Contract();
            }
            else
            {
                this.Expand();
            }
        }

        [ContextMenu("Expand")]
        private void Expand()
        {
            // Stopping running coroutines first keeps an earlier slide, or a pending
            // UpdateContractDelay, from fighting this one. UpdateSlide restarts from a fixed 0 or
            // 1, so a slide interrupted midway jumps to that start value.
            StopAllCoroutines();
            this.SetButtonsEnabled(true);
            // isExpanded is set before the slide runs, so a Toggle during the animation reverses
            // direction.
            this.isExpanded = true;
            StartCoroutine(UpdateSlide(0, 1));
        }

        [ContextMenu("Contract")]
        private void Contract()
        {
            StopAllCoroutines();
            this.SetButtonsEnabled(false);
            this.isExpanded = false;
            StartCoroutine(UpdateSlide(1, 0));
        }

        private IEnumerator UpdateSlide(float startProgress, float endProgress)
        {
            // Without sliding, the options keep their current layout and the root is neither shown
            // nor hidden here.
            if (!this.UseSliding)
            {
                yield break;
            }

            // Expanding starts at 0, so the root is activated before anything is drawn.
            if (startProgress == 0)
            {
                this.OptionsRoot.gameObject.SetActive(true);
            }

            this.SlideProgress = startProgress;
            float diff = endProgress - startProgress;
            // The sign lets one loop test serve both directions. Expanding from 0 to 1 gives sign
            // 1, looping while progress < 0.999. Contracting from 1 to 0 gives sign -1, so
            // -progress < -0.001 loops while progress > 0.001.
            int diffSign = diff < 0 ? -1 : (diff > 0 ? 1 : 0);
            while (diffSign * this.SlideProgress < endProgress - slideDeadZone)
            {
                // Each frame covers the fraction deltaTime * SlideSpeed of the remaining gap,
                // about 13% per frame at 60 fps with speed 8. The final value ends within the dead
                // zone of the target rather than exactly on it.
                this.SlideProgress = Mathf.Lerp(this.SlideProgress, endProgress, Time.deltaTime * this.SlideSpeed);
                yield return null;
            }

            // The root is hidden only after contracting reaches 0.
            if (endProgress == 0)
            {
                this.OptionsRoot.gameObject.SetActive(false);
            }
        }

        private void SetProgress(float progress)
        {
            this.slideProgress = progress;
            UpdateVisuals();
        }

        [ContextMenu("Update visuals")]
        private void UpdateVisuals()
        {
            // At progress 0.5 the root scale is halfway between SlideStartScale and SlideEndScale.
            this.OptionsRoot.localScale = Vector3.Lerp(this.SlideStartScale, this.SlideEndScale, this.slideProgress);

            #region direction compatibility

            // Component-wise product: spacing 0.85 on each axis with direction up gives (0, 0.85,
            // 0).
            var intermediateVector = Vector3.Scale(this.SlideSpacing, this.SlideDirection);

            #endregion

            var offsetVector = intermediateVector * this.SlideProgress;
            for (int i = 0; i < this.Options.Length; ++i)
            {
                var option = this.Options[i];
                // Option i sits (i + 1) steps out, so the first option is one step from the root
                // rather than on it. With a step of (0, 0.85, 0) at full progress, the third
                // option sits at y 2.55.
                option.transform.localPosition = offsetVector * (i + 1);
            }
        }

        public void SetButtonsEnabled(bool enabled)
        {
            for (int i = 0; i < this.Options.Length; ++i)
            {
                var option = this.Options[i];
                // Only the collider is toggled, which stops the button from being hit while
                // leaving it visible.
                option.Button.collider.enabled = enabled;
            }
        }

        private void UpdateButtons()
        {
            for (int i = 0; i < this.Options.Length; ++i)
            {
                var option = this.Options[i];
                option.Refresh();
            }
        }

        private void BindEvents()
        {
            var playerProfile = PlayerProfile.Instance;
            playerProfile.OnTouchInputModeChanged += this.OnTouchInputModeChanged;

            var gui = Manager<GuiManager>.Instance;
            gui.OnClickedNothing += this.OnNothingClicked;
        }

        private void UnbindEvents()
        {
            var playerProfile = PlayerProfile.Instance;
            playerProfile.OnTouchInputModeChanged -= this.OnTouchInputModeChanged;

            var gui = Manager<GuiManager>.Instance;
            gui.OnClickedNothing -= this.OnNothingClicked;
        }

        private void OnTouchInputModeChanged(TouchInputMode newMode)
        {
            this.UpdateButtons();
        }

        private void OnOptionSelected(GuiComponent sender)
        {
            if (!this.UseSliding)
            {
                return;
            }

            // Contracts after a short delay rather than at once.
            this.StartCoroutine(this.UpdateContractDelay());
        }

        private void OnNothingClicked()
        {
            if (this.isExpanded)
            {
                this.Contract();
            }
        }

        private IEnumerator UpdateContractDelay()
        {
            SetButtonsEnabled(false); // So you can click the button as fast as you want

            // An Expand during this half-second wait stops this coroutine, so the contract does
            // not happen.
            yield return new WaitForSeconds(0.5f);
            this.Contract();
        }
    }
}
