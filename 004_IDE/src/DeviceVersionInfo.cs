/*
 * Plain holder for a device's numeric type and version, its version text and its serial number.
 */
using System;

namespace IDE.Src
{
    public class DeviceVersionInfo
    {
        public int Type { get; set; }
        public int Version { get; set; }
        public string VersionString { get; set; }
        public string SerialNumber { get; set; }

        public DeviceVersionInfo()
	    {
	    }
    }
}
