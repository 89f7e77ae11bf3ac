namespace RenviRel.Gameplay.GameModes.Derby.Endless
{
    /// <summary>
    /// What the player achieved in the current endless wave; the score multipliers are computed from it.
    /// </summary>
    public struct EndlessWaveResult
    {
        public int Score;
        public int WaveReached;
        public float ElapsedTime;
        public float HighestSmashDamage;
        /// <summary>
        /// Stored as given; nothing in this struct clamps or checks the range.
        /// </summary>
        public float HealthLeftNormalized;
    }
}
