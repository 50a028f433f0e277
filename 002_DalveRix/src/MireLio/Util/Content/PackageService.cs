/*
 * Keeps the package list as a JSON array inside the app's settings data under one key, and reads
 * or rewrites the whole list on each call. all deserialises fresh objects every time, add replaces
 * or appends by id, and ensureSeeded fills an empty store from the bundled package file.
 */
using MireLio.Model.Content;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MireLio.Util.Content
{
    public class PackageService
    {
        private const string KEY_PACKAGES = "content_packages";

        private static PackageService instance;
        private readonly Settings settings;

        public static PackageService getInstance()
        {
            if (instance == null)
            {
                instance = new PackageService();
            }
            return instance;
        }

        private PackageService()
        {
            settings = Settings.getInstance();
        }

        public List<Package> all()
        {
            var settingsData = settings.getSettingsData();
            if (!settingsData.ContainsKey(KEY_PACKAGES))
            {
                return new List<Package>();
            }
            // Every call returns new objects, so edits to the returned list are kept only if they
            // are passed back to saveAll. A stored JSON null gives an empty list.
            return JsonConvert.DeserializeObject<List<Package>>(settingsData[KEY_PACKAGES].ToString()) ?? new List<Package>();
        }

        public void saveAll(List<Package> packages)
        {
            // The list is serialised and parsed back so that the settings data holds a JSON token.
            // Then the whole settings data is written out.
            settings.getSettingsData()[KEY_PACKAGES] = JArray.Parse(JsonConvert.SerializeObject(packages));
            settings.saveSettings();
        }

        public void add(Package package)
        {
            var packages = all();
            // Example: with stored ids 1 and 2, a package with id 2 replaces the second entry,
            // while id 3 is appended.
            int existingIndex = packages.FindIndex(p => p.id == package.id);
            if (existingIndex >= 0)
            {
                packages[existingIndex] = package;
            }
            else
            {
                packages.Add(package);
            }
            saveAll(packages);
        }

        // Default packages bundled with the app, used before any content has been synced.
        public static List<Package> getDefaultPackages()
        {
            string data = FileReader.readFile(Path.Combine(Settings.JSON_FOLDER, "all_packages.json"));
            return data != null
                ? (JsonConvert.DeserializeObject<List<Package>>(data) ?? new List<Package>())
                : new List<Package>();
        }

        // No-op once packages already exist locally; otherwise seeds them from the bundled
        // all_packages.json.
        public void ensureSeeded()
        {
            if (all().Count > 0) return;
            saveAll(getDefaultPackages());
        }
    }
}
