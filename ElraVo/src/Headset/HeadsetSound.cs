namespace ElraVo.Headset
{
    /// <summary>
    /// A tone the headset plays: its pitch and its duration in milliseconds.
    /// </summary>
    public class HeadsetSound
    {
        public ushort Pitch { get; }

        public ushort Duration { get; }

        public HeadsetSound(ushort pitch, ushort duration)
        {
            Pitch = pitch;
            Duration = duration;
        }
    }
}
