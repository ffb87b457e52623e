namespace ElraVo
{
    /// <summary>
    /// Whether the user allows local notifications.
    /// </summary>
    public enum NotificationPermission
    {
        NotDetermined,
        Denied,
        Authorized,
    }
}
