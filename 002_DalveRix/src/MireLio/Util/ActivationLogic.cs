/*
 * Decides whether the app counts as activated for the active content package, and stores an
 * activation code the user enters. The active package is looked up from the package list on every
 * access, and its stored setting supplies the product key and the saved code. A code is valid
 * when, after spaces and one leading A are removed, it equals hashString of the product key.
 * Activation also requires the package not to be expired against the bundled catalogue.
 * activateApp saves the setting, with the prefix restored, only after the code passes that check.
 */
using MireLio.Model.Content;
using MireLio.Util.Activation;
using MireLio.Util.Content;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MireLio.Util {
    public class ActivationLogic {
        private const int ACTIVATION_KEY_LENGHT = 12;
        private const string ACTIVATION_CODE_PREFIX = "A";
        private static ActivationLogic activationLogic;
        // Bundled default-package catalogue; isExpired() reads expiry dates from it.
        private static readonly Lazy<List<Package>> defaultPackages = new Lazy<List<Package>>(PackageService.getDefaultPackages);

        /// <summary>
        /// Creates the instance on the first call and returns the same one afterwards.
        /// </summary>
        public static ActivationLogic getInstance() {
            return activationLogic == null
                    ? activationLogic = new ActivationLogic()
                    : activationLogic;
        }

        /// <summary>
        /// Recomputed on every read, so it follows a change of active package without any caching.
        /// </summary>
        private static Package activePackage {
            get {
                return ContentSyncService.getInstance().getActivePackage(PackageService.getInstance().all());
            }
        }

        private static Activation.PackageSetting activeSetting {
            get {
                Package package = activePackage;
                return package == null ? null : PackageSettingService.getPackageSetting(package);
            }
        }

        /// <summary>
        /// A missing setting, a code that does not match its product key, or an expired package
        /// each give false.
        /// </summary>
        public bool isActivated {
            get {
                Activation.PackageSetting setting = activeSetting;
                return setting != null
                    && isCodeValid(setting.product_key, setting.activation_code)
                    && !isExpired(activePackage);
            }
        }

        // The bundled catalogue's expiry date for the package takes precedence over the stored
        // expires_at; the package's own date is used only when it is not in the catalogue.
        public static bool isExpired(Package package) {
            // A null package, or an expires_at that is missing or cannot be parsed, counts as not
            // expired.
            if (package == null) {
                return false;
            }

            Package source = defaultPackages.Value.FirstOrDefault(p => p.id == package.id) ?? package;
            return DateTime.TryParse(source.expires_at, out DateTime expiresAt)
                && expiresAt < DateTime.Now;
        }

        // isActivationCodeCorrect checks user input against the active package's product key;
        // isCodeValid validates a code against a given product key.
        public bool isActivationCodeCorrect(string activationCode) {
            return isCodeValid(getProductKey(), activationCode);
        }

        public bool isCodeValid(string productKey, string activationCode) {
            if (string.IsNullOrEmpty(activationCode) || string.IsNullOrEmpty(productKey)) {
                return false;
            }

            // The code is compared with hashString output, so spaces and a single leading A or a
            // are dropped first.
            activationCode = activationCode.Trim().Replace(" ", "");
            if (activationCode.Length > 0 && activationCode.Substring(0, 1).ToUpperInvariant() == ACTIVATION_CODE_PREFIX) {
                activationCode = activationCode.Substring(1);
            }

            return hashString(productKey) == activationCode;
        }

        public void activateApp(string activationCode) {
            activationCode = (activationCode ?? "").Trim().Replace(" ", "");
            if (activationCode.Length == 0) {
                return;
            }
            // Runs after the empty check, so Substring(0, 1) always has a character to read.
            if (activationCode.Substring(0, 1).ToUpperInvariant() == ACTIVATION_CODE_PREFIX) {
                activationCode = activationCode.Substring(1);
            }

            Activation.PackageSetting setting = activeSetting;
            if (setting == null || !isCodeValid(setting.product_key, activationCode)) {
                return;
            }

            // The saved code always carries the A prefix, and isCodeValid strips it again whenever
            // the saved code is checked.
            setting.activation_code = ACTIVATION_CODE_PREFIX + activationCode;
            setting.activated = true;
            PackageSettingService.save(setting);
        }

        public string getActivationCode() {
            return activeSetting?.activation_code ?? "";
        }

        public string getProductKey() {
            return getProductKey(false);
        }

        public string getProductKey(bool isFormated) {
            string productKey = activeSetting?.product_key;
            return isFormated ? Helpers.addSpaces(productKey, 4) : productKey;
        }

        public string getDeviceUniqueKey() {
            return PackageSettingService.uniqueKey;
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Other input is trimmed, stripped of spaces
        /// and upper-cased, so "ab" and "A B" hash alike. Each byte contributes the last two hex
        /// digits of byte*31 + sum*index. Example: "AB" has bytes 65 and 66 with sum 131. Index 0
        /// gives 2015 = 0x7DF, which contributes "DF". Index 1 gives 2046 + 131 = 2177 = 0x881,
        /// which contributes "81". The digest input is therefore "DF81".
        /// </summary>
        public string hashString(string s) {
            if (string.IsNullOrEmpty(s)) {
                return s;
            }
            s = s.Trim().Replace(" ", "").ToUpper();
            byte[] data = Encoding.UTF8.GetBytes(s);
            StringBuilder sb = new StringBuilder();
            int total = getSum(data);
            for (int i = 0; i < data.Length; i++) {
                int hex = data[i] * 31;
                hex += total * i;
                string  hexSring = hex.ToString("X");
                // Single-digit values are padded with a leading 0, so every byte contributes
                // exactly two characters.
                if (hexSring.Length==1) {
                    sb.Append(0);
                    sb.Append(hexSring[hexSring.Length-1]);
                } else {
                    sb.Append(hexSring.Substring(hexSring.Length - 2, 2));
                }
            }
            string md5Hash = Helpers.md5(sb.ToString().ToUpper());
            // The key is the 12 characters starting at index 10 of the digest after its letters
            // are mapped to digits.
            return replaceLetters(md5Hash).Substring(10, ACTIVATION_KEY_LENGHT);
        }

        private int getSum(byte[] arr) {
            int t = 0;
            for (int i = 0; i < arr.Length; i++) {
                t += arr[i];
            }
            return t;
        }

        /// <summary>
        /// After lower-casing, maps a–f to 3–8 and 0 to 9. No earlier replacement produces a 0, so
        /// a hex input comes out as the digits 1–9 only.
        /// </summary>
        private string replaceLetters(string str) {
            str = str.ToLower();
            str = str.Replace("a", "3");
            str = str.Replace("b", "4");
            str = str.Replace("c", "5");
            str = str.Replace("d", "6");
            str = str.Replace("e", "7");
            str = str.Replace("f", "8");
            str = str.Replace("0", "9");
            return str;
        }
    }
}
