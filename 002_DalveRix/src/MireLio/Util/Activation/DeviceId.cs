/*
 * Produces a raw identifier for the machine. It prefers the SMBIOS product UUID read through WMI,
 * then the Windows MachineGuid from the registry, and finally a random GUID. A value is accepted
 * only when it has at least eight characters after trimming, and the UUID must also not be a
 * common placeholder. The random fallback lives in a static field, so it stays the same within one
 * process but changes on every run.
 */
using System;
using System.Management;
using Microsoft.Win32;

namespace MireLio.Util.Activation
{
    public static class DeviceId
    {
        private static string fallbackDeviceId;

        public static bool isUsableDeviceId(string deviceId)
        {
            return deviceId != null && deviceId.Trim().Length >= 8;
        }

        public static bool isUsableWindowsHardwareId(string id)
        {
            if (!isUsableDeviceId(id)) return false;
            var normalized = id.ToUpperInvariant();
            // All-zero and all-F UUIDs and ones containing placeholder text are rejected, because
            // they do not single out one machine.
            return normalized != "00000000-0000-0000-0000-000000000000"
                && normalized != "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF"
                && !normalized.Contains("TO BE FILLED")
                && !normalized.Contains("DEFAULT STRING");
        }

        public static string getDeviceId()
        {
            string deviceId = "";
            try
            {
                deviceId = getWindowsDeviceId() ?? "";
            }
            catch (Exception ex)
            {
                // Lookup errors are logged and fall through to the random fallback, so getDeviceId
                // always returns a value.
                Helpers.log("DeviceId: " + ex.Message, false);
            }

            deviceId = deviceId.Trim();
            if (isUsableDeviceId(deviceId)) return deviceId;

            return fallbackDeviceId ?? (fallbackDeviceId = Guid.NewGuid().ToString());
        }

        private static string getWindowsDeviceId()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
                {
                    // The first usable UUID among the returned rows wins; if none qualifies, the
                    // registry value is tried.
                    foreach (ManagementBaseObject obj in searcher.Get())
                    {
                        var uuid = obj["UUID"]?.ToString()?.Trim();
                        if (isUsableWindowsHardwareId(uuid)) return uuid;
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.log("DeviceId hardware UUID: " + ex.Message, false);
            }

            return getWindowsMachineGuid();
        }

        private static string getWindowsMachineGuid()
        {
            try
            {
                // Registry64 reads the 64-bit view, so a 32-bit process sees the same MachineGuid
                // as a 64-bit one.
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    string machineGuid = key?.GetValue("MachineGuid")?.ToString()?.Trim();
                    return isUsableDeviceId(machineGuid) ? machineGuid : null;
                }
            }
            catch (Exception ex)
            {
                Helpers.log("DeviceId MachineGuid: " + ex.Message, false);
                return null;
            }
        }
    }
}
