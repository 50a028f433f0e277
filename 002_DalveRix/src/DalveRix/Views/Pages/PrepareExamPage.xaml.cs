/*
 * Sets up the course and option selection page. It stores the requested content name and any
 * preselected courses, creates VMPrepareExam with the page, and adds the view model's converter to
 * page resources as "myConverter" before calling init. Errors from SetOptionsCtrl appear in the
 * status banner, and unloading notifies the view model.
 */
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using MireLio.Model;
using MireLio.Util;
using MireLio.ViewModel;
using UserControl = System.Windows.Controls.UserControl;

namespace DalveRix.Views.Pages {
  /// <summary>
  /// Interaction logic for PrepareExamPage.xaml
  /// </summary>
  public partial class PrepareExamPage : Page {
    public string activeContent;
    public string[] defaultSelectedCourses;
    public VMPrepareExam vMPrepareExam { get; set; }

    public PrepareExamPage(string activeContent, string[] defaultSelectedCourses = null) {
      this.activeContent = activeContent;
      this.defaultSelectedCourses = defaultSelectedCourses;
      vMPrepareExam = new VMPrepareExam(this);
      InitializeComponent();
      listCoursesCtrl.ItemsSource = vMPrepareExam.coursesList;
      Resources.Add("myConverter", vMPrepareExam.listCourseYearsConverter);
      vMPrepareExam.init();
      setOptionsCtrl.error += showStatus;
      Loaded += (s, e) => vMPrepareExam.onWindowShown();
      Unloaded += Page_Unloaded;
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e) {
      vMPrepareExam.onWindowClosed();
    }

    /// <summary>
    /// A click toggles the course in the exam; the selection is cleared so the same course can be
    /// clicked again.
    /// </summary>
    private void listCoursesCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      if (!(listCoursesCtrl.SelectedItem is Course course)) return;
      course.selected = !course.selected;
      MyEventBus.post(new EventMessage(course.selected ? EventMessage.EVENT_COURSE_SELECTED : EventMessage.EVENT_COURSE_DESELECTED, course));
      listCoursesCtrl.SelectedIndex = -1;
    }

    public void showStatus(string message) {
      tbStatus.Text = message;
      statusBanner.Visibility = Visibility.Visible;
    }
  }
}
