/*
 * Describes each headset model by name and service UUID, and its constructor builds tables mapping
 * every HeadsetCharacteristic to a UUID: fixed device-info UUIDs come from BaseHeadset, and all
 * others are made from the model's format string.
 */
using System.Collections.Generic;

namespace ElraVo.Headset;

public class HeadsetModel
{
    public static readonly HeadsetModel Fl100 = new HeadsetModel("Fl-100", "4C5B0001-C40B-49EE-9427-6E7CC8C388F3", "4C5B000{0:X}-C40B-49EE-9427-6E7CC8C388F3");
    public static readonly HeadsetModel Fl200 = new HeadsetModel("Fl-200", "EA8C0001-534B-11EC-BF63-0242AC130002", "EA8C000{0:X}-534B-11EC-BF63-0242AC130002");

    public readonly string ModelName;
    
    public readonly string SERVICE_UUID;
    public readonly string CHARACTERISTIC_ID_FORMAT;
    
    public readonly Dictionary<HeadsetCharacteristic, string> CharacteristicUuids = new();
    public readonly Dictionary<HeadsetCharacteristic, string> ServiceCharacteristicUuids = new();

    private HeadsetModel(string modelName, string serviceId, string idFormat)
    {
        ModelName = modelName;
        SERVICE_UUID = serviceId;
        CHARACTERISTIC_ID_FORMAT = idFormat;
        
        // Generate the full characteristic IDs from the format
        foreach (HeadsetCharacteristic hc in System.Enum.GetValues(typeof(HeadsetCharacteristic))) {
            // The "{0:X}" slot gets the enum value in uppercase hex, so a characteristic with
            // value 11 puts "B" there.
            var uuid = BaseHeadset.DEVICE_INFO_UUIDS.ContainsKey(hc) ? BaseHeadset.DEVICE_INFO_UUIDS[hc] : string.Format(CHARACTERISTIC_ID_FORMAT, (int)hc);
            
            // ServiceCharacteristicUuids leaves out the device-info entries, while
            // CharacteristicUuids holds every characteristic.
            if (!BaseHeadset.DEVICE_INFO_UUIDS.ContainsKey(hc))
                ServiceCharacteristicUuids.Add(hc, uuid);
            
            CharacteristicUuids.Add(hc, uuid);
        }
    }
}
