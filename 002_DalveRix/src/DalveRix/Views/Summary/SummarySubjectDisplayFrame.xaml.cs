/*
 * Shows a list of summary subjects and renders the chosen one's HTML with read-aloud, images and
 * reading-streak credit. Content comes from the subject's cached content, then the optional live
 * fetcher, then a file. setSummaryContent resets the read-aloud callbacks and the reading timer
 * for each page shown. On unload, a streak is recorded if the current page stayed open at least
 * five minutes. An empty list hides the layout and shows an empty state that links to Manage
 * Content, while a single-item list or the "Wounds to Wings" title opens the first item on load.
 */
using DalveRix.Views.Dialogs;
using MireLio.Model;
using MireLio.Util;
using MireLio.Util.ReadAloud;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using TheArtOfDev.HtmlRenderer.WPF;



using MireLio.Util.Streak;

namespace DalveRix.Views.Summary
{
    public partial class SummarySubjectDisplayFrame : System.Windows.Controls.Page
    {
        public ObservableCollection<SummarySubject> summarySubjectList { get; set; }
        public string title { get; set; }
        private SummarySubject currentSummarySubject;
        private string contentFolder { get; set; }
        /// <summary>
        /// Optional source of HTML for subjects with no content; when null, content is read from
        /// the subject's file.
        /// </summary>
        private readonly Func<SummarySubject, Task<string>> liveContentFetcher;
        private string currentHtml = "";
        /// <summary>
        /// Time the current page's content was shown; null until any content is displayed.
        /// </summary>
        private DateTime? pageEntryTime;
        /// <summary>
        /// Ensures a streak is recorded at most once per page shown.
        /// </summary>
        private bool streakRecorded;

        public SummarySubjectDisplayFrame(ObservableCollection<SummarySubject> summarySubjectList, string title, string contentFolder, Func<SummarySubject, Task<string>> liveContentFetcher = null)
        {
            this.summarySubjectList = summarySubjectList;
            this.title = title;
            this.contentFolder = contentFolder;
            this.liveContentFetcher = liveContentFetcher;

            InitializeComponent();
            pageHeader.Title = title;
            this.DataContext = this;
            if (summarySubjectList == null || summarySubjectList.Count == 0)
            {
                contentLayout.Children.OfType<System.Windows.UIElement>().ToList().ForEach(item => item.Visibility = Visibility.Collapsed);
                asyncState.Visibility = Visibility.Visible;
                asyncState.show(UserControls.Shared.AsyncStateType.Empty, "Content not installed", "Download this material from Manage Content, then try again.", "Manage Content", () => AppNavigationService.getInstance()?.navigateTo(new DalveRix.Views.Dialogs.ContentManagerDialog()));
            }
            else if (title == "Wounds to Wings" || this.summarySubjectList.Count == 1)
                Loaded += (s, e) => displaySummary(this.summarySubjectList[0]);
        }

        private ObservableCollection<SummarySubject> rearrange(ObservableCollection<SummarySubject> summarySubjectList, String title)
        {
            if (!"Approved Literatures".Equals(title))
                return summarySubjectList;
            return summarySubjectList;
        }


        async void displaySummary(SummarySubject currentSummarySubject)
        {
            if (this.currentSummarySubject != null)
            {
                this.currentSummarySubject.selected = false;
            }

            this.currentSummarySubject = currentSummarySubject;

            this.currentSummarySubject.selected = true;
            summaryContent.Visibility = Visibility.Visible;

            if (currentSummarySubject.content != null)
            {
                setSummaryContent(currentSummarySubject.content);
            }
            else if (liveContentFetcher != null)
            {
                summaryContent.Text = "Loading...";
                string html;
                try
                {
                    html = await liveContentFetcher(currentSummarySubject);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Error: " + e.Message);
                    if (ReferenceEquals(this.currentSummarySubject, currentSummarySubject))
                        summaryContent.Text = "Could not load this page. Please try again.";
                    return;
                }
                // If another subject was chosen while the fetch was awaited, this result is
                // discarded so that it cannot replace the newer page.
                if (!ReferenceEquals(this.currentSummarySubject, currentSummarySubject))
                    return;
                // The fetched HTML is cached on the subject so that selecting it again skips the
                // fetch.
                currentSummarySubject.content = html;
                setSummaryContent(html);
            }
            else
            {
                setSummaryContent(FileReader.readFile(currentSummarySubject.filename, true));
            }
        }

