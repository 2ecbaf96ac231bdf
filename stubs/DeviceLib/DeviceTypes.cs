// Stand-in for the maker's DeviceLib library (not available): device types and records as the device bench gives them.
using System;
using System.ComponentModel;

namespace DeviceLib
{
    /// <summary>
    /// Device kinds; each Description is the kind's device-interface class GUID.
    /// </summary>
    public enum DevType
    {
        [Description("{50DD5230-BA8A-11D1-BF5D-0000F805F530}")]
        SmartCard,
        [Description("{4D1E55B2-F16F-11CF-88CB-001111000030}")]
        Barcode,
        [Description("{86E0D1E0-8089-11D0-9CE4-08003E301F73}")]
        Mrz
    }

    public class DeviceInfo
    {
        public string Vid { get; set; }
        public string Pid { get; set; }
        public string Description { get; set; }
        public string ProductName { get; set; }
        public string DevicePath { get; set; }
        public bool IsOpened { get; set; }
    }

    /// <summary>
    /// A device that arrived or was removed; Guid is its type's Description.
    /// </summary>
    public class DeviceEvent : EventArgs
    {
        public string Guid { get; set; }
        public string DevicePath { get; set; }
        public string Vid { get; set; }
        public string Pid { get; set; }
    }
}
