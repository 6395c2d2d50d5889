// Stand-in for the Windows Runtime Bluetooth LE API on machines without one: its radio is the
// folder named by the environment variable BLE_DEVICES, one sub-folder a peripheral, named by its
// 48-bit address in 12 hex digits and holding the files "name" and "characteristics".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Windows.Devices
{
    internal static class Radio
    {
        /// <summary>
        /// Each peripheral's folder by its address; none when BLE_DEVICES is unset or missing.
        /// </summary>
        internal static Dictionary<ulong, string> Peripherals()
        {
            var peripherals = new Dictionary<ulong, string>();
            var root = Environment.GetEnvironmentVariable("BLE_DEVICES");
            if (!string.IsNullOrEmpty(root) && Directory.Exists(root))
            {
                foreach (var folder in Directory.GetDirectories(root))
                {
                    ulong address;
                    if (ulong.TryParse(Path.GetFileName(folder), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address))
                    {
                        peripherals[address] = folder;
                    }
                }
            }
            return peripherals;
        }

        internal static string Name(string folder)
        {
            var file = Path.Combine(folder, "name");
            return File.Exists(file) ? File.ReadAllText(file).Trim() : "";
        }
    }
}
