/*
 * Lists the active user's bookmarked questions with a count summary, and lets each one be removed
 * after confirmation or reopened in the question preview page. load reads the bookmarks and
 * switches between the list with its summary and an empty state; removal deletes by id and
 * reloads. Opening re-reads the course, session and question from installed content by their
 * stored ids and shows a status message if any of them cannot be found.
 */
using DalveRix.UserControls.Shared;
using DalveRix.Util.DB;
using MireLio.Model;
using MireLio.Model.Search;
using MireLio.Util;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class BookmarksDialog : Page
    {
        public BookmarksDialog()
        {
            InitializeComponent();
            pageHeader.Title = "My Bookmarks";
            load();
        }
        private void load()
        {
            var bookmarks = BookmarkedQuestionRepository.allForActiveUser();
            lbBookmarks.ItemsSource = bookmarks;
            // With no bookmarks the summary is hidden and the empty-state control, which shares
            // the grid cell with the list, is shown with an action that opens the study coach
            // page.
            summaryBar.Visibility = bookmarks.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            asyncState.Visibility = bookmarks.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            if (bookmarks.Count == 0)
            {
                asyncState.show(AsyncStateType.Empty, "No bookmarked questions yet",
                    "Bookmark useful questions during practice to build your revision list.",
                    "Ask Study Coach", () => AppNavigationService.getInstance()?.navigateTo(new StudyCoachDialog(), false), false);
                return;
            }
            // Subjects are counted by distinct course code: three bookmarks in two courses give 3
            // questions saved across 2 subjects, while a single bookmark gives the singular forms.
            int courseCount = bookmarks.Select(b => b.course_code).Distinct().Count();
            tbSummary.Text = $"{bookmarks.Count} question{(bookmarks.Count == 1 ? "" : "s")} saved across " +
                $"{courseCount} subject{(courseCount == 1 ? "" : "s")} - tap Open to jump back into any of them.";
            pageHeader.Subtitle = $"{bookmarks.Count} saved question{(bookmarks.Count == 1 ? "" : "s")}";
        }
        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Tag is bound to the item itself, so each button carries the BookmarkedQuestion of
            // its row.
            var bookmark = (BookmarkedQuestion)((Button)sender).Tag;
            var confirmed = ConfirmDialog.show("Delete bookmarked question?", $"Remove {bookmark.course_code} - {bookmark.session} - Question {bookmark.question_no} from your bookmarks?", "Delete bookmark", "Cancel", true);
            if (!confirmed) return;

            BookmarkedQuestionRepository.remove(bookmark.id);
            // Reloading re-queries the repository, which also brings up the empty state once the
            // last bookmark is removed.
            load();
        }
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            var bookmark = (BookmarkedQuestion)((Button)sender).Tag;
            // A null from any of the three lookups stops here with a status message instead of
            // opening the preview.
            var fileReader = new FileReader(bookmark.exam_content_id);
            var course = fileReader.getCourses().FirstOrDefault(item => item.id == bookmark.course_id);
            var courseYear = fileReader.readCourseYearsFile(bookmark.course_id.ToString())
                .FirstOrDefault(item => item.id == bookmark.course_session_id);
            var question = fileReader.readQuestionsFile(bookmark.course_id, bookmark.course_session_id)
                .FirstOrDefault(item => item.id == bookmark.question_id);
            if (course == null || courseYear == null || question == null)
            {
                showStatus("This saved question is no longer available in the installed content. Download or update the subject and try again.");
                return;
            }
            var searchResult = new QuestionSearchResult
            {
                contentType = QuestionSearchContentType.Questions,
                examContentId = bookmark.exam_content_id,
                course = course,
                courseSession = courseYear,
                question = question
            };
            AppNavigationService.getInstance()?.navigateTo(new Views.Pages.SearchQuestionPreviewPage(searchResult), false);
        }
    }
}
