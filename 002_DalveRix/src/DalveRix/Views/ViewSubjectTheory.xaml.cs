/*
 * A window that lists course sessions; picking one reads that session's theory questions and shows
 * them as HTML in a renderer control. Images referenced in that HTML are resolved through the
 * image-load event, using the session that was selected at the time.
 */
using MireLio.Model;
using MireLio.Util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using TheArtOfDev.HtmlRenderer.Core.Entities;
using TheArtOfDev.HtmlRenderer.WPF;

namespace DalveRix.Views
{
    /// <summary>
    /// Interaction logic for ViewSubjectTheory.xaml
    /// </summary>
    public partial class ViewSubjectTheory : Window
    {
        public List<CourseYear> summarySubjectList { get; set; }
        public string title { get; set; }
        private string contentFolder { get; set; }
        /// <summary>
        /// Set by displaySummary and read by the image-load handler, so images resolve against the
        /// session picked last.
        /// </summary>
        CourseYear currentSummarySubject;

        public ViewSubjectTheory(List<CourseYear> summarySubjectList, string title)
        {
            this.summarySubjectList = summarySubjectList;
            this.title = title;
            InitializeComponent();
            DataContext = this;
        }

        private void displaySummary(CourseYear courseSession)
        {
            currentSummarySubject = courseSession;
            List<MireLio.Model.Exam.TheoryQuestion> theoryQuestions = FileReader.listTheoryQuestions(courseSession.id);
            // The HTML starts with a paragraph giving the question count, then one paragraph per
            // question with the question text inserted as is, so any markup in it is rendered.
            string combinedContent = "<div>" + string.Format("<p>Questions: {0}</p>", theoryQuestions.Count);
            foreach (var theoryQuestion in theoryQuestions)
            {
                combinedContent += "<p>" + theoryQuestion.question + "</p>";
            }
            combinedContent += "</div>";
            summaryContent.Visibility = Visibility.Visible;
            summaryContent.Text = combinedContent;
        }

        private void lbSummarySubjectList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = sender as ListBox;
            var item = (CourseYear)selectedItem.SelectedItem;
            summarySubjectList.IndexOf(item);
            displaySummary(item);
        }

        private void summaryContent_ImageLoad(object sender, TheArtOfDev.HtmlRenderer.WPF.RoutedEvenArgs<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs> args)
        {
            try
            {

                int examYear = currentSummarySubject.id;
                // Only the file name from the image source is kept; it is combined with the
                // session id to locate a local image, which is then handed to the renderer's
                // callback.
                string theoryFolder = FileReader.getTheoryImagePath(Helpers.getFilenameFromPath(args.Data.Src), examYear);
                args.Data.Callback(new BitmapImage(new Uri(theoryFolder)));
            }
            catch(Exception er)
            {
                // Any exception is written to the console, and that image is left unloaded.
                Console.WriteLine("Error: " + er.Message);
            }
        }
    }
}
