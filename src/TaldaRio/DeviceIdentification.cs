using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Identifies the device to the TalsaVik backend.
    /// </summary>
    public class DeviceIdentification
    {
        public static readonly DeviceIdentification Instance = new DeviceIdentification();

        public string GetTalsaVikDeviceId()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }
    }
}
