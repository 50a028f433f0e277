/*
 * Lists summary subjects as buttons and, when one is clicked, asks the navigation service to
 * replace this page, passing the chosen subject to the onSelected callback.
 */
using MireLio.Util;
using MireLio.Model;
using MireLio.Views.Dialogs;
using System;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Pages
{
    /// <summary>
    /// Interaction logic for SummarySubjectSelectPage.xaml
    /// </summary>
    public partial class SummarySubjectSelectPage : Page
    {
        public ObservableCollection<SummarySubject> summarySubjectList { get; set; }
        public String title { get; set; }
        readonly Action<SummarySubject> onSelected;
        public SummarySubjectSelectPage(ObservableCollection<SummarySubject> summarySubjectList, String title, Action<SummarySubject> onSelect)
        {
            this.summarySubjectList = summarySubjectList;
            this.title = title;
            this.onSelected = onSelect;
            InitializeComponent();
            pageHeader.Title = title;
            this.DataContext = this;
        }

        private void SummarySubject_Click(object sender, RoutedEventArgs e)
        {
            select((sender as FrameworkElement)?.DataContext as SummarySubject);
        }

        private void select(SummarySubject selected)
        {
            if (selected == null)
                return;
            // Clicks whose DataContext is not a SummarySubject are ignored. The callback runs
            // inside replaceSelf, so the next page is built as part of the navigation that
            // replaces this one.
            AppNavigationService.getInstance()?.replaceSelf(() => onSelected?.Invoke(selected));
        }
    }
}
