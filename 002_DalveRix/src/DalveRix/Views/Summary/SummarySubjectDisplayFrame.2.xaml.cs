/*
 * Shows a list of summary subjects beside a content pane and renders the chosen subject's text,
 * taken from its content or else read from its file. Without activation, only the first subject
 * can be opened unless the title is a particular syllabus title; choosing another subject opens
 * the activation prompt instead. Images referenced in the content are resolved either through
 * course-session image paths or relative to the content folder, and then handed back to the
 * renderer through its callback.
 */
using DalveRix.Views.Dialogs;
using MireLio.Model;
using MireLio.Util;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DalveRix.Views.Summary
{
    /// <summary>
    /// Interaction logic for SummarySubjectDisplayFrame.xaml
    /// </summary>
    public partial class SummarySubjectDisplayFrame : Window
    {
        public ObservableCollection<SummarySubject> summarySubjectList { get; set; }
        public string title { get; set; }
        private SummarySubject currentSummarySubject;
        private String contentFolder { get; set; }
        public SummarySubjectDisplayFrame(ObservableCollection<SummarySubject> summarySubjectList, String title, String contentFolder)
        {
            this.summarySubjectList = summarySubjectList;
            this.title = title;
            this.contentFolder = contentFolder;
            // A null or empty list shows a notice and returns before InitializeComponent, so none
            // of the named controls exist for this instance.
            if (summarySubjectList == null || summarySubjectList.Count <= 0)
            {
                MessageBox.Show("The content of this document cannot be found.");
                this.Close();
                return;
            }
            InitializeComponent();
            DataContext = this;
            // Only for one specific title is the first subject shown straight away; otherwise the
            // pane waits for the user's pick.
            if (title == "Lekki Headmaster")
            {
                displaySummary(this.summarySubjectList[0]);
            }
        }

        private ObservableCollection<SummarySubject> rearrange(ObservableCollection<SummarySubject> summarySubjectList, String title)
        {
            if (!"Approved Literatures".Equals(title))
            {
                // no re arrangement needed
                return summarySubjectList;
            } else
            {
                String[] arrangement = { ""};
            }
            return summarySubjectList;
        }

        void displaySummary(SummarySubject currentSummarySubject)
        {
            // The previous subject's flag is cleared first, so this frame marks at most one
            // subject as selected.
            if (this.currentSummarySubject != null)
            {
                this.currentSummarySubject.selected = false;
            }
            this.currentSummarySubject = currentSummarySubject;
            this.currentSummarySubject.selected = true;
            String summaryText = this.currentSummarySubject.content;
            if (summaryText == null)
            {
                // Content held in memory takes precedence, and the file is read only when content
                // is null; an empty string is shown as it is.
                summaryText = FileReader.readFile(this.currentSummarySubject.filename, true);
            }
            summaryContent.Visibility = Visibility.Visible;
            summaryContent.Text = summaryText;
        }

        private void lbSummarySubjectList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SummarySubject selectedSummarySubject = (SummarySubject)((ListBox)sender).SelectedItem;
            // The check uses the position in the list, so index 0 always opens; index 2 on an
            // unactivated copy, outside the exempt title, opens the prompt.
            int selectedSummarySubjectIndex = this.summarySubjectList.IndexOf(selectedSummarySubject);
            if (title != "UTME Syllabus" && !ActivationLogic.getInstance().isActivated && selectedSummarySubjectIndex > 0)
            {
                // only display the first one
                new ActivationPrompt().ShowDialog();
                // The list selection stays on the refused item, while the pane keeps showing the
                // previous subject.
                return;
            }
            displaySummary(selectedSummarySubject);
        }

        private void summaryContent_ImageLoad(object sender, TheArtOfDev.HtmlRenderer.WPF.RoutedEvenArgs<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs> args)
        {
            try
            {
                string imageFile = "";
                // For course-year subjects, the subject id and the file name taken from the src
                // path locate the session image.
                if (currentSummarySubject.data is CourseYear)
                {
                    int courseYearId = currentSummarySubject.id;
                    imageFile = FileReader.getCourseSessionImagePath(Helpers.getFilenameFromPath(args.Data.Src), courseYearId);
                }
                else if (currentSummarySubject.data is CourseYear)
                {
                    int customTopicId = currentSummarySubject.id;
                    imageFile = FileReader.getTopicImagePath(Helpers.getFilenameFromPath(args.Data.Src), customTopicId);
                }
                else
                {
                    // For other subjects, src is joined to the content folder, and the joined path
                    // goes through Helpers.DecodeUrlString before the Uri is built.
                    imageFile = contentFolder + "/" + args.Data.Src;
                    imageFile = Helpers.DecodeUrlString(imageFile);
                }
                var bitmap = new BitmapImage(new Uri(imageFile));
                args.Data.Callback(bitmap);
            } catch (Exception  e)
            {
                // A failure, such as a path that cannot form a Uri, is only written to the console
                // and the callback is skipped, so that image stays unloaded.
                Console.WriteLine("Error: " + e.Message);
            }
        }
    }
}
