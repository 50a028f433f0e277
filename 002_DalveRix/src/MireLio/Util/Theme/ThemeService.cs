/*
 * Switches the app between light and dark MaterialDesign base themes and swaps in a matching
 * semantic colour dictionary, with Windows high contrast overriding both. A lazily created single
 * instance keeps the current choice in isDark, saves it through Settings on each apply, and raises
 * the static ThemeChanged event afterwards. It also listens for system parameter changes, so
 * turning high contrast on or off reapplies the theme without changing the saved choice.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace MireLio.Util.Theme
{
    public class ThemeService
    {
        private static ThemeService instance;
        private readonly Settings settings;

        /// <summary>
        /// Creating the instance subscribes to system parameter changes, so high contrast tracking
        /// starts with the first call.
        /// </summary>
        public static ThemeService getInstance()
        {
            if (instance == null)
                instance = new ThemeService();
            return instance;
        }

        public bool isDark { get; private set; }

        public static event Action ThemeChanged;

        private ThemeService()
        {
            settings = Settings.getInstance();
            SystemParameters.StaticPropertyChanged += systemParameters_StaticPropertyChanged;
        }

        public void applySavedTheme()
        {
            apply(settings.isDarkTheme());
        }

        public void toggle()
        {
            // Works from the in-memory value, so applySavedTheme or apply should run first;
            // otherwise isDark starts false and a toggle gives dark.
            apply(!isDark);
        }

        public void apply(bool dark)
        {
            // Resources are replaced before listeners are told, so ThemeChanged handlers see the
            // new colours.
            isDark = dark;
            applyPalette(dark);
            applySemanticColorDictionary(dark);
            settings.setDarkTheme(dark);
            ThemeChanged?.Invoke();
        }

        private void systemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name means any property may have changed, so it is treated
            // like a HighContrast change; any other named property is ignored.
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != "HighContrast")
                return;

            // Reuses isDark and skips settings, so the saved choice stays as it was.
            applyPalette(isDark);
            applySemanticColorDictionary(isDark);
            ThemeChanged?.Invoke();
        }

        // High contrast always forces the light base theme; the current primary and secondary colours are kept.
        private static void applyPalette(bool dark)
        {
            var paletteHelper = new PaletteHelper();
            ITheme current = paletteHelper.GetTheme();
            IBaseTheme baseTheme = dark && !SystemParameters.HighContrast ? MaterialDesignThemes.Wpf.Theme.Dark : MaterialDesignThemes.Wpf.Theme.Light;
            var theme = MaterialDesignThemes.Wpf.Theme.Create(baseTheme, current.PrimaryMid.Color, current.SecondaryMid.Color);
            // Copied over so the existing light and dark shades are kept rather than those Create
            // set from the mid colours.
            theme.PrimaryLight = current.PrimaryLight;
            theme.PrimaryMid = current.PrimaryMid;
            theme.PrimaryDark = current.PrimaryDark;
            theme.SecondaryLight = current.SecondaryLight;
            theme.SecondaryMid = current.SecondaryMid;
            theme.SecondaryDark = current.SecondaryDark;
            paletteHelper.SetTheme(theme);
        }

        private static void applySemanticColorDictionary(bool dark)
        {
            // High contrast wins over dark: dark set to true with high contrast on picks the
            // HighContrast file.
            string variant = SystemParameters.HighContrast ? "HighContrast" : (dark ? "Dark" : "Light");
            var source = new Uri("/DalveRix;component/src/Theme/AppSemanticColors." + variant + ".xaml", UriKind.Relative);
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            // Only the first dictionary whose source contains AppSemanticColors is removed. The
            // new one is appended, and being last in MergedDictionaries, its keys take precedence
            // over earlier ones.
            ResourceDictionary existing = dictionaries.FirstOrDefault(d => d.Source != null && d.Source.OriginalString.Contains("AppSemanticColors"));
            if (existing != null)
                dictionaries.Remove(existing);
            dictionaries.Add(new ResourceDictionary { Source = source });
        }
    }
}
