/*
 * Runs a one-time, step-based tutorial on top of the menu system. AwakeManager deactivates the
 * manager if the PlayerPrefs flag shows the tutorial was already started. Otherwise
 * ShowTutorialIntro shows a mandatory or optional welcome prompt, and accepting it calls
 * StartTutorial, which installs the first step and hooks menu activation. Each frame UpdateManager
 * animates the tooltip arrow, detects when the current step enters or leaves its context, and
 * updates the step. A step in context has its interactable components pulled in front of a
 * full-screen collider blockade on the GUI camera, with their original placement kept in
 * componentInfos so RestoreComponents can put them back.
 */
using System.Collections.Generic;
using AwesomeEngine.Core;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using RenviRel.Gui.Menus;
using RenviRel.Gui.Menus.MessageBox.Contents;
using RenviRel.Management.Tutorial.Steps;
using RenviRel.Gui;
using UnityEngine;

namespace RenviRel.Management.Tutorial
{
    /// <summary>
    /// Overrides the base manager's awake, update and scene-change hooks. The step, componentInfos,
    /// blockade and tooltip fields are state shared between those hooks and the public methods that
    /// steps call.
    /// </summary>
    public class TutorialManager : Manager<TutorialManager>
    {
        /// <summary>
        /// PlayerPrefs key behind HasStarted, stored as 1 for true and 0 for false.
        /// </summary>
        private const string ppKeyTutorialStarted = "TUTORIAL_STARTED";

        #region Events

        public delegate void TutorialEventHandler();

        /// <summary>
        /// Raised by ShowTutorialIntro after the welcome prompt is shown, and only when the
        /// tutorial had not started before.
        /// </summary>
        public event TutorialEventHandler OnIntroStarted;

        #endregion

        #region Settings & Fields

        /// <summary>
        /// A mandatory tutorial prevents the player from playing 
        /// the game without doing the whole tutorial first.
        /// </summary>
        public bool IsTutorialMandatory = true;

        /// <summary>
        /// Prefab of the tooltip.
        /// </summary>
        public TutorialToolTip ToolTipPrefab;
        /// <summary>
        /// At most one tooltip exists at a time: ShowToolTip calls HideToolTip before creating a
        /// new one, and HideToolTip destroys this and sets it to null.
        /// </summary>
        private TutorialToolTip toolTipInst;

        // Z value of the prompt message boxes
        private const float messageBoxZ = -1.65f;

        /// <summary>
        /// The welcome message box (the first prompt shown when starting the tutorial).
        /// </summary>
        public DefaultMessageBoxContent WelcomeMessageBox;
        /// <summary>
        /// The finished message box (the last prompt shown after the player has finished the tutorial).
        /// </summary>
        public DefaultMessageBoxContent FinishedMessageBox;

        /// <summary>
        /// This normally does not have to be enabled as it is used for Developer purposes.
        /// It always starts the tutorial when enabled and resets the HasStarted PlayerPrefs upon awake.
        /// </summary>
        public bool DeveloperAlwaysShow;

        /// <summary>
        /// The prompt text that is shown when quitting the tutorial.
        /// </summary>
        public const string QuitPromptText = "\nAre you sure you want\nto quit the tutorial?";

        /// <summary>
        /// The target step.
        /// </summary>
        private TutorialStep step;
        /// <summary>
        /// Holds additional information about the interactable components.
        /// </summary>
        private Dictionary<GuiComponent, ComponentInfo> componentInfos; 
        /// <summary>
        /// The gui blockade that prevents user input when a tutorial step has not yet been completed.
        /// </summary>
        private BoxCollider guiBlockade;
        /// <summary>
        /// Was the player in context in the last frame?
        /// </summary>
        private bool prevIsInContext;


        #region Arrow

        /// <summary>
        /// Prefab of arrow.
        /// </summary>
        public GameObject ArrowPrefab;
        /// <summary>
        /// Created as a child of the tooltip and destroyed together with it in HideToolTip.
        /// </summary>
        private GameObject arrowInst;
        /// <summary>
        /// Component the arrow points at. UpdateArrowRotation does nothing while this or the arrow
        /// is null.
        /// </summary>
        private GuiComponent arrowTarget;

