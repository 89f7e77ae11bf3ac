using RenviRel.Gameplay.GameModes.Derby.Racing;
using RenviRel.Gameplay.Missions;

namespace DerbyStart
{
    /// <summary>The career's races: a round track (as behind the main menu) of checkpoints and an AI path, raced for laps.</summary>
    public static partial class Content
    {
        private static DerbyMission Race(int number, string name, string levelName, int opponents, int laps, int entryFee, float difficulty, float radius)
        {
            DerbyMission mission = Mission<DerbyRaceGameMode>("DERBY_" + number, name, levelName, opponents, difficulty);
            mission.Number = number;
            mission.Laps = laps;
            mission.EntryFee = entryFee;
            Track((DerbyRaceGameMode)mission.GameMode, radius);
            return mission;
        }
    }
}
