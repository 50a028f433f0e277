/*
 * Writes a per-user custom URL scheme entry in the registry. Its open command launches the running
 * executable with the link as one quoted argument.
 */
using System;
using Microsoft.Win32;

namespace MireLio.Util.DeepLink {
    public static class DeepLinkProtocolRegistrar {
        /// <summary>
        /// Registers an HKCU\Software\Classes\&lt;scheme&gt; entry so browsers and shells can launch this
        /// app with custom-scheme URIs. Safe to call on every start — the open command is only
        /// rewritten when it no longer matches the current executable path.
        /// </summary>
        public static void ensureRegistered(string schemeName) {
            try {
                string exePath = Environment.ProcessPath;
                // Quoting both the path and %1 keeps paths and links that contain spaces as single
                // arguments.
                string command = $"\"{exePath}\" \"%1\"";

                // CreateSubKey opens the key if it already exists, so repeated calls reuse it.
                using (RegistryKey root = Registry.CurrentUser.CreateSubKey($@"Software\Classes\{schemeName}")) {
                    if (root == null) return;

                    root.SetValue("", $"URL:{KStrings.APP_NAME} Exam Link");
                    root.SetValue("URL Protocol", ""); // empty REG_SZ = the marker Windows requires

                    using (RegistryKey commandKey = root.CreateSubKey(@"shell\open\command")) {
                        if (commandKey == null) return;

                        string current = commandKey.GetValue("") as string;
                        if (!string.Equals(command, current, StringComparison.OrdinalIgnoreCase)) {
                            commandKey.SetValue("", command);
                        }
                    }
                }
            } catch (Exception ex) {
                // Failures are only logged, so startup continues without the registration.
                Helpers.log($"DeepLinkProtocolRegistrar.ensureRegistered() error: {ex.Message}");
            }
        }
    }
}