        /// <summary>
        /// Speed of the pulsate effect.
        /// </summary>
        public float ArrowPulsateSpeed = 2.0f;
        /// <summary>
        /// Minimum scale of arrow when pulsating.
        /// </summary>
        public Vector3 ArrowPulsateMinimumScale = new Vector3(0.7f, 0.7f, 0.7f);
        /// <summary>
        /// Reset to 0 in ShowToolTip, so each new arrow starts its pulse at full scale, since
        /// GetPulsateValue(0) is 0.
        /// </summary>
        private float currentArrowPulsateTime;
        #endregion

        #region Properties

        /// <summary>
        /// The target step.
        /// </summary>
        public TutorialStep Step
        {
            get { return step; }
            // Goes through SetStep, which restores the previous step's components and tells the
            // new step which menu is active.
            set { SetStep(value); }
        }

        /// <summary>
        /// Indicates whether the GUI blockade is enabled or not.
        /// </summary>
        public bool IsGuiBlockadeEnabled
        {
            get
            {
                // guiBlockade stays null until SpawnGuiBlockade runs, so read this only after the
                // blockade has been spawned.
                return guiBlockade.enabled;
            }
        }

        /// <summary>
        /// Has the tutorial scene ever been started on this device before?
        /// </summary>
        public bool HasStarted
        {
            // GetInt returns 0 for a missing key, so a device that has never stored the flag reads
            // as not started.
            get { return PlayerPrefs.GetInt(ppKeyTutorialStarted) == 1; }
            set
            {
                PlayerPrefs.SetInt(ppKeyTutorialStarted, value ? 1 : 0);
                // Written to disk right away so the flag persists even if the app exits abruptly.
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Indicates whether the tutorial is currently active (anything that autoshows).
        /// </summary>
        public bool IsTutorialActive { get; private set; }

        /// <summary>
        /// Indicates whether the intro prompt is currently displayed or not.
        /// </summary>
        public bool IsIntroPromptActive { get; private set; }

        #endregion

        #endregion


        #region Manager implementation

        /// <summary>
        /// With DeveloperAlwaysShow the flag is cleared first, so the check below never disables
        /// the manager. When the tutorial has started before, the GameObject is deactivated and
        /// componentInfos stays null, which RestoreComponents handles by returning early.
        /// </summary>
        protected override void AwakeManager()
        {
            if (DeveloperAlwaysShow)
            {
                HasStarted = false;
            }

            if (HasStarted)
            {
                gameObject.SetActive(false);
                Debug.Log("TutorialManager disabled (tutorial has been started before).");
                return;
            }

            this.componentInfos = new Dictionary<GuiComponent, ComponentInfo>();
        }

        #endregion

        /// <summary>
        /// Does nothing once HasStarted is set. The tutorial is later started from the prompt's
        /// close or Yes handlers, not from here.
        /// </summary>
        public void ShowTutorialIntro()
        {
            if (!HasStarted)
            {
                OcMainMenu mainMenu =
                    MenuManager.Instance.GetMenu<OcMainMenu>();
                if (mainMenu != null)
                {
                    // Leaves only the sound toggle usable while the prompt is up. MoveToFront
                    // spawns the blockade on first use, so the blockade already exists at this
                    // point.
                    SetInteractableComponents(new[] { mainMenu.SoundToggle });
                }

                if (IsTutorialMandatory)
                {
                    ShowPromptMandatoryTutorial();
                }
                else
                {
                    ShowPromptOptionalTutorial();
                }

                if (OnIntroStarted != null)
                {
                    OnIntroStarted();
                }
            }
        }

        /// <summary>
        /// Finish runs before the box is shown, so the blockade is already off and this GameObject
        /// is inactive. The main menu loads when the player closes the box.
        /// </summary>
        [ContextMenu("Show outro")]
        public void ShowTutorialOutro()
        {
            Finish();
            DefaultMessageBoxContent msgBox = Gui.MessageBox.MessageBox.Show(FinishedMessageBox);
            msgBox.Show(DefaultMessageBoxContent.MessageBoxOptions.OK);
            msgBox.OnClosed += () => AwesomeCore.Instance.LoadMainMenu();
        }

        /// <summary>
        /// The mandatory path offers only OK, and closing the box starts the tutorial.
        /// </summary>
        private void ShowPromptMandatoryTutorial()
        {
            DefaultMessageBoxContent msgBox = Gui.MessageBox.MessageBox.Show(WelcomeMessageBox);
            msgBox.Show(DefaultMessageBoxContent.MessageBoxOptions.OK);
            msgBox.transform.localPosition = new Vector3(0, 0, messageBoxZ);
            msgBox.TextMessage.characterSize = 0.085f;
            msgBox.OnClosed += () =>
            {
                StartTutorial();
            };

            IsIntroPromptActive = true;
        }

        /// <summary>
        /// Yes starts the tutorial and closing calls DeclineTutorial. DeclineTutorial only finishes
        /// while HasStarted is still false, so a close that comes after StartTutorial has run does
        /// not end the tutorial.
        /// </summary>
        private void ShowPromptOptionalTutorial()
        {
            const string prompt = "Welcome to Demolition Derby\n\nWould you like to view the\ntutorial before playing?";

            DefaultMessageBoxContent msgBox = Gui.MessageBox.MessageBox.Show(prompt, DefaultMessageBoxContent.MessageBoxOptions.YesNo);
            msgBox.transform.localPosition = new Vector3(0, 0, messageBoxZ);
            msgBox.TextMessage.characterSize = 0.085f;
            msgBox.OnYesClicked += () =>
            {
                StartTutorial();
            };
            msgBox.OnClosed += () =>
            {
                DeclineTutorial();
            };


            IsIntroPromptActive = true;
        }

        /// <summary>
        /// Sets the flag so the tutorial is not offered again, then Finish removes the blockade and
        /// deactivates this manager.
        /// </summary>
        private void DeclineTutorial()
        {
            IsIntroPromptActive = false;

            if (!HasStarted)
            {
                HasStarted = true;
                Finish();
            }
        }

        /// <summary>
        /// IsTutorialActive must be set before OnSceneChanged so that call spawns the blockade. The
        /// step may receive the same active menu up to three times (from SetStep, from
        /// OnSceneChanged and from the call below), so steps must tolerate repeated OnMenuActivated
        /// calls.
        /// </summary>
        private void StartTutorial()
        {
            IsIntroPromptActive = false;
            HasStarted = true;

            Step = new Step1Intro();

            IsTutorialActive = true;

            OnSceneChanged();

            Menu activeMenu = MenuManager.Instance.ActiveMenu;
            if (activeMenu != null)
            {
                OnMenuActivated(activeMenu);
            }
        }

        /// <summary>
        /// Returns early while the GameObject is inactive, that is after AwakeManager disabled it
        /// or Finish ran. Otherwise it takes hardware buttons away from the menu manager, so Escape
        /// is handled in UpdateManager, subscribes to menu activation, and spawns the blockade once
        /// the tutorial is active.
        /// </summary>
        public override void OnSceneChanged()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            base.OnSceneChanged();

            MenuManager mm = MenuManager.Instance;
            if(mm != null)
            {
                mm.UseHardwareButtons = false;
                mm.OnMenuActivated += OnMenuActivated;
                if(step != null)
                {
                    step.OnMenuActivated(mm.ActiveMenu);
                }
            }

            if(IsTutorialActive)
            {
                GuiManager gui = GuiManager.Instance;
                if(gui != null)
                {
                    SpawnGuiBlockade();
                }
            }
        }

        private void OnMenuActivated(Menu menu)
        {
            if(step != null)
            {
                step.OnMenuActivated(menu);
            }
        }

        /// <summary>
        /// The arrow animation runs even without a step. Context tracking and the step's own Update
        /// run only when a step is set, and the context check comes first.
        /// </summary>
        protected override void UpdateManager()
        {
            UpdateArrow();

            if(step != null)
            {
                UpdateContext();

                Step.Update();
            }

            MenuManager mm = MenuManager.Instance;
            if(IsTutorialActive &&
                mm != null && !mm.UseHardwareButtons)
            {
                // This is reached only while the tutorial is active and hardware buttons are off,
                // which OnSceneChanged arranges.
                if(UnityEngine.Input.GetKeyDown(KeyCode.Escape))
                {
                    ShowQuitTutorialPrompt();
                }
            }
        }

        /// <summary>
        /// Yes finishes the tutorial and loads the main menu scene; No keeps the tutorial running.
        /// HasStarted was already set at start, so quitting does not bring the tutorial back.
        /// </summary>
        public void ShowQuitTutorialPrompt()
        {
            DefaultMessageBoxContent msgBox = Gui.MessageBox.MessageBox.Show(
                QuitPromptText, DefaultMessageBoxContent.MessageBoxOptions.YesNo);
            msgBox.transform.localPosition = new Vector3(0, 0, messageBoxZ);
            msgBox.OnYesClicked += () =>
            {
                Finish();
                AwesomeCore.Instance.LoadLevel("MainMenu");
            };
        }

        #region Arrow

        private void UpdateArrow()
        {
            UpdateArrowRotation();
            UpdateArrowPulsate();
        }

        /// <summary>
        /// Turns the arrow about z so that its up axis faces the target. Vector2.Angle is unsigned
        /// (0 to 180), so the sign of -dx chooses the side. For example, dx=1 and dy=1 give 45, the
        /// sign is -1, and the rotation is -45 (clockwise toward the right). A target straight
        /// above gives 0, since Mathf.Sign(0) is 1.
        /// </summary>
        private void UpdateArrowRotation()
        {
            if (arrowInst == null || arrowTarget == null) return;

            Vector3 arrowPos = arrowInst.transform.position;
            Vector3 targetPos = arrowTarget.transform.position;
            Vector3 distVector = targetPos - arrowPos;

            float sign = Mathf.Sign(-distVector.x);
            float angle = sign * Vector2.Angle(distVector, Vector2.up);

            arrowInst.transform.rotation = Quaternion.Euler(0, 0, angle);
        }

        /// <summary>
        /// Only runs while an arrow exists. The time accumulates from 0 as set by ShowToolTip.
        /// </summary>
        private void UpdateArrowPulsate()
        {
            if (arrowInst == null) return;

            currentArrowPulsateTime += Time.deltaTime;

            float time = currentArrowPulsateTime * ArrowPulsateSpeed;
            float lerp = GetPulsateValue(time);

            // A lerp of 0 gives full scale and a lerp of 1 gives ArrowPulsateMinimumScale.
            arrowInst.transform.localScale = Vector3.Lerp(Vector3.one, ArrowPulsateMinimumScale, lerp);
        }

        /// <summary>
        /// Raised sine from 0 to 1 with a period of 2 time units: time 0 gives 0, 0.5 gives 0.5, 1
        /// gives 1 and 2 gives 0 again. At the default speed of 2, one full pulse takes 1 second.
        /// </summary>
        private float GetPulsateValue(float time)
        {
            return (Mathf.Sin(-Mathf.PI / 2.0f + time * Mathf.PI) + 1.0f) / 2.0f;
        }

        #endregion

        /// <summary>
        /// Edge detection on the step's context check, so the enter and leave callbacks fire only
        /// on transitions. prevIsInContext starts false, so a step that is already in context gets
        /// OnStepEnteredContext on its first update.
        /// </summary>
        private void UpdateContext()
        {
            bool isInContextNow = step.IsInCorrectContext();

            if (!prevIsInContext && isInContextNow)
            {
                OnStepEnteredContext();
            }
            else if(prevIsInContext && !isInContextNow)
            {
                OnStepLeftContext();
            }

            prevIsInContext = isInContextNow;
        }

        /// <summary>
        /// Sets the blocking interaction.
        /// </summary>
        public void SetBlockadeEnabled(bool enabled)
        {
            // Does nothing until the blockade has been spawned.
            if(guiBlockade != null)
            {
                guiBlockade.enabled = enabled;
            }
        }
        
        /// <summary>
        /// Puts back the components raised by the old step before swapping, then passes the active
        /// menu straight to the new step. A null step is only accepted when no menu is active,
        /// since OnMenuActivated is called on it directly.
        /// </summary>
        public void SetStep(TutorialStep step)
        {
            RestoreComponents();

            this.step = step;
            MenuManager mm = MenuManager.Instance;
            if(mm != null && mm.ActiveMenu != null)
            {
                this.step.OnMenuActivated(mm.ActiveMenu);
            }
        }

        /// <summary>
        /// The step's handler runs first, then its interactable components are pulled in front of
        /// the blockade.
        /// </summary>
        private void OnStepEnteredContext()
        {
            Debug.Log("Entered context for " + step.GetType().Name);
            step.OnEnteredContext();

            ActivateComponents();
        }

        /// <summary>
        /// Reverse of entering: components go back to their stored places before the step's leave
        /// handler runs.
        /// </summary>
        private void OnStepLeftContext()
        {
            RestoreComponents();
            step.OnLeftContext();
        }

        /// <summary>
        /// After this, OnSceneChanged returns early because the GameObject is inactive.
        /// MenuManager.Instance is used here without a check, so it must exist.
        /// </summary>
        public void Finish()
        {
            RestoreComponents();
            SetBlockadeEnabled(false);
            gameObject.SetActive(false);

            MenuManager mm = MenuManager.Instance;
            mm.UseHardwareButtons = true;
            mm.OnMenuActivated -= OnMenuActivated;

            IsTutorialActive = false;
            
            Debug.Log("Tutorial finished.");
        }
        
        /// <summary>
        /// If the step returns null, the current raised set stays as it is.
        /// </summary>
        private void ActivateComponents()
        {
            GuiComponent[] components = step.GetInteractableComponents();
            if(components != null)
            {
                SetInteractableComponents(components);
            }
        }

        /// <summary>
        /// Replaces the raised set. Earlier components are restored and forgotten, then each
        /// non-null target has its local position and useScreenPosition recorded. A null array
        /// returns before anything is restored.
        /// </summary>
        public void SetInteractableComponents(GuiComponent[] components)
        {
            if(components == null)
            {
                return;
            }

            // Restore components
            RestoreComponents();
            
            // Clear component infos
            componentInfos.Clear();

            // Store target components information
            for(int i = 0; i < components.Length; i++)
            {
                GuiComponent target = components[i];
                if(target == null)
                {
                    continue;
                }

                // This record must be taken before MoveToFront, which changes both stored values.
                componentInfos[target] = new ComponentInfo()
                {
                    GuiComponent = target,
                    LocalPosition = target.transform.localPosition,
                    UseScreenPosition = target.useScreenPosition
                };

                // Move to front                
                MoveToFront(components[i]);
            }
        }

        /// <summary>
        /// Entries stay in the dictionary after restoring; only SetInteractableComponents clears
        /// them.
        /// </summary>
        public void RestoreComponents()
        {
            if(componentInfos == null)
            {
                return;
            }

            foreach(ComponentInfo componentInfo in componentInfos.Values)
            {
                GuiComponent component = componentInfo.GuiComponent;
                // Components destroyed by Unity compare equal to null and are skipped.
                if(component == null)
                {
                    continue;
                }

                RestoreComponent(component);
            }
        }

        /// <summary>
        /// Creates at most one blockade: a 20 by 20 box collider parented to the GUI camera, 1.5
        /// units in front of it. Components raised by MoveToFront sit at 1 unit, nearer the camera
        /// than this collider.
        /// </summary>
        [ContextMenu("Spawn blockade")]
        private void SpawnGuiBlockade()
        {
            if(guiBlockade != null)
            {
                return;
            }
            
            Camera guiCam = GuiManager.Instance.GuiCamera;

            GameObject blockadeObject = new GameObject("TutorialGuiBlockade");
            guiBlockade = blockadeObject.AddComponent<BoxCollider>();
            guiBlockade.transform.parent = guiCam.transform;
            guiBlockade.transform.localPosition = new Vector3(0, 0, 1.5f);
            guiBlockade.size = new Vector3(20.0f, 20.0f, 0.1f);

            SetBlockadeEnabled(true);
        }

        /// <summary>
        /// Components that were never recorded are ignored.
        /// </summary>
        public void RestoreComponent(GuiComponent component)
        {
            if(!componentInfos.ContainsKey(component))
            {
                return;
            }

            ComponentInfo componentInfo = componentInfos[component];

            RestoreComponent(componentInfo);
        }

        /// <summary>
        /// Puts back the local position and useScreenPosition saved by SetInteractableComponents.
        /// </summary>
        public void RestoreComponent(ComponentInfo componentInfo)
        {
            GuiComponent component = componentInfo.GuiComponent;
            component.transform.localPosition = componentInfo.LocalPosition;
            component.useScreenPosition = componentInfo.UseScreenPosition;
        }

        /// <summary>
        /// Keeps the component's world x and y and sets its z to that of a point 1 unit along the
        /// camera's forward. For example, a camera at z=-10 facing +z puts the component at z=-9.
        /// useScreenPosition is turned off here, and RestoreComponent puts the recorded value back.
        /// </summary>
        public void MoveToFront(GuiComponent component)
        {
            if(guiBlockade == null)
            {
                SpawnGuiBlockade();
            }

            component.useScreenPosition = false;

            // Move to front
            Camera guiCam = GuiManager.Instance.GuiCamera;

            Vector3 guiCamDistance = guiCam.transform.position + guiCam.transform.forward * 1.0f;
            Vector3 position = component.transform.position;
            position.z = guiCamDistance.z;
            component.transform.position = position;
        }

        /// <summary>
        /// Puts the tooltip in the viewport quadrant opposite the target: a target in the
        /// lower-left half on both axes puts it at (0.8, 0.8). The anchor rounds those coordinates
        /// to 0 or 1 with y flipped, so (0.8, 0.8) gives anchor (1, 0) and (0.2, 0.2) gives (0, 1).
        /// </summary>
        public void ShowToolTip(string text, GuiComponent target)
        {
            Vector3 viewportPosition = new Vector3(0.5f, 0.5f, 1.0f);

            Camera guiCam = GuiManager.Instance.GuiCamera;
            Vector3 targetWorldPosition = target.transform.position;
            Vector3 targetViewportPosition = guiCam.WorldToViewportPoint(targetWorldPosition);

            viewportPosition.x = (targetViewportPosition.x < 0.5) ? 0.8f : 0.2f;
            viewportPosition.y = (targetViewportPosition.y < 0.5) ? 0.8f : 0.2f;
            viewportPosition.z = 0.1f;

            Vector2 anchor = Vector2.zero;
            anchor.x = Mathf.RoundToInt(viewportPosition.x);
            anchor.y = Mathf.RoundToInt(1.0f - viewportPosition.y);

            ShowToolTip(text, target, viewportPosition, anchor);
        }

        /// <summary>
        /// Replaces any tooltip already shown, parents the new one under the menu transform, and
        /// places it by viewport coordinates with z fixed to 1.
        /// </summary>
        public void ShowToolTip(string text, GuiComponent target, Vector2 viewportPosition, Vector2 anchor)
        {
            HideToolTip();

            MenuManager mm = MenuManager.Instance;
            toolTipInst = (TutorialToolTip)Instantiate(ToolTipPrefab);
            toolTipInst.transform.parent = mm.MenuTransform;
            toolTipInst.transform.localRotation = Quaternion.identity;
            toolTipInst.transform.localScale = ToolTipPrefab.transform.localScale;
            toolTipInst.transform.localPosition = new Vector3(0, 0, -4.0f);
            Vector3 pos = new Vector3(viewportPosition.x, viewportPosition.y, 1f);
            toolTipInst.screenPosition = pos;
            toolTipInst.useScreenPosition = true;
            toolTipInst.anchorPosition = anchor;
            toolTipInst.customAnchor = true;
            toolTipInst.Refresh();

            toolTipInst.TextMesh.text = text;

            arrowInst = (GameObject)Instantiate(ArrowPrefab);
            arrowInst.transform.parent = toolTipInst.transform;
            arrowInst.transform.localScale = Vector3.one;

            arrowTarget = target;

            Vector3 tooltipPos = toolTipInst.Background.transform.position;
            Vector3 dist = target.Bounds.center - tooltipPos;
            // Moves the arrow from the tooltip toward the centre of the target's bounds and stops
            // short by the length of the bounds' extents. For example, a distance of 5 and extents
            // of length 1 give a factor of 0.8, so the arrow sits 4 units along the way.
            float extentsFactor = 1.0f - target.Bounds.extents.magnitude / dist.magnitude;
            dist *= extentsFactor;
            dist.z = 0; // don't change Z
            arrowInst.transform.position = tooltipPos + dist + new Vector3(0, 0, -0.3f);

            currentArrowPulsateTime = 0.0f;
            // The rotation is applied right away so the arrow's first frame already faces the
            // target.
            UpdateArrowRotation();
        }

        /// <summary>
        /// Clearing arrowInst and arrowTarget together with the tooltip also stops both arrow
        /// animations in UpdateArrow.
        /// </summary>
        public void HideToolTip()
        {
            if(toolTipInst != null)
            {
                Destroy(toolTipInst.gameObject);
                toolTipInst = null;

                Destroy(arrowInst);
                arrowInst = null;
                arrowTarget = null;
            }
        }
    }
}
