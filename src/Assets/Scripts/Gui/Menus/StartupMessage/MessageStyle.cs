namespace RenviRel.Gui.Menus.StartupMessage
{
    /// <summary>
    /// Which of the startup message's two buttons is emphasized.
    /// </summary>
    public enum MessageStyle
    {
        Terms,
        Update
    }
}
