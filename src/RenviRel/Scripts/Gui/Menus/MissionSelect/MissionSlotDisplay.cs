using RenviRel.Management.Statistics;
using UnityEngine;

namespace RenviRel.Gui.Menus
{
    public partial class MissionSlot
    {
        private const int maxStars = 3;

        /// <summary>
        /// Shows the stars of the best place reached (3 for 1st, 2 for 2nd, 1 for 3rd) and tints the slot
        /// when the player can't afford the entry fee.
        /// </summary>
        public void RefreshSlot()
        {
            if (Mission == null)
            {
                return;
            }

            int stars = 0;
            if (Mission.HasFinishedInRankings())
            {
                stars = Mathf.Clamp(maxStars + 1 - Mission.GetHighestPositionInRankings(), 0, maxStars);
            }

            if (stars > 0 || starsInst != null)
            {
                for (int i = 0; i < maxStars; i++)
                {
                    SetStarEnabled(i, i < stars);
                }
            }

            if (startingColor == null)
            {
                startingColor = SpriteRenderer.color;
            }

            PlayerProfile profile = PlayerProfile.Instance;
            Color color = profile != null && profile.Dollars < Mission.EntryFee ? InsufficientMoneyColor : startingColor.Value;
            color.a = SpriteRenderer.color.a;
            SpriteRenderer.color = color;
        }
    }
}
