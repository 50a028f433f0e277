/*
 * Lists announcements in a modal window, one white rounded box per message, stacked vertically
 * inside the scroll viewer; the okay button closes it with a true result.
 */
using MireLio.Model;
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
            // The panel is built once in code rather than bound, so later changes to the list do
            // not appear. An empty list leaves the scroll viewer showing an empty panel.
            display(announcements);
        }

        private void display(List<Announcement> announcements)
        {
            StackPanel announcementList = new StackPanel();
            foreach(Announcement announcement in announcements)
            {
                Border announcementBox = new Border();
                announcementBox.Background = Brushes.White;
                announcementBox.CornerRadius = new CornerRadius(10);
                announcementBox.Margin = new Thickness(5, 10, 5, 0);
                TextBlock textBlock = new TextBlock();
                textBlock.Text = announcement.message;
                announcementBox.Child = textBlock;
                announcementList.Children.Add(announcementBox);
            }
            scrollviewer.Content = announcementList;
        }

        private void okay_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
