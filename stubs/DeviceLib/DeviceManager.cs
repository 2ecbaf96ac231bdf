// Stand-in for the maker's DeviceLib library (not available): lists the devices of the device bench.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeviceLib
{
    public static class DeviceManager
    {
        /// <summary>
        /// The plugged-in devices whose type has this GUID.
        /// </summary>
        public static IEnumerable<DeviceInfo> EnumerateDevicesByGuid(string guid)
        {
            return Bench.ReadDevices()
                .Where(d => Bench.GuidOf(d.Type).Equals(guid, StringComparison.OrdinalIgnoreCase))
                .Select(d => d.Info).ToList();
        }

        /// <summary>
        /// The plugged-in device with this type GUID and path, else null.
        /// </summary>
        public static DeviceInfo SearchDeviceDevicePath(string guid, string devicePath)
        {
            return EnumerateDevicesByGuid(guid)
                .FirstOrDefault(d => d.DevicePath.Equals(devicePath, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class HidDeviceManager
    {
        /// <summary>
        /// True when a device with this path is plugged in and not marked closed.
        /// </summary>
        public static bool OpenDevice(string devicePath)
        {
            return Bench.ReadDevices().Any(d => d.Info.IsOpened
                && d.Info.DevicePath.Equals(devicePath, StringComparison.OrdinalIgnoreCase));
        }
    }
}