        private void setSummaryContent(String html)
        {
            // Speech is stopped first so that an old phrase cannot highlight text on the new page.
            readAloud.stop();
            currentHtml = MathHtmlProcessor.StripSemanticsAndAnnotations(html);
            // The timer and flag reset for each page. For example, reading one page for six
            // minutes and then switching to another and leaving at once records nothing, because
            // only the last page's time is checked.
            pageEntryTime = DateTime.Now;
            streakRecorded = false;
            summaryContent.Text = currentHtml;
            readAloud.label = "Read this page";
            // Reads the field at call time, so read-aloud always uses the page currently shown.
            readAloud.textProvider = () => currentHtml;
            // An empty phrase restores the unhighlighted HTML when speech ends or pauses.
            readAloud.phraseChanged = phrase => summaryContent.Text = string.IsNullOrEmpty(phrase)
                ? currentHtml
                : ReadAloudContent.highlightPhrase(currentHtml, phrase);
            // The read-aloud control is hidden when the page has no readable text.
            readAloudPill.Visibility = string.IsNullOrWhiteSpace(ReadAloudContent.toPlainText(currentHtml)) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e) => recordReadingIfMeaningful();

        private void recordReadingIfMeaningful()
        {
            if (streakRecorded || !pageEntryTime.HasValue || string.IsNullOrWhiteSpace(ReadAloudContent.toPlainText(currentHtml)))
                return;
            // For example, leaving after four minutes records nothing, and leaving after six
            // minutes records one entry.
            if (DateTime.Now - pageEntryTime.Value < TimeSpan.FromMinutes(5))
                return;
            streakRecorded = true;
            StreakService.record(title == "Wounds to Wings" ? "read_novel_summary" : "study_note");
        }

        private void lbSummarySubjectList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var list = (System.Windows.Controls.ListBox)sender;
            var summarySubject = (SummarySubject)list.SelectedItem;
            var index = summarySubjectList.IndexOf(summarySubject);
            // Without activation, only the first item can be opened, except in the "UTME Syllabus"
            // list, where all are open.
            if (title != "UTME Syllabus" && !ActivationLogic.getInstance().isActivated && index > 0)
            {
                Helpers.ShowOwnedDialog(new ActivationPrompt());
                return;
            }
            displaySummary(summarySubject);
        }

        private void summaryContent_ImageLoad(object sender, RoutedEvenArgs<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs> args)
        {
            try
            {
                string imagePath = "";
                // Course-year and topic subjects resolve images by the file name of the source
                // plus the subject id; other subjects join the source onto contentFolder and
                // decode it.
                if (currentSummarySubject.data is CourseYear)
                {
                    var id = currentSummarySubject.id;
                    imagePath = FileReader.getCourseSessionImagePath(Helpers.getFilenameFromPath(args.Data.Src), id);
                }
                else if (currentSummarySubject.data is Topic)
                {
                    var id = currentSummarySubject.id;
                    imagePath = FileReader.getTopicImagePath(Helpers.getFilenameFromPath(args.Data.Src), id);
                }
                else
                {
                    imagePath = contentFolder + "/" + args.Data.Src;
                    imagePath = Helpers.DecodeUrlString(imagePath);
                }
                args.Data.Callback(new BitmapImage(new Uri(imagePath)));
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error: " + e.Message);
            }
        }

    }
}
