/*
 * Shows exam content packages as cards, first from the locally known list and then from an online
 * refresh. The constructor starts loadAsync without awaiting it. loadAsync takes packages from
 * PackageService, falling back to the defaults, and renders them. It then replaces them with the
 * fetched list only when that list is non-empty and renders again, toggling the updating and ready
 * panels around the fetch. render rebuilds the cards from packages each time, marking the package
 * the sync service reports as active. A card's button opens the content page for its package.
 */
using MireLio.Model.Content;
using MireLio.Util;
using MireLio.Util.Content;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DalveRix.Views.Pages
{
    public partial class SelectPackagePage : Page
    {
        /// <summary>
        /// Replaced wholesale by loadAsync; render reads it on each call.
        /// </summary>
        private List<Package> packages = new List<Package>();
        /// <summary>
        /// Bound once as the ItemsSource and then cleared and refilled, so the items control
        /// follows it without the source being reset.
        /// </summary>
        private readonly ObservableCollection<PackageCardVM> cards = new ObservableCollection<PackageCardVM>();

        public SelectPackagePage()
        {
            InitializeComponent();
            pageHeader.Title = "Select Package";
            icPackages.ItemsSource = cards;
            // The task is discarded, so the constructor returns while the refresh runs.
            _ = loadAsync();
        }

        private async Task loadAsync()
        {
            // 1. Show bundled packages immediately.
            packages = PackageService.getInstance().all();
            if (packages.Count == 0) packages = PackageService.getDefaultPackages();
            render();

            // 2. Refresh from the package index while showing the "updating" panel.
            setUpdating(true);
            // Awaited without ConfigureAwait, so the rest resumes on the UI thread's context,
            // which render and setUpdating need because they touch controls.
            var result = await ContentSyncService.getInstance().fetchAndReconcile();
            // A null or empty result keeps the earlier list on screen.
            if (result != null && result.Count > 0)
            {
                packages = result;
                render();
            }
            setUpdating(false);
        }

        private void setUpdating(bool updating)
        {
            panelUpdating.Visibility = updating ? Visibility.Visible : Visibility.Collapsed;
            panelReady.Visibility    = updating ? Visibility.Collapsed : Visibility.Visible;
        }

        private void render()
        {
            // Example: 1 gives "1 package available", and 3 gives "3 packages available".
            tbPackageCount.Text = $"{packages.Count} package{(packages.Count == 1 ? "" : "s")} available";

            // With no packages, the old cards are not cleared, only hidden along with the list.
            if (packages.Count == 0)
            {
                icPackages.Visibility = Visibility.Collapsed;
                emptyState.Visibility = Visibility.Visible;
                return;
            }

            emptyState.Visibility = Visibility.Collapsed;
            icPackages.Visibility = Visibility.Visible;

            var active = ContentSyncService.getInstance().getActivePackage(packages);
            cards.Clear();
            foreach (var p in packages)
            {
                // The active package is matched by id, not by reference, so a refreshed list still
                // finds it.
                bool isCurrent = active != null && active.id == p.id;
                // "Primary500" must be a Color resource and "OutlineVariantBrush" a
                // SolidColorBrush, or the casts throw.
                var primaryBrush = (Color)Application.Current.Resources["Primary500"];

                cards.Add(new PackageCardVM
                {
                    package             = p,
                    display_name           = p.display_name,
                    year_version        = p.year_version,
                    examContentsSummary = $"{p.exam_contents.Count} exam content{(p.exam_contents.Count == 1 ? "" : "s")}",
                    actionLabel         = isCurrent ? "Manage subjects" : "Select package",
                    currentBadgeVisibility = isCurrent ? Visibility.Visible : Visibility.Collapsed,
                    yearVersionVisibility  = isCurrent ? Visibility.Collapsed : Visibility.Visible,
                    borderColor         = isCurrent ? primaryBrush : ((SolidColorBrush)Application.Current.Resources["OutlineVariantBrush"]).Color,
                    borderThickness     = new Thickness(isCurrent ? 1.6 : 1.0),
                    logoSource          = loadLogo(p)
                });
            }
        }

        /// <summary>
        /// Network logos use the logo string as an absolute URI, and bundled ones resolve as pack
        /// URIs into the app's resources. Any exception while building the URI or image, such as a
        /// malformed logo string, falls back to the blank logo.
        /// </summary>
        private static ImageSource loadLogo(Package package)
        {
            try
            {
                return new BitmapImage(package.hasNetworkLogo
                    ? new Uri(package.logo, UriKind.Absolute)
                    : new Uri("pack://application:,,,/" + package.bundledLogoPath, UriKind.Absolute));
            }
            catch
            {
                return new BitmapImage(new Uri(
                    "pack://application:,,,/Assets/images/exam_body/blank_logo.png",
                    UriKind.Absolute));
            }
        }

        private void PackageCard_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag is bound to its card, so the cast recovers the card and its
            // Package. Current and other cards both go to the same page.
            var package = (PackageCardVM)((FrameworkElement)sender).Tag;
            AppNavigationService.getInstance()?.navigateTo(new ShowPackageContentPage(package.package));
        }

        #region Nested ViewModel

        /// <summary>
        /// Plain properties with no change notification; render builds a new instance per package
        /// instead of updating existing ones.
        /// </summary>
        public class PackageCardVM
        {
            public MireLio.Model.Content.Package  package               { get; set; }
            public string                           display_name              { get; set; }
            public string                           year_version              { get; set; }
            public string                           examContentsSummary       { get; set; }
            public string                           actionLabel               { get; set; }
            public Visibility                       currentBadgeVisibility    { get; set; }
            public Visibility                       yearVersionVisibility     { get; set; }
            public Color                            borderColor               { get; set; }
            public Thickness                        borderThickness           { get; set; }
            public ImageSource                      logoSource                { get; set; }
        }

        #endregion
    }
}
