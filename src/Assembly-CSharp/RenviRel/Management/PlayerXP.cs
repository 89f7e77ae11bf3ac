namespace RenviRel.Management
{
    /// <summary>
    /// Named by GeneralGameOverMenu's using alias; the player's XP itself is kept by PlayerProfile.
    /// </summary>
    public class PlayerXP
    {
    }
}
