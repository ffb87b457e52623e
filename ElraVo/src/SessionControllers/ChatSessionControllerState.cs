namespace ElraVo.SessionControllers
{
    /// <summary>
    /// States of a ChatSessionController.
    /// </summary>
    public enum ChatSessionControllerState
    {
        Undefined,
        Started,
        Stopped,
        Finished,
        CompletedSessionLoaded,
    }
}
