namespace ElraVo.Headset
{
    /// <summary>
    /// A discovered headset: its id and signal strength.
    /// </summary>
    public class BasePeripheral
    {
        public int Rssi { get; set; }

        public string Id { get; set; }
    }
}
