namespace ElraVo.Managers
{
    /// <summary>
    /// The popups PopupsManager queues.
    /// </summary>
    public enum PopupType
    {
        ClinicInvitation,
        HeadsetAccountInvitation,
        StimulationEnabled,
        StimulationResetAvailable,
    }
}
