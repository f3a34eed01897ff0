namespace GameStateManagement
{
    /// <summary>
    /// Current screen transition state.
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
}
