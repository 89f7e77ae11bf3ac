namespace RenviRel.AI.Agents.Base {
    /// <summary>
    /// How an AI car turns around when its target is behind it.
    /// </summary>
    public enum ReverseTurnAction {
        None,
        Turn180,
        WideTurn
    }
}
