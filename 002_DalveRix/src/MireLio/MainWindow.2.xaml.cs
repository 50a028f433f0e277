/*
 * Builds the home window: it fills the contact text and product key, adds one tile control to each
 * named panel, and then hides or shows those panels for the active exam body. It shows an
 * activation box until activation is reported. Practice tiles open a PrepareExamWindow for a mode
 * and an optional subject list, but only when no ExamWindow is already open. Content tiles read
 * courses and topics through FileReader, wrap them as SummarySubject items, and show them in
 * display frames, sometimes after a selection dialog. The window subscribes to the event bus so it
 * can re-check activation later.
 */
using DalveRix.ExamBody;
using DalveRix.UserControls.Home;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Views;
using MireLio.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DalveRix.Views.Summary;
using DalveRix.Views;
using DalveRix.Views.Dialogs;

namespace MireLio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : System.Windows.Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reached through the DataContext bindings. The constructor sets it to 100,000,000 ticks,
        /// which at 100 ns per tick is 10 seconds.
        /// </summary>
        public Duration sliderDuration { get; set; }
       
        /// <summary>
        /// Read once in the constructor and never refreshed here. It feeds both the product key
        /// text box and event_copyProductKey.
        /// </summary>
        private String productKey;
        /// <summary>
        /// Created in initSlab and used there to turn hex color strings into the brushes passed to
        /// each tile.
        /// </summary>
        private BrushConverter bc;
       
          public MainWindow()
        {
            // Must run first, because every named element the constructor touches is created by
            // the XAML load.
            InitializeComponent();
            
            // Lets XAML bindings resolve against this window's own properties, such as
            // sliderDuration.
            DataContext = this;
            // A null key becomes an empty string, so the text box and Clipboard.SetText in
            // event_copyProductKey always receive a non-null value.
            productKey = ActivationLogic.getInstance().getProductKey() ?? "";

            tbCustomerCareNumber.Text= KStrings.CUSTOMER_CARE_NUMBER;
            tbEmail.Text= KStrings.SITE_EMAIL;
            tbWebsite.Text= KStrings.WEBSITE;
            tb_ProductKey.Text = productKey;
            sliderDuration = new Duration(new TimeSpan(100000000));


            // Only the non-white-label case changes the two pictures; otherwise they keep their
            // XAML visibility.
            if (!KStrings.IS_WHITE_LABEL)
            {
                useWhiteLabelPic.Visibility = Visibility.Collapsed;
                notWhiteLabelPic.Visibility = Visibility.Visible;
            }

            // Hidden rather than Collapsed, so the button keeps its layout space even when it is
            // not shown.
            utmeChallengeBtn.Visibility = ExamBody.getInstance().isUtme? Visibility.Visible : Visibility.Hidden;

            
            initSlab();
            handleExamBodyViews();
            toggleActivateBtn();

            // Without this subscription, activation done after startup would leave the activation
            // box visible until the window is rebuilt.
            MyEventBus.subscribe(handleEvent);

            // Sets the protocols for the whole process, so later ServicePointManager-based web
            // requests may negotiate TLS 1.0, 1.1 or 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // The Uri constructor throws if the configured link is not a valid absolute URI, which
            // would abort the window's construction.
            playstorUriHyperLink.NavigateUri = new Uri(KStrings.PLAYSTORE_LINK);

            // The handler is created and initialised but not kept in a field.
            new AnnouncementHandler().init();
        }


        public void NotifyPropertyChanged(String propertyname)
        {
            // The null check keeps raising the event from throwing when nothing has subscribed.
            if (PropertyChanged!=null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        /// <summary>
        /// Called once at startup and again from handleEvent, so the box follows the current
        /// isActivated value each time.
        /// </summary>
        private void toggleActivateBtn()
        {
            if (ActivationLogic.getInstance().isActivated)
            {
                activationBox.Visibility=Visibility.Collapsed;
                
            }
            else
            {
                activationBox.Visibility=Visibility.Visible;
            }
        }

        /// <summary>
        /// Despite its name, this handler opens the activation dialog modally. It does not refresh
        /// the activation box itself; that only happens through toggleActivateBtn.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            new ActivationDialog().ShowDialog();
        }




        /// <summary>
        /// Only eventId 10 does anything here, and it re-runs toggleActivateBtn; every other
        /// message is ignored.
        /// </summary>
        private void handleEvent(EventMessage eventMessage)
        {
            if (eventMessage.eventId == 10)
            {
                toggleActivateBtn();
            }
        }
        /// <summary>
        /// Each panel gets exactly one SlabUserControl built from this window, a label and two
        /// brushes. Calling this a second time would add duplicate tiles.
        /// </summary>
        private void initSlab()
        {
            bc = new BrushConverter();

            slabPraticeQuestions.Children.Add(new SlabUserControl(this, "UTME Practice", (Brush)bc.ConvertFromString("#808080"), (Brush)bc.ConvertFromString("#3e4093")));
            slabPraticeBECEQuestions.Children.Add(new SlabUserControl(this, "BECE Practice", (Brush)bc.ConvertFromString("#808080"), (Brush)bc.ConvertFromString("#3e4093")));
            slabPraticeNCEEQuestions.Children.Add(new SlabUserControl(this, "NCEE Practice", (Brush)bc.ConvertFromString("#808080"), (Brush)bc.ConvertFromString("#3e4093")));

            slabPraticeLiteratureQuestions.Children.Add(new SlabUserControl(this, "Literature Practice", (Brush)bc.ConvertFromString("#009b59"), (Brush)bc.ConvertFromString("#009b59")));
            slabPraticeWAECQuestions.Children.Add(new SlabUserControl(this, "WAEC Practice", (Brush)bc.ConvertFromString("#2097f3"), (Brush)bc.ConvertFromString("#00b0f1")));


            slabPraticeTLCQuestions.Children.Add(new SlabUserControl(this, "Lekki Headmaster", (Brush)bc.ConvertFromString("#2097f3"), (Brush)bc.ConvertFromString("#f68634")));
            slabTutorExam.Children.Add(new SlabUserControl(this, "Tutor Exam", (Brush)bc.ConvertFromString("#2097f3"), (Brush)bc.ConvertFromString("#00b0f1")));


            slabTLCContent.Children.Add(new SlabUserControl(this, "Lekki Headmaster", (Brush)bc.ConvertFromString("#db6538"), (Brush)bc.ConvertFromString("#db6439")));

            slabLiteratureContent.Children.Add(new SlabUserControl(this, "Literature Summary", (Brush)bc.ConvertFromString("#2097f3"), (Brush)bc.ConvertFromString("#00b0f1")));
            slabSubjectContent.Children.Add(new SlabUserControl(this, "Subject Materials", (Brush)bc.ConvertFromString("#009b59"), (Brush)bc.ConvertFromString("#00a85a")));
            slabSyllabus.Children.Add(new SlabUserControl(this, "Syllabus", (Brush)bc.ConvertFromString("#364b9c"), (Brush)bc.ConvertFromString("#354c9c")));


            slabBeceTheory.Children.Add(new SlabUserControl(this, "Bece Theory", (Brush)bc.ConvertFromString("#364b9c"), (Brush)bc.ConvertFromString("#354c9c")));
            slabWaecTheory.Children.Add(new SlabUserControl(this, "WAEC Theory", (Brush)bc.ConvertFromString("#364b9c"), (Brush)bc.ConvertFromString("#354c9c")));
        }

        /// <summary>
        /// The outer condition is true unless isUtme and isWaec are both set; in that case only the
        /// partner check applies and every other panel keeps its XAML visibility. Inside, the first
        /// true flag wins, so with isWaec and isBece both set only the WAEC branch runs.
        /// </summary>
        private void handleExamBodyViews()
        { 
            if (!"mirelio".Equals(KStrings.PARTNER_USERNAME))
            {
                // The tutor tile is hidden unless the partner name matches. The WAEC, BECE and
                // NCEE branches below set it Visible again, which overrides this for those bodies.
                slabTutorExam.Visibility = Visibility.Collapsed;
            }

            if (!ExamBody.getInstance().isUtme|| !ExamBody.getInstance().isWaec )
            {
                if (ExamBody.getInstance().isUtme)
                {
                    // The UTME case only hides WAEC practice and leaves every other panel as the
                    // XAML declares it.
                    slabPraticeWAECQuestions.Visibility = Visibility.Collapsed;
                }else if (ExamBody.getInstance().isWaec)
                {
                    slabPraticeQuestions.Visibility = Visibility.Collapsed;
                    slabTLCContent.Visibility = Visibility.Collapsed;
                    slabPraticeTLCQuestions.Visibility  = Visibility.Collapsed;
                    
                    slabSubjectContent.Visibility = Visibility.Visible;
                    slabSyllabus.Visibility = Visibility.Visible;
                    slabTutorExam.Visibility = Visibility.Visible;
                    slabPraticeWAECQuestions.Visibility = Visibility.Visible;
                    slabWaecTheory.Visibility = Visibility.Visible;//show waec theory only if it is WAEC


                }
                else if (ExamBody.getInstance().isBece)
                {
                    slabPraticeQuestions.Visibility = Visibility.Collapsed;
                    slabTLCContent.Visibility = Visibility.Collapsed;
                    slabPraticeTLCQuestions.Visibility = Visibility.Collapsed;
                    slabPraticeWAECQuestions.Visibility = Visibility.Collapsed;
                    slabLiteratureContent.Visibility = Visibility.Collapsed;
                    slabPraticeLiteratureQuestions.Visibility = Visibility.Collapsed;
                    
                    slabSubjectContent.Visibility = Visibility.Visible;
                    slabSyllabus.Visibility = Visibility.Visible;
                    slabTutorExam.Visibility = Visibility.Visible;
                    slabPraticeBECEQuestions.Visibility = Visibility.Visible;
                    slabBeceTheory.Visibility = Visibility.Visible;

                }
                else if (ExamBody.getInstance().isNcee)
                {
                    slabPraticeQuestions.Visibility = Visibility.Collapsed;
                    slabTLCContent.Visibility = Visibility.Collapsed;
                    slabPraticeTLCQuestions.Visibility = Visibility.Collapsed;
                    slabPraticeWAECQuestions.Visibility = Visibility.Collapsed;
                    slabLiteratureContent.Visibility = Visibility.Collapsed;
                    slabPraticeLiteratureQuestions.Visibility = Visibility.Collapsed;
                    slabBeceTheory.Visibility = Visibility.Collapsed;
                    
                       
                    slabSubjectContent.Visibility = Visibility.Visible;
                    slabSyllabus.Visibility = Visibility.Visible;
                    slabTutorExam.Visibility = Visibility.Visible;
                    slabPraticeNCEEQuestions.Visibility = Visibility.Visible;
                }
               
                
            }

        }

        private void slabPraticeQuestions_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            // The same guard appears in each practice handler, so at most one exam flow is started
            // from this window while an ExamWindow is open.
            if(Helpers.IsWindowOpen<ExamWindow>())
            {
                MessageBox.Show("There's an ongoing exam, you need to complete it before starting a new one");
                return;
            }
            // The mode is passed together with two English subject names.
            PrepareExamWindow select = new PrepareExamWindow("JAMB", new string[] { "English", "English Language" });
            select.Show();

        }
      
        private void slabPracticeWAECQuestions_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Helpers.IsWindowOpen<ExamWindow>())
            {
                MessageBox.Show("There's an ongoing exam, you need to complete it before starting a new one");
                return;
            }
            // Passes null instead of a subject list. The same holds for the literature, BECE and
            // NCEE handlers.
            PrepareExamWindow select = new PrepareExamWindow("WAEC", null);
            select.Show();

        }

        private void slabPraticeLiteratureQuestions_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Helpers.IsWindowOpen<ExamWindow>())
            {
                MessageBox.Show("There's an ongoing exam, you need to complete it before starting a new one");
                return;
            }
            PrepareExamWindow select = new PrepareExamWindow("JAMB Literature", null);
            select.Show();

        }

        private void slabPraticeTLCQuestions_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Helpers.IsWindowOpen<ExamWindow>())
            {
                MessageBox.Show("There's an ongoing exam, you need to complete it before starting a new one");
                return;
            }
            // A one-element subject list with the tile's own label under the JAMB mode.
            PrepareExamWindow select = new PrepareExamWindow("JAMB", new string[1] { "Lekki Headmaster" });
            select.Show();

        }


        /// <summary>
        /// Unlike the syllabus handler, this one does not filter out empty syllabi or check for an
        /// empty list before opening the frame.
        /// </summary>
        private void slabLiteratureContent_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            FileReader fileReader = new FileReader("JAMB Literature");
            List<Course> courses = fileReader.getCourses();
            ObservableCollection<SummarySubject> summarySubjectTitles = new ObservableCollection<SummarySubject>();

            foreach (var course in courses)
            {
                // The course syllabus becomes each item's displayed content.
                summarySubjectTitles.Add(new SummarySubject { title = course.course_code, id = course.id, data = course, content = course.syllabus});
            }

            new SummarySubjectDisplayFrame(summarySubjectTitles, "Literature Content","").Show();

        }

        private void slabSyllabus_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {


            FileReader fileReader = new FileReader(ExamSession.getModeFromActiveProduct());
            // The filter below drops courses whose syllabus is null, because the null-conditional
            // gives a null length and null > 0 is false. It also drops courses whose syllabus
            // trims to zero length.
            List<Course> courses = fileReader.getCourses();
            //remove items witout string
            courses = courses.Where(item => item.syllabus?.Trim().Length > 0).ToList();

            if (courses.Count == 0)
            {
                MessageBox.Show("No content found");
                return;
            }


            ObservableCollection<SummarySubject> summarySubjectTitles = new ObservableCollection<SummarySubject>();

            foreach (var course in courses)
            {
                summarySubjectTitles.Add(new SummarySubject { title = course.course_code, id = course.id, data = course, content=course.syllabus });
            }

            // Reads the mode a second time to build a title such as the mode followed by "
            // Syllabus".
            new SummarySubjectDisplayFrame(summarySubjectTitles, ExamSession.getModeFromActiveProduct() + " Syllabus","").Show();

        }

        /// <summary>
        /// Works in two steps: pick a course in a modal dialog, then read that course's topic file
        /// by its id and show the topics that have content.
        /// </summary>
        private void slabSubjectContent_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FileReader fileReader = new FileReader(ExamSession.getModeFromActiveProduct());
            List<Course> courses = fileReader.getCourses();
            ObservableCollection<SummarySubject> summarySubjectTitles = new ObservableCollection<SummarySubject>();

            foreach (var course in courses)
            {
                // Content is left unset here, because these items are only used for selection.
                summarySubjectTitles.Add(new SummarySubject { title = course.course_code, id = course.id, data = course });
            }

            SummarySubjectSelectDialog  dialog = new SummarySubjectSelectDialog(summarySubjectTitles, "Study Materials");
            dialog.ShowDialog();

            // DialogResult is a bool?, so both a cancel (false) and no result (null) return early.
            if (dialog.DialogResult != true)
            {
                return;
            }


            // The cast relies on data having been set to a Course in the loop above.
            Course selectedCourse = (Course)dialog.selectedSummarySubject.data;

            List<Topic> topics = fileReader.readCourseTopicFile(selectedCourse.id);

            //remove items witout string
            topics = topics.Where(item => item.content?.Trim().Length > 0).ToList();

            // Topics are filtered the same way as syllabi before this check: a null or
            // whitespace-only content is removed.
            if (topics.Count == 0)
            {
                MessageBox.Show("No content found");
                return;
            }

            ObservableCollection<SummarySubject> topicsList = new ObservableCollection<SummarySubject>();
            foreach (var topic in topics)
            {
                topicsList.Add(new SummarySubject { title = topic.title, id = topic.id, data = topic, content = topic.content });

            }
            new SummarySubjectDisplayFrame(topicsList, "Study Materials", "").Show();
        }

        /// <summary>
        /// Resolves the folder to a full path and builds the list from the files in it.
        /// Directory.GetFiles throws if the folder does not exist. The folder is also passed on to
        /// the frame as its third argument.
        /// </summary>
        private void launchSummary(string contentFolder, string title)
        {
            ObservableCollection<SummarySubject> mObservableCollection = SummarySubject.prepareList(Directory.GetFiles(Path.GetFullPath(contentFolder)));

            if (mObservableCollection == null | mObservableCollection.Count == 0)
            {
                MessageBox.Show("No content found");
                return;
            }

            new SummarySubjectDisplayFrame(mObservableCollection, title, contentFolder).Show();
        }

        private void slabTLCContent_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FileReader fileReader = new FileReader("JAMB");
            
            // Reads the topics of a fixed course id under the JAMB mode and opens the frame
            // without the empty-content check used by the other content tiles.
            new SummarySubjectDisplayFrame(SummarySubject.prepareListFromTopics(fileReader.readCourseTopicFile(168)), "Lekki Headmaster", "JAMB").Show();
        }

        private void btn_feedback_Click(object sender, RoutedEventArgs e)
        {
            FeedbackDialog dialog = new FeedbackDialog();
           
            dialog.ShowDialog();
        }

        private void event_copyProductKey(object sender, RoutedEventArgs e)
        {
            // productKey is never null here, because the constructor replaces a null key with an
            // empty string.
            Clipboard.SetText(productKey);
            MessageBox.Show("Product key " + productKey + " copied to clipoard");
        }
       
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // UseShellExecute hands the URL to the shell, which opens the default browser.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // Marking the event handled stops the hyperlink from also trying its own navigation
            // inside the window.
            e.Handled = true;
        }

        private void slabPraticeBECEQuestions_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Helpers.IsWindowOpen<ExamWindow>())
            {
                MessageBox.Show("There's an ongoing exam, you need to complete it before starting a new one");
                return;
            }
            PrepareExamWindow select = new PrepareExamWindow("BECE", null);
            select.Show();
            
        }

        private void slabPraticeNCEEQuestions_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Helpers.IsWindowOpen<ExamWindow>())
            {
                MessageBox.Show("There's an ongoing exam, you need to complete it before starting a new one");
                return;
            }
            PrepareExamWindow select = new PrepareExamWindow("NCEE", null);
            select.Show();
        }

        private void slabBeceTheory_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            showTheoryQuestions("BECE Theory");
        }

        private void slabWaecTheory_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            showTheoryQuestions("WAEC Theory");
        }

        /// <summary>
        /// Shared by both theory tiles. The title only labels the dialog; the courses always come
        /// from the active product's mode, not from the title.
        /// </summary>
        private void showTheoryQuestions(string title)
        {
            FileReader fileReader = new FileReader(ExamSession.getModeFromActiveProduct());
            List<Course> courses = fileReader.getCourses();
            ObservableCollection<SummarySubject> summarySubjectTitles = new ObservableCollection<SummarySubject>();

            foreach (var course in courses)
            {
                summarySubjectTitles.Add(new SummarySubject { title = course.course_code, id = course.id, data = course });
            }

            SummarySubjectSelectDialog dialog = new SummarySubjectSelectDialog(summarySubjectTitles, title);
            dialog.ShowDialog();

            if (dialog.DialogResult != true)
            {
                return;
            }


            Course selectedCourse = (Course)dialog.selectedSummarySubject.data;

            // This reader takes the course id as a string, unlike readCourseTopicFile, which is
            // given a number.
            List<CourseYear> theoryCoureYears = fileReader.readCourseYearsFile(selectedCourse.id.ToString());

            //remove items without theory
            theoryCoureYears = theoryCoureYears.Where(item => item.theory_questions_count > 0).ToList();

            // Only years with a positive theory_questions_count survive the filter above, so a
            // course without theory questions ends here with a message.
            if (theoryCoureYears.Count == 0)
            {
                MessageBox.Show("No content found");
                return;
            }

            new ViewSubjectTheory(theoryCoureYears, selectedCourse.course_code).Show();
        }

        private void slabTutorExam_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Shown modally, so this window waits until the dialog closes.
            new EnterEventCodeDialog().ShowDialog();
        }
    }
}
