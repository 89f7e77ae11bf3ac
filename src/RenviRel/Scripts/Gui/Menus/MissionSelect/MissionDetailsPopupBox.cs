/*
 * Shows the details of the mission in the slot last passed to SetMissionSlot and forwards
 * start-button clicks as OnMissionStartClicked. The mission is read from the stored slot on every
 * access, so a click reports whichever slot was set most recently. Bounds exposes the background
 * sprite's extents, which the selection menu uses to place the box.
 */
using AwesomeEngine.Gui.Components;
using UnityEngine;
                    
namespace RenviRel.Gui.Menus
{
    public class MissionDetailsPopupBox : MonoBehaviour
    {
        public delegate void MissionStartEventHandler(Gameplay.Missions.DerbyMission mission);

        public SpriteRenderer SpriteBackground;
        public TextMesh TextMissionName;
        public TextMesh TextLaps;
        public TextMesh TextEarnings;
        public TextMesh TextConditions;
        public TextMesh TextEntryFee;
        public Button ButtonStart;
        public event MissionStartEventHandler OnMissionStartClicked;

        private MissionSlot missionSlot;
             
        private Gameplay.Missions.DerbyMission mission
        {
            get
            {
                return missionSlot.Mission;
            }
        }

        public Bounds Bounds
        {
            get { return SpriteBackground.bounds; }
        }

        void Awake()
        {
            // The click handler is attached once here and stays attached for the object's
            // lifetime.
            ButtonStart.OnClicked += OnButtonStartClicked;
        }

        private void OnButtonStartClicked(GuiComponent sender)
        {
            if (OnMissionStartClicked != null)
            {
                OnMissionStartClicked(mission);
            }
        }

        public void SetMissionSlot(MissionSlot missionSlot)
        {
            this.missionSlot = missionSlot;

            TextMissionName.text = mission.Name;
            // A lap count of 0 is shown as "-" rather than "0".
            TextLaps.text = mission.Laps == 0 ? "-" : mission.Laps.ToString();
            // Earnings show only the first per-rank reward. For example, {500, 300, 100} displays
            // "500", and an empty array displays "0".
            if (mission.RewardMoneyPerRank.Length > 0)
            {
                TextEarnings.text = mission.RewardMoneyPerRank[0].ToString();
            }
            else
            {
                TextEarnings.text = "0";
            }
            TextConditions.text = mission.Conditions.ToString();
            TextEntryFee.text = mission.EntryFee.ToString();
        }
    }
}
