/*
 * Shows a list of announcements in a scrolling window, one card per message, built in code rather
 * than in markup. The constructor builds the cards at once; OK closes the window with a true
 * result.
 */
using MireLio.Model;
using MaterialDesignThemes.Wpf;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DalveRix.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for DisplayAnnouncement.xaml
    /// </summary>
    public partial class DisplayAnnouncement : Window
    {
        public DisplayAnnouncement(List<Announcement> announcements)
        {
            InitializeComponent();
            display(announcements);
        }

        /// <summary>
        /// Cards follow the order of the list; an empty list leaves an empty scroll area with just
        /// the OK button.
        /// </summary>
        private void display(List<Announcement> announcements)
        {
            StackPanel mainPanel = new StackPanel();
            foreach (Announcement announcement in announcements)
            {
                // The brushes come from the application resources by key, so those keys must exist
                // when the dialog is built.
                Border card = new Border
                {
                    Background = (Brush)Application.Current.Resources["RaisedSurfaceBrush"],
                    BorderBrush = (Brush)Application.Current.Resources["OutlineVariantBrush"], BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(14), Padding = new Thickness(18, 16, 18, 16), Margin = new Thickness(2, 0, 2, 12),
                    Effect = new System.Windows.Media.Effects.DropShadowEffect { Opacity = 0.1, BlurRadius = 14, ShadowDepth = 3 }
                };
                StackPanel content = new StackPanel();
                // Primary500 is unboxed to a Color, not a Brush, so that resource must hold a
                // Color; the tile uses it at 14% opacity behind the icon.
                Border iconTile = new Border { Width = 36, Height = 36, CornerRadius = new CornerRadius(10),
                    Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)Application.Current.Resources["Primary500"]) { Opacity = 0.14 },
                    Margin = new Thickness(0, 0, 0, 10) };
                iconTile.Child = new MaterialDesignThemes.Wpf.PackIcon
                {
                    Kind = PackIconKind.LightbulbOutline, Width = 18, Height = 18,
                    Foreground = (Brush)Application.Current.Resources["PC_700"],
                    HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
                };
                content.Children.Add(iconTile);
                content.Children.Add(new TextBlock { Text = announcement.message, TextWrapping = TextWrapping.Wrap, FontSize = 14 });
                card.Child = content;
                mainPanel.Children.Add(card);
            }
            // Replaces anything already in the scroll viewer with the new panel.
            scrollviewer.Content = mainPanel;
        }

        private void okay_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
