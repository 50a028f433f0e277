/*
 * Starts a review of due mistakes for the active user, and refuses while an exam page is open. An
 * empty queue leads to a status page instead. Otherwise the due items and the active product's
 * mode go to the preparation page.
 */
using DalveRix.Util.DB;
using DalveRix.Views.Pages;
using MireLio.Model.Exam;
using MireLio.Util;
using System.Windows;

namespace DalveRix.Action
{
    public static class StartMistakeReview
    {
        public static void run()
        {
            if (Helpers.IsPageOpen<ExamPage>()) {
                MessageBox.Show("There's an ongoing exam, you need to complete it before starting a new one");
                return;
            }

            var mistakes = MistakeReviewItemRepository.dueForActiveUser();
            if (mistakes.Count < 1) {
                AppNavigationService.getInstance()?.navigateTo(MistakeReviewStatusPage.forEmptyQueue(), false);
                return;
            }

            AppNavigationService.getInstance()?.navigateTo(new PrepareMistakeReviewPage(mistakes, ExamSession.getModeFromActiveProduct()), false);
        }
    }
}
