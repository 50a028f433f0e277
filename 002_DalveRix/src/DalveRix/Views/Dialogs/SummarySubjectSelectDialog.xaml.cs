/*
 * Lets the user pick one summary subject from a bound list, with the dialog itself as DataContext
 * exposing the list and title. Picking an item stores it in selectedSummarySubject and closes with
 * a true result, while cancel closes with false.
 */
using MireLio.Model;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for SummarySubjectSelectDialog.xaml
    /// </summary>
    public partial class SummarySubjectSelectDialog : Window
    {
        public ObservableCollection<SummarySubject> summarySubjectList { get; set; }
        public String title { get; set; }
        public SummarySubject selectedSummarySubject;
        public SummarySubjectSelectDialog(ObservableCollection<SummarySubject> summarySubjectList, String title)
        {
            this.summarySubjectList = summarySubjectList;
            this.title = title;

            InitializeComponent();
            DataContext = this;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void lbSummarySubjectList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedSummarySubject = (SummarySubject)((ListBox)sender).SelectedItem;
            DialogResult = true;
        }
    }
}
