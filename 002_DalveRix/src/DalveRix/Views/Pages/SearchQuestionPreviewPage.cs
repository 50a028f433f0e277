/*
 * Shows one search hit as a read-only question card and offers bookmark, error-report and video
 * actions on it. The constructor fills the header and the three HTML panels once from the result
 * and also wraps the question in a one-question exam object for the report dialog. Every handler
 * reads the same result field, which nothing changes after construction. Images inside any of the
 * HTML panels are resolved by one shared image-load handler to files stored for the result's
 * course session.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DalveRix.Util.DB;
using DalveRix.Views.Dialogs;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Model.Search;
using MireLio.Util;
using HtmlControl = TheArtOfDev.HtmlRenderer.WPF.HtmlControl;

namespace DalveRix.Views.Pages
{
    public partial class SearchQuestionPreviewPage : Page
    {
        /// <summary>
        /// The search hit every handler reads from; its course, courseSession and question must be
        /// non-null, or the constructor throws on the first property access.
        /// </summary>
        private readonly QuestionSearchResult result;
        /// <summary>
        /// One-question exam built only so the report dialog receives an exam alongside the
        /// question.
        /// </summary>
        private readonly Exams exam;

        public SearchQuestionPreviewPage(QuestionSearchResult result)
        {
            this.result = result;
            // Must run before the named controls below are used, because they are not created
            // until the XAML is loaded.
            InitializeComponent();
            pageHeader.Title = "Question";
            pageHeader.Subtitle = result.course.course_code + " " + result.courseSession.session;
            tbNumber.Text = $"Question {result.question.question_no}";
            questionText.Text = Helpers.wrapInDivTag(result.question.question);
            optionsText.Text = Helpers.wrapInDivTag(buildOptions(result.question));
            // The answer line is appended even when answer_meta is empty, so the explanation panel
            // always shows at least the bolded answer.
            explanationText.Text = Helpers.wrapInDivTag(result.question.answer_meta)
                + "<br/><div><strong>Answer: " + result.question.answer + "</strong></div>";
            // Hiding the button when there is no link makes the check in the click handler a
            // second guard rather than the only one.
            btnVideo.Visibility = string.IsNullOrWhiteSpace(result.question.video_link) ? Visibility.Collapsed : Visibility.Visible;

            // Both counts are 1 to match the single item in questionsList.
            exam = new Exams
            {
                course = result.course,
                courseYear = result.courseSession,
                questionsList = new List<Question> { result.question },
                selectedNumOfQuestion = 1,
                totalNumOfQuestions = 1
            };
        }

        /// <summary>
        /// Skips blank or whitespace options but keeps each letter tied to its own field, so filled
        /// A, B and D give "A. …", "B. …", "D. …" joined by double breaks; no filled options give
        /// an empty string.
        /// </summary>
        private static string buildOptions(Question q)
        {
            var options = new List<string>();
            if (!string.IsNullOrWhiteSpace(q.option_a)) options.Add("<b>A.</b> " + q.option_a);
            if (!string.IsNullOrWhiteSpace(q.option_b)) options.Add("<b>B.</b> " + q.option_b);
            if (!string.IsNullOrWhiteSpace(q.option_c)) options.Add("<b>C.</b> " + q.option_c);
            if (!string.IsNullOrWhiteSpace(q.option_d)) options.Add("<b>D.</b> " + q.option_d);
            if (!string.IsNullOrWhiteSpace(q.option_e)) options.Add("<b>E.</b> " + q.option_e);
            return string.Join("<br/><br/>", options);
        }

        private void btnBookmark_Click(object sender, RoutedEventArgs e)
        {
            // The question text is copied into both question_text and question, and the status
            // below is shown after the call whether or not a record was added.
            BookmarkedQuestionRepository.createIfNotExists(new BookmarkedQuestion
            {
                exam_content_id = result.examContentId,
                question_id = result.question.id,
                course_id = result.course.id,
                course_code = result.course.course_code,
                course_session_id = result.courseSession.id,
                question_no = result.question.question_no,
                question_text = result.question.question,
                question = result.question.question,
                topic_id = result.question.topicId,
                session = result.courseSession.session
            });
            showStatus("Question bookmarked.");
        }

        /// <summary>
        /// Once shown, the banner stays visible, and later messages only replace its text.
        /// </summary>
        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        private void btnReport_Click(object sender, RoutedEventArgs e)
        {
            Helpers.ShowOwnedDialog(new ReportErrorDialog(exam, result.question));
        }

        private void btnVideo_Click(object sender, RoutedEventArgs e)
        {
            Uri videoUri;
            // Only absolute http or https addresses are opened, with the shell's default handler.
            if (Uri.TryCreate(result.question.video_link, UriKind.Absolute, out videoUri)
                && (videoUri.Scheme == Uri.UriSchemeHttp || videoUri.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(videoUri.AbsoluteUri) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// The renderer raises this once for each image in any of the three panels. Only the file
        /// name from src is kept and mapped into this course session's image folder. On any
        /// failure, the error is logged and the callback is not called.
        /// </summary>
        private void content_ImageLoad(object sender, TheArtOfDev.HtmlRenderer.WPF.RoutedEvenArgs<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs> args)
        {
            try
            {
                var fileName = Helpers.getFilenameFromPath(args.Data.Src);
                args.Data.Callback(new BitmapImage(new Uri(FileReader.getCourseSessionImagePath(fileName, result.courseSession.id))));
            }
            catch (Exception ex)
            {
                Helpers.log("SearchQuestionPreviewPage image error: " + ex.Message);
            }
        }
    }
}
