namespace RenviRel.Input.Touch
{
    /// <summary>
    /// The on-screen driving controls the player has chosen.
    /// </summary>
    public enum TouchInputMode
    {
        ArrowPedals,
        SteeringWheelSlider,
        AccelerometerSliders
    }
}
