namespace RenviRel.Gameplay.GameModes.Derby
{
    /// <summary>
    /// Why a derby ended for the player.
    /// </summary>
    public enum GameOverCause
    {
        None,
        Unknown = None,
        PlayerWrecked,
        PlayerRearWheelsGone
    }
}
