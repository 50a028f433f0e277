/*
 * Shows the Mistake Review page in one of two fixed states, an empty queue or missing content,
 * each built by its own static factory. Both factories go through the private constructor, which
 * sets the shared header. They then fill the state control with a title, a message and one button
 * that opens a dialog through the navigation service.
 */
using DalveRix.UserControls.Shared;
using DalveRix.Views.Dialogs;
using MireLio.Util;
using System.Windows.Controls;

namespace DalveRix.Views.Pages
{
    /// <summary>
    /// Full-page empty / error state for Mistake Review queues: shown when nothing is due,
    /// or when due questions' source content is missing.
    /// </summary>
    public partial class MistakeReviewStatusPage : Page
    {
        /// <summary>The queue is empty - no questions are due right now.</summary>
        public static MistakeReviewStatusPage forEmptyQueue()
        {
            MistakeReviewStatusPage page = new MistakeReviewStatusPage();
            page.stateControl.show(AsyncStateType.Empty, "No questions are due for review right now",
                "Mistakes you make in exams and practice get queued here on a spaced schedule. " +
                "Come back later, or ask the coach what to study now.",
                "Ask Study Coach", () => AppNavigationService.getInstance()?.navigateTo(new StudyCoachDialog(), false), false);
            return page;
        }

        /// <summary>Due questions exist but the content they came from is no longer available locally.</summary>
        public static MistakeReviewStatusPage forMissingContent()
        {
            MistakeReviewStatusPage page = new MistakeReviewStatusPage();
            page.stateControl.show(AsyncStateType.Error, "Review content unavailable",
                "The due questions could not be found in the current content - it may have been updated " +
                "since they were queued.", "Manage Content",
                () => AppNavigationService.getInstance()?.navigateTo(new ContentManagerDialog(), false), false);
            return page;
        }

        /// <summary>
        /// Private, so outside code gets this page only from the factories. InitializeComponent
        /// must run first because it creates the header and state controls that this constructor
        /// and the factories use.
        /// </summary>
        private MistakeReviewStatusPage()
        {
            InitializeComponent();
            pageHeader.Title = "Mistake Review";
            pageHeader.Subtitle = "Questions due for spaced-repetition review";
        }
    }
}
