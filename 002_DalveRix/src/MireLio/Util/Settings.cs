/*
 * Holds the app's settings as one JSON object in a singleton, stored encrypted with MCrypt in a
 * file under the common application data folder. The constructor creates the file on first run and
 * then loads and decrypts it. Other classes can edit the object returned by getSettingsData
 * directly and then call saveSettings, as AnnouncementHandler does. The class also defines the
 * folders for bundled and downloaded content that FileReader searches.
 */
using System;
using System.IO;
using System.Windows;
using Dravitia;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace MireLio.Util
{
    class Settings
    {
        public const string KEY_LAST_ANNOUNCEMENT_CHECK = "last_announcement_check";

        public const string KEY_LAST_ANNOUNCEMENT_ID = "last_announcement_id";

        public const string KEY_LAST_CONTENT_UPDATE_CHECK = "last_content_update_check";

        private readonly string FILE_NAME;
        private const string KEY_ACTIVATION_KEY = "activation_key";
        private const string KEY_IS_EXTRACTED = "is_extracted";
        private const string KEY_DARK_THEME = "dark_theme";
        private const string KEY_ACTIVE_PACKAGE_ID = "active_package_id";
        private static Settings settingsObj;

        /// <summary>
        /// Built from the common application data folder with forward slashes, unlike BASE_FOLDER.
        /// </summary>
        public static readonly string BASE_FOLDER2 = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/" + FileReader.APP_NAMESPACE + "/";
        /// <summary>
        /// Bundled assets sit in an Assets folder beside the running executable.
        /// </summary>
        public static readonly string BASE_FOLDER = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Assets\\";

        // Digitized content paths
        public static readonly string MAIN_BASE_FOLDER = BASE_FOLDER + "Content\\main\\";
        public static readonly string MAIN_QUESTIONS_FOLDER = MAIN_BASE_FOLDER + "questions";
        public static readonly string MAIN_IMAGES_FOLDER = MAIN_BASE_FOLDER + "images";
        /// <summary>
        /// Downloaded content lives under the app's common data folder. FileReader checks here
        /// before MAIN_BASE_FOLDER.
        /// </summary>
        public static readonly string DOWNLOADED_CONTENT_BASE_FOLDER = new CommonApplicationData("Northwind Tutors LTD", KStrings.APP_NAMESPACE + " UTME", true).ApplicationFolderPath + "\\Content\\main\\";


        // General Content paths
        public static readonly string GC_CONTENT_FOLDER = BASE_FOLDER + "Content\\gc_content\\";
        public static readonly string WORD_CHALLENGE_FOLDER = BASE_FOLDER + "word_challenge\\";
        public static readonly string JSON_FOLDER = BASE_FOLDER + "json\\";

        public string applicationFolder { get; private set; }
        /// <summary>
        /// Starts as an empty object, so a first-run save writes an encrypted "{}".
        /// </summary>
        private JObject settingsData = new JObject();
        private readonly object fileWriteLock = new object();

        public Settings()
        {
            try
            {
                // The settings file name is the MD5 text of "settings.txt" inside the application
                // data folder.
                CommonApplicationData cad = new CommonApplicationData("Northwind Tutors LTD", KStrings.APP_NAMESPACE + " UTME", true);
                applicationFolder = cad.ApplicationFolderPath + "/";

                FILE_NAME = applicationFolder + Helpers.md5("settings.txt");
                // Writing the empty object first means loadSettings always finds a file to read on
                // the first run.
                if (!File.Exists(FILE_NAME))
                {
                    saveSettings();
                }
                loadSettings();

            }
            catch (Exception e)
            {
                MessageBox.Show("Error creating folders: " + e.Message);
            }

        }

        public static Settings getInstance()
        {
            if (settingsObj == null)
            {
                settingsObj = new Settings();
            }
            return settingsObj;
        }

        public JObject getSettingsData()
        {
            return settingsData;
        }
        private void loadSettings()
        {
            string data = File.ReadAllText(FILE_NAME);
            if (data == null)
            {
                return;
            }

            // The whole file is decrypted and parsed, replacing the in-memory object.
            this.settingsData = JObject.Parse(MCrypt.getInstance().Decrypt(data));
        }

        public void saveSettings()
        {
            // The lock keeps this write and setValueAndSave from writing the file at the same
            // time.
            lock (fileWriteLock)
            {
                if (settingsData == null)
                {
                    return;
                }
                File.WriteAllText(FILE_NAME, MCrypt.getInstance().Encrypt(settingsData.ToString()));
            }
        }

        /// <summary>
        /// Sets one key and writes the file in a single locked step.
        /// </summary>
        public void setValueAndSave(string key, JToken value)
        {
            lock (fileWriteLock)
            {
                if (settingsData == null)
                {
                    return;
                }
                settingsData[key] = value;
                File.WriteAllText(FILE_NAME, MCrypt.getInstance().Encrypt(settingsData.ToString()));
            }
        }

        /// <summary>
        /// Changes memory only. The value reaches disk at the next saveSettings call.
        /// </summary>
        public void setActivationKey(string activationKey)
        {
            this.settingsData[KEY_ACTIVATION_KEY] = activationKey;
        }

        public void setIsExtracted(bool isExtracted)
        {
            this.settingsData[KEY_IS_EXTRACTED] = isExtracted;
        }

        public string getActivationKey()
        {
            if (settingsData.ContainsKey(KEY_ACTIVATION_KEY))
                return this.settingsData.GetValue(KEY_ACTIVATION_KEY).ToString();
            return "";
        }

        /// <summary>
        /// True only when the flag is stored as true and the main content folder still exists on
        /// disk.
        /// </summary>
        public bool isExtracted()
        {
            if (settingsData.ContainsKey(KEY_IS_EXTRACTED) && Directory.Exists(MAIN_BASE_FOLDER))
                return (bool)settingsData.GetValue(KEY_IS_EXTRACTED);
            return false;
        }

        public void setDarkTheme(bool isDark)
        {
            settingsData[KEY_DARK_THEME] = isDark;
            saveSettings();
        }

        public bool isDarkTheme()
        {
            if (settingsData.ContainsKey(KEY_DARK_THEME))
                return (bool)settingsData.GetValue(KEY_DARK_THEME);
            return false;
        }

        /// <summary>
        /// Unlike the activation key and extracted flag, this setter saves at once, as setDarkTheme
        /// does.
        /// </summary>
        public void setActivePackageId(int packageId)
        {
            settingsData[KEY_ACTIVE_PACKAGE_ID] = packageId;
            saveSettings();
        }

        /// <summary>
        /// Returns null until a package id has been stored.
        /// </summary>
        public int? getActivePackageId()
        {
            if (settingsData.ContainsKey(KEY_ACTIVE_PACKAGE_ID))
                return (int)settingsData.GetValue(KEY_ACTIVE_PACKAGE_ID);
            return null;
        }
    }
}
