/*
 * Chains mission slot groups so that each group's slots are unlocked only once its PrecedingGroup
 * is finished. A group is finished when every slot's mission has been finished with a best
 * position of 3 or better, or when the mission select menu has DeveloperUnlockAll set. The first
 * IsFinished result is cached and reused afterwards. OnEnable collects the slots on first use and
 * configures each one with the preceding group's state.
 */
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gui.Menu;
using UnityEngine;

namespace RenviRel.Gui.Menus
{
    public class MissionSlotGroup : MonoBehaviour
    {
        public MissionSlotGroup PrecedingGroup;
        public MissionSlot[] MissionSlots
        {
            get;
            private set;
        }
        /// <summary>
        /// Guards the one-time collection of child slots, which only counts children active at that
        /// time.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Once set, the finished state is never recomputed, so progress made later is not seen by
        /// this instance.
        /// </summary>
        private bool hasFinishedBeenCached = false;
        private bool isFinished = false;

        void OnEnable()
        {
            UpdateMissionSlots();
        }

        private void Initialize()
        {
            if (initialized)
            {
                return;
            }
            MissionSlots = transform.GetComponentsInChildren<MissionSlot>();
            initialized = true;
        }

        public void UpdateMissionSlots()
        {
            if (!initialized)
            {
                Initialize();
            }
            // A group with no predecessor is always active.
            bool isActive = IsPrecedingGroupFinished();

            for (int i = 0; i < MissionSlots.Length; ++i)
            {
                MissionSlot missionSlot = MissionSlots[i];
                missionSlot.Configure(isActive);
            }
        }

        public bool IsPrecedingGroupFinished()
        {
            if(PrecedingGroup == null)
            {
                return true;
            }

            // Checks up the chain recurse through each group's own IsFinished, and each of those
            // caches its own result.
            return PrecedingGroup.IsFinished();
        }

        public bool IsFinished()
        {
            if(hasFinishedBeenCached)
            {
                return isFinished;
            }

            if(!initialized)
            {
                Initialize();
            }

            MissionSelectMenu missionSelectMenu = MenuManager.Instance.GetMenu<MissionSelectMenu>();
            // The developer unlock also ends up cached, so it sticks for this instance.
            if (missionSelectMenu != null && missionSelectMenu.DeveloperUnlockAll)
            {
                SetFinished(true);
                return isFinished;
            }

            for (int i = 0; i < MissionSlots.Length; ++i)
            {
                MissionSlot missionSlot = MissionSlots[i];
                Gameplay.Missions.DerbyMission mission = missionSlot.Mission;
                // For example, best positions of 1, 2 and 4 leave the group unfinished, because 4
                // is greater than 3. A group with no slots counts as finished.
                if (!mission.HasFinishedInRankings() || mission.GetHighestPositionInRankings() > 3)
                {
                    SetFinished(false);
                    return isFinished;
                }
            }

            SetFinished(true);
            return isFinished;
        }

        private void SetFinished(bool finished)
        {
            hasFinishedBeenCached = true;
            isFinished = finished;
        }
    }
}
