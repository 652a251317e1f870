/*
 * Supplies the device's unique id as Base64 text for the reports. It reads the id from the phone's
 * extended properties once and caches it in the static field.
 */
using System;
using Microsoft.Phone.Info;

namespace AppAllianceSDK
{
    class SystemInfo
    {
        private static string _DeviceUniqueId;
        public static string DeviceUniqueId
        {
            get
            {
                if (_DeviceUniqueId == null)
                    _DeviceUniqueId = Convert.ToBase64String((byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId"));
                return _DeviceUniqueId;
            }
        }
    }
}
