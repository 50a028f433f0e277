/*
 * Keeps one raw device identifier in up to three files: under ProgramData, under AppData and under
 * the user's Documents folder. getUniqueKey accepts a stored value only when it is usable and
 * identical in every existing copy, then writes it back to all locations. Otherwise it takes a
 * fresh DeviceId value and overwrites every copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MireLio.Util.Activation
{
    public class HandleUniqueKey
    {
        /// <summary>
        /// The file name is the MD5 hex of a fixed text, so every location uses the same
        /// 32-character name.
        /// </summary>
        public static readonly string filename = DeviceKeyHash.md5("unique_key");

        private List<string> files()
        {
            var appName = KStrings.PARTNER_APP_NAME;
            var home = Environment.GetEnvironmentVariable("HOME") ?? Environment.GetEnvironmentVariable("USERPROFILE");
            var programDataBase = Environment.GetEnvironmentVariable("PROGRAMDATA");
            var appDataBase = Environment.GetEnvironmentVariable("APPDATA");
            var userDataBase = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "MireLio LTD",
                appName);
            // A missing environment variable, or one naming a folder that does not exist, sends
            // its path under the roaming application-data folder. The list therefore has two
            // entries, plus a third when a home folder is known.
            var programDataPath = programDataBase != null && Directory.Exists(programDataBase) ? programDataBase : userDataBase;
            var appDataPath = appDataBase != null && Directory.Exists(appDataBase) ? appDataBase : Path.Combine(userDataBase, "content");

            var list = new List<string>
            {
                Path.Combine(programDataPath, appName, filename),
                Path.Combine(appDataPath, appName, filename)
            };

            if (!string.IsNullOrEmpty(home))
            {
                list.Add(Path.Combine(home, "Documents", appName, filename));
            }

            return list;
        }

        private static string read(string file)
        {
            try { return File.ReadAllText(file).Trim(); } catch { return null; }
        }

        public string getUniqueKey()
        {
            var list = files();
            // Recover only a usable key that agrees with every existing copy.
            string key = null;
            // If ProgramData holds "ABCD1234" and AppData holds "WXYZ9876", neither matches every
            // copy, so nothing is recovered and a new DeviceId value replaces both.
            foreach (var file in list.Where(File.Exists))
            {
                var value = read(file);
                if (isValidKey(value, list))
                {
                    key = value;
                    break;
                }
            }

            if (key != null)
            {
                // Writing the recovered key back restores any copy that was deleted.
                saveKeyToAllLocations(key, list);
                return key;
            }

            // A new key is only as stable as DeviceId: a hardware UUID or MachineGuid repeats
            // across runs, but the random fallback does not.
            key = DeviceId.getDeviceId();
            saveKeyToAllLocations(key, list);
            return key;
        }

        private static bool isValidKey(string key, List<string> list)
        {
            var normalized = key?.Trim();
            if (!DeviceId.isUsableDeviceId(normalized)) return false;
            // A copy that exists but cannot be read gives null, which fails the match for every
            // candidate.
            return list.Where(File.Exists).All(file => read(file) == normalized);
        }

        private static void saveKeyToAllLocations(string key, List<string> list)
        {
            key = key.Trim();
            foreach (var file in list)
            {
                try
                {
                    // Each location is written on its own. A failure is logged, the remaining
                    // locations are still written, and the key is returned either way.
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, key);
                }
                catch (Exception ex)
                {
                    Helpers.log("Error saving key: " + ex.Message, false);
                }
            }
        }
    }
}
