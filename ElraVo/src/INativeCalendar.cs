namespace ElraVo
{
    /// <summary>
    /// The device's own calendar, implemented by each platform project.
    /// </summary>
    public interface INativeCalendar
    {
        string DefaultCalendarId { get; }
    }
}
