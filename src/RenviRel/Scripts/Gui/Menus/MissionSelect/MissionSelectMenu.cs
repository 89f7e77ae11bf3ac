/*
 * Drives the mission selection screen. Selecting a slot makes it pulse, moves a shared border glow
 * onto it, and opens the details popup on the opposite half of the screen with a single pulse.
 * Starting a mission checks the entry fee against the player's dollars, stores the mission in
 * MissionManager and opens car selection. When stacked, the menu mutes the cars and auto-selects a
 * mission. When unstacked, it clears the selection and restores car audio. Clicking empty GUI
 * space deselects when AllowDeselecting is set.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay.GameMode;
using AwesomeEngine.Gameplay.Mission;
using AwesomeEngine.Gui;
using AwesomeEngine.Gui.Components;
using AwesomeEngine.Gui.Menu;
using RenviRel.Gameplay.GameModes.Derby;
using RenviRel.Gameplay.Missions;
using RenviRel.Gui.MessageBox;
using RenviRel.Gui.Menus.Garage;
using RenviRel.Management.Statistics;
using UnityEngine;
                    

namespace RenviRel.Gui.Menus
{
    public class MissionSelectMenu : Menu
    {
        public Button ButtonBack;
        public Button ButtonGarage;
        public MissionDetailsPopupBox MissionDetailsPopupBox;
        public Transform MissionSlotsRoot;
        /// <summary>
        /// This scales elapsed seconds before they are fed to GetPulsateValue, whose cycle lasts 2
        /// time units. With 2, the selected slot shrinks and regrows once per second.
        /// </summary>
        public float SlotPulsateSpeed = 2f;
        public Vector3 SlotPulsateMinimumScale = new Vector3(0.7f, 0.7f, 0.7f);
        /// <summary>
        /// The length, in seconds, of the popup's single shrink-and-return pulse after each
        /// selection.
        /// </summary>
        public float DetailsPulsateTime = 1f;
        public Vector3 DetailsPulsateMinimumScale = new Vector3(0.8f, 0.8f, 0.8f);
        /// <summary>
        /// When set, OnStacked calls SelectNextUnplayedMissionSlot, which may pick a slot other
        /// than the first one.
        /// </summary>
        public bool AutoSelectFirstSlot = true;
        public bool AllowDeselecting = true;
        /// <summary>
        /// MissionSlotGroup.IsFinished reads this and treats every group as finished when it is
        /// set.
        /// </summary>
        public bool DeveloperUnlockAll = false;
        public MissionSlot[] MissionSlots
        {
            get;
            private set;
        }
        public MissionSlot SelectedMissionSlot
        {
            get;
            private set;
        }
        public Mission SelectedMission
        {
            get { return SelectedMissionSlot.Mission; }
        }
        public Sprite PlayerProfileSprite;
        public GameObject SlotBorderGlow;
        /// <summary>
        /// A single glow instance is created in Awake and reparented to whichever slot is selected.
        /// </summary>
        private GameObject slotBorderGlowInst;
        private MissionSlotGroup[] missionSlotGroups;
        private float currentSlotPulsateTime;
        private float currentDetailsPulsateTime;

        private bool isShuttingDown = false;

        void Awake()
        {
            MissionDetailsPopupBox.OnMissionStartClicked += OnStartMissionClicked;

            // Groups and slots are collected once, and only from children that are active at
            // Awake.
            missionSlotGroups = GetComponentsInChildren<MissionSlotGroup>();
            MissionSlots = GetComponentsInChildren<MissionSlot>();
            foreach (MissionSlot slot in MissionSlots)
            {
                slot.OnClicked += OnMissionSlotSelected;
            }

            slotBorderGlowInst = (GameObject)Instantiate(SlotBorderGlow);
            slotBorderGlowInst.transform.parent = this.transform;
            slotBorderGlowInst.transform.localPosition = Vector3.zero;
            slotBorderGlowInst.transform.localScale = SlotBorderGlow.transform.localScale;

            ButtonBack.OnClicked += OnButtonBackClicked;
            ButtonGarage.OnClicked += OnButtonGarageClicked;
        }

        void Update()
        {
            UpdateSlotPulsate();
            UpdateDetailsPulsate();
        }

        private void UpdateSlotPulsate()
        {
            if (SelectedMissionSlot == null)
            {
                return;
            }

            // Time only accumulates while a slot is selected. UnsetSelectedMissionSlot resets it
            // to 0, so each selection starts at full scale (value 0 at time 0).
            currentSlotPulsateTime += Time.deltaTime;

            float time = currentSlotPulsateTime * SlotPulsateSpeed;
            // A value of 0 gives scale one and 1 gives the minimum scale. For example, time 1
            // gives value 1, so the slot is at 0.7.
            float pulsateValue = GetPulsateValue(time);
            SelectedMissionSlot.transform.localScale = Vector3.Lerp(Vector3.one, SlotPulsateMinimumScale, pulsateValue);
        }

        private void UpdateDetailsPulsate()
        {
            // This fits the wave length of 2 into DetailsPulsateTime. For example, with 1 second
            // the speed is 2, the popup reaches 0.8 scale at 0.5 s and is back to one at 1 s.
            float pulsateSpeed = 2f / DetailsPulsateTime;
            currentDetailsPulsateTime += Time.deltaTime;
            float time = currentDetailsPulsateTime * pulsateSpeed;

            const float fullWaveLength = 2;
            // Past one full wave, the scale is pinned to one until a new selection resets the
            // timer to 0.
            if (time <= fullWaveLength)
            {
                float pulsateValue = GetPulsateValue(time);
                MissionDetailsPopupBox.transform.localScale = Vector3.Lerp(Vector3.one, DetailsPulsateMinimumScale, pulsateValue);
            }
            else
            {
                MissionDetailsPopupBox.transform.localScale = Vector3.one;
            }
        }

        private float GetPulsateValue(float time)
        {
            // Shifts the sine so the output runs 0 → 1 → 0 as time goes 0 → 1 → 2, which starts
            // every pulse at full size.
            float pulsateValue = Mathf.Sin(-Mathf.PI / 2 + time * Mathf.PI);
            pulsateValue += 1;
            pulsateValue /= 2;
            return pulsateValue;
        }

        public override void OnStacked()
        {
            // The cars' audio stays off for as long as this menu is stacked, and OnUnstacked turns
            // it back on.
            SetCarsAudioEnabled(false);

            // The popup and glow are hidden first, so they only appear if a slot actually gets
            // selected.
            MissionDetailsPopupBox.gameObject.SetActive(false);
            slotBorderGlowInst.gameObject.SetActive(false);

            if (AutoSelectFirstSlot && MissionSlots.Length > 0)
            {
                SelectNextUnplayedMissionSlot();
            }

            PlayerProfileBar.Instance.SetTitleSprite(PlayerProfileSprite);
        }

        private void SetCarsAudioEnabled(bool enabled)
        {
            // The current game mode is cast to DerbyGameMode, and each of its spawned cars has its
            // audio toggled.
            DerbyGameMode derbyGameMode = GameModeManager.Instance.GameMode as DerbyGameMode;
            for (int i = 0; i < derbyGameMode.SpawnedCars.Count; ++i)
            {
                var car = derbyGameMode.SpawnedCars[i];
                car.VehicleAudio.SetAudioEnabled(enabled);
            }
        }

        void OnEnable()
        {
            GuiManager guiManager = GuiManager.Instance;
            guiManager.OnClickedNothing += OnClickedNothing;
        }

        void OnDisable()
        {
            // After OnApplicationQuit, the unsubscribe is skipped, so GuiManager.Instance is not
            // touched during shutdown.
            if (isShuttingDown)
            {
                return;
            }

            GuiManager guiManager = GuiManager.Instance;
            guiManager.OnClickedNothing -= OnClickedNothing;
        }

        public override void OnUnstacked()
        {
            UnsetSelectedMissionSlot();

            SetCarsAudioEnabled(true);
        }

        void OnApplicationQuit()
        {
            isShuttingDown = true;
        }
    #region EventHandling

        void OnClickedNothing()
        {
            if (AllowDeselecting)
            {
                UnsetSelectedMissionSlot();
            }
        }

        private void OnButtonBackClicked(GuiComponent sender)
        {
            MenuManager menuManager = MenuManager.Instance;
            menuManager.DeactivateMenu();
        }

        private void OnButtonGarageClicked(GuiComponent sender)
        {
            MenuManager menuManager = MenuManager.Instance;
            CarSelectionMenu carSelectMenu = menuManager.ActivateMenu<CarSelectionMenu>(true);
            carSelectMenu.SetHeaderType(CarSelectionMenu.HeaderType.Career);
        }

        private void OnMissionSlotSelected(GuiComponent sender)
        {
            MissionSlot missionSlot = sender as MissionSlot;
            SetSelectedMissionSlot(missionSlot);
        }

        private void OnStartMissionClicked(DerbyMission mission)
        {
            PlayerProfile profile = PlayerProfileManager.Instance.PlayerProfile;

            // Only a strictly smaller balance is refused. For example, with a fee of 100, a
            // balance of 100 proceeds.
            if (profile.Dollars < mission.EntryFee)
            {
                RenviRel.Gui.MessageBox.MessageBox.ShowInsufficientCurrencyForFee();
                return;
            }

            //set shared mission obj
            MissionManager.Mission = mission;

            //hide select and navigate to garage
            MenuManager menuManager = MenuManager.Instance;
            // The car selection menu is opened in career mode with its next button shown, so the
            // player continues from there after choosing a car.
            CarSelectionMenu carSelectMenu = menuManager.ActivateMenu<CarSelectionMenu>(true);
            carSelectMenu.SetNextButtonVisible(true);
            carSelectMenu.SetHeaderType(CarSelectionMenu.HeaderType.Career);
        }

    #endregion EventHandling

        private void SetSelectedMissionSlot(MissionSlot missionSlot)
        {
            // Clearing first restores the old slot's scale, resets the pulse timer and hides the
            // glow before it is reparented.
            UnsetSelectedMissionSlot();

            SelectedMissionSlot = missionSlot;
            MissionDetailsPopupBox.gameObject.SetActive(true);
            MissionDetailsPopupBox.transform.localScale = Vector3.one;
            slotBorderGlowInst.SetActive(true);
            // The glow is parented to the slot and takes the prefab's local scale and position, so
            // it sits on the slot.
            slotBorderGlowInst.transform.parent = missionSlot.transform;
            slotBorderGlowInst.transform.localScale = SlotBorderGlow.transform.localScale;
            slotBorderGlowInst.transform.localPosition = SlotBorderGlow.transform.localPosition;

            GuiManager guiManager = GuiManager.Instance;
            Camera guiCamera = guiManager.GuiCamera;
            Vector3 viewportPoint = guiCamera.WorldToViewportPoint(missionSlot.transform.position);
            Vector3 popupBoxExtents = MissionDetailsPopupBox.Bounds.extents;

            Vector3 boxRelativePos;

            // The popup goes to the half opposite the slot. A slot at viewport x 0.3 puts the
            // popup's right edge at the right screen edge, and one at 0.7 puts its left edge at
            // the left screen edge.
            if (viewportPoint.x < 0.5f)
            {
                // The z of 1 is the distance from the GUI camera. The resulting z is replaced
                // below with the popup's own depth.
                boxRelativePos = guiCamera.ViewportToWorldPoint(new Vector3(1, 0.5f, 1));
                boxRelativePos.x -= popupBoxExtents.x;

            }
            else if (viewportPoint.x >= 0.5f)
            {
                boxRelativePos = guiCamera.ViewportToWorldPoint(new Vector3(0, 0.5f, 1));
                boxRelativePos.x += popupBoxExtents.x;
            }
            else
            {
                boxRelativePos = guiCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 1));
            }

            boxRelativePos.z = MissionDetailsPopupBox.transform.position.z;

            MissionDetailsPopupBox.transform.position = boxRelativePos;
            MissionDetailsPopupBox.SetMissionSlot(SelectedMissionSlot);

            // Restarts the popup's single pulse for the new selection.
            currentDetailsPulsateTime = 0;
        }

        private void SelectNextUnplayedMissionSlot()
        {
            // A mission counts as played only if it has been finished with a best position of 3 or
            // better, the same threshold MissionSlotGroup.IsFinished uses.
            const int maxUnplayedRank = 3;

            for(int i = 0; i < missionSlotGroups.Length; ++i)
            {
                MissionSlotGroup missionSlotGroup = missionSlotGroups[i];
                // Groups that are finished, still locked behind an unfinished preceding group, or
                // empty are skipped. The first qualifying slot, in component order, is selected.
                // If none qualifies, nothing is selected.
                if(missionSlotGroup.IsFinished() || 
                   !missionSlotGroup.IsPrecedingGroupFinished() ||
                    missionSlotGroup.MissionSlots == null ||
                    missionSlotGroup.MissionSlots.Length == 0)
                {
                    continue;
                }
                for(int j = 0; j < missionSlotGroup.MissionSlots.Length; ++j)
                {
                    MissionSlot missionSlot = missionSlotGroup.MissionSlots[j];
                    DerbyMission mission = missionSlot.Mission;
                    if(!mission.HasFinishedInRankings() || mission.GetHighestPositionInRankings() > maxUnplayedRank)
                    {
                        SetSelectedMissionSlot(missionSlot);
                        return;
                    }
                }
            }
        }

        public void UnsetSelectedMissionSlot()
        {
            // Returns early when nothing is selected, so calling it repeatedly is harmless.
            if (!SelectedMissionSlot)
            {
                return;
            }

            SelectedMissionSlot.transform.localScale = Vector3.one;
            SelectedMissionSlot = null;
            currentSlotPulsateTime = 0;

            MissionDetailsPopupBox.gameObject.SetActive(false);

            slotBorderGlowInst.SetActive(false);
        }
    }
}
