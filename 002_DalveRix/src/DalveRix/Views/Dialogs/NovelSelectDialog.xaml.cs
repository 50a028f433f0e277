/*
 * Modal picker that offers a fixed list of novels and closes as soon as one is chosen, leaving it
 * in selectedNovel with DialogResult true. Cancel closes with false, and selectedNovel stays null.
 */
using MireLio.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for NovelSelectDialog.xaml
    /// </summary>
    public partial class NovelSelectDialog : Window
    {
        public List<Novel> NovelList;
        public Novel selectedNovel = null;

        public NovelSelectDialog() {
            // The list is filled before InitializeComponent, so it already exists while the XAML
            // loads.
            NovelList = getNovelList();

            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private List<Novel> getNovelList()
        {
            return new List<Novel>()
            {
                new Novel(){ title = "Novel 1"},
                new Novel(){ title = "Novel 2"},
                new Novel(){ title = "Novel 3"},
                new Novel(){ title = "Novel 4"},
                new Novel(){ title = "Novel 5"},
                new Novel(){ title = "Novel 6"}, 
                new Novel(){ title = "Novel 7"},
            };
        }

        private void lbNovelList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedNovel = (Novel) ((ListBox) sender).SelectedItem;
            // Setting DialogResult closes a window shown with ShowDialog, so any selection ends
            // the dialog at once.
            DialogResult = true;
        }
    }
}
