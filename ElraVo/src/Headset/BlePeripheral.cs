/*
 * Wraps a Plugin.BLE device as a peripheral whose Rssi is copied once at construction and whose Id
 * is derived from the device GUID.
 */
using System;
using System.Linq;
using Plugin.BLE.Abstractions.Contracts;

namespace ElraVo.Headset
{
    public class BlePeripheral : BasePeripheral
    {
        public IDevice Device { get; private set; }

        public BlePeripheral(IDevice device)
        {
            Device = device;
            Rssi = device.Rssi;
            Id = DecodeId(device.Id.ToString());
        }

        private static string DecodeId(string deviceGuid)
        {
            var hex = deviceGuid.Replace("-", string.Empty).ToUpper();

            if (hex.Substring(0, 12).Equals("000000000000"))
            {
                // When the GUID's first 12 hex digits are zero, the Id is built from the last 12
                // digits. They are grouped into pairs by index / 2 and the pairs are emitted
                // last-first, each pair keeping its own order, so AABBCCDDEEFF becomes
                // FFEEDDCCBBAA, with no separators.
                var id = (from c in hex.Substring(20, 12)
                    .Select((c, i) => new { c, i })
                    group c by c.i / 2
                    into g
                    orderby g.Key descending
                    from c in g
                    select c.c).ToArray();
                return new string(id);
            }

            // Any other GUID is returned as its uppercased text, dashes included.
            return deviceGuid.ToUpper();
        }

        public override string ToString()
        {
            return $"BlePeripheral: {Device?.Name}, {Id}, {Rssi}";
        }
    }
}
