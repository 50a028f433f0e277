/*
 * Stores per-package activation state in Settings as a package_settings object keyed by package id
 * text, and keeps each entry's product_key in step with the device key. Once stored, the device
 * key is read from Settings; on first use it is generated through GetUniqueKey and saved.
 * getPackageSetting creates entries as needed and hands a legacy activation code to the first new
 * entry while the migration flag is unset. save replaces an entry wholesale, and both read and
 * rewrite the whole dictionary.
 */
using System.Collections.Generic;
using MireLio.Model.Content;
using Newtonsoft.Json.Linq;

namespace MireLio.Util.Activation
{
    public class PackageSetting
    {
        public int package_id { get; set; }
        public string product_key { get; set; }
        public string activation_code { get; set; }
        public bool activated { get; set; }
        public long? course_update_check_time { get; set; }
    }

    public static class PackageSettingService
    {
        private const string KEY_UNIQUE_KEY = "unique_key";
        private const string KEY_PACKAGE_SETTINGS = "package_settings";
        private const string KEY_LEGACY_ACTIVATION = "activation_key";
        private const string KEY_LEGACY_MIGRATED = "legacy_activation_migrated";

        public static string uniqueKey
        {
            get
            {
                // Once stored, this key wins over recomputation, so it stays fixed even if
                // GetUniqueKey would now produce something else.
                var persisted = Settings.getInstance().getSettingsData()[KEY_UNIQUE_KEY]?.ToString();
                if (!string.IsNullOrWhiteSpace(persisted)) return persisted;
                var generated = GetUniqueKey.run();
                Settings.getInstance().setValueAndSave(KEY_UNIQUE_KEY, generated);
                return generated;
            }
        }

        public static string yearVersionId(Package package)
        {
            var year = package?.year_version ?? "";
            // Only the last character of year_version is used; a missing package or year gives an
            // empty string.
            return year.Length == 0 ? "" : year.Substring(year.Length - 1);
        }

        public static string productKeyFor(Package package, string deviceUniqueKey)
        {
            var keyBase = deviceUniqueKey ?? "";
            var yearId = yearVersionId(package);

            // A 14-character device key that already ends in the year digit drops
            // that digit before the year digit is appended.
            if (keyBase.Length == 14 && yearId.Length == 1 && keyBase[13] == yearId[0])
                keyBase = keyBase.Substring(0, 13);

            // Identifier "PKG", a year ending in "7" and key "DAAAAAAAAAAAA7" give
            // "PKGDAAAAAAAAAAAA7". A null package adds nothing for the identifier.
            return package?.identifier + keyBase + yearId;
        }

        private static Dictionary<string, PackageSetting> all()
        {
            // A missing or non-object entry gives an empty dictionary. Each read deserializes the
            // stored object afresh, so the returned settings are new objects until saved.
            return (Settings.getInstance().getSettingsData()[KEY_PACKAGE_SETTINGS] as JObject)?.ToObject<Dictionary<string, PackageSetting>>()
                ?? new Dictionary<string, PackageSetting>();
        }

        private static void saveAll(Dictionary<string, PackageSetting> settings)
        {
            Settings.getInstance().setValueAndSave(KEY_PACKAGE_SETTINGS, JObject.FromObject(settings));
        }

        public static PackageSetting getPackageSetting(Package package)
        {
            var key = productKeyFor(package, uniqueKey);
            var settings = all();
            PackageSetting setting;
            // A missing or null entry is created with the current product key and saved. An
            // existing entry is saved only when its product key changed, leaving activated and
            // activation_code as they were.
            if (!settings.TryGetValue(package.id.ToString(), out setting) || setting == null)
            {
                setting = new PackageSetting { package_id = package.id, product_key = key };
                settings[package.id.ToString()] = setting;
                // Migration runs before saveAll, so a copied legacy code is written in the same
                // save.
                migrateLegacyActivation(setting);
                saveAll(settings);
            }
            else if (key != setting.product_key)
            {
                setting.product_key = key;
                saveAll(settings);
            }
            return setting;
        }

        public static void save(PackageSetting setting)
        {
            var settings = all();
            // The whole entry for that package id is replaced, so the caller's object must carry
            // every field it wants kept.
            settings[setting.package_id.ToString()] = setting;
            saveAll(settings);
        }

        private static void migrateLegacyActivation(PackageSetting setting)
        {
            var settings = Settings.getInstance().getSettingsData();
            // The flag is set after the first attempt whether or not a legacy code existed. The
            // legacy code can therefore reach only one new entry, and never one that already has a
            // code.
            if (settings[KEY_LEGACY_MIGRATED]?.Type == JTokenType.Boolean && (bool)settings[KEY_LEGACY_MIGRATED]) return;
            var legacy = settings[KEY_LEGACY_ACTIVATION]?.ToString();
            if (!string.IsNullOrWhiteSpace(legacy) && string.IsNullOrEmpty(setting.activation_code)) setting.activation_code = legacy;
            Settings.getInstance().setValueAndSave(KEY_LEGACY_MIGRATED, true);
        }
    }
}
