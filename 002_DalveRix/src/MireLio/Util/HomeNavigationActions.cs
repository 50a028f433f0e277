/*
 * Static entry points that the home screen binds its actions to. Most build a fresh page or dialog
 * and hand it to the navigation singleton, so nothing happens when that singleton is null. Others
 * show an owned dialog, put text on the clipboard with a status line or message, or pass a link to
 * the Windows shell through openExternal. They keep no state of their own and read the activation
 * status, the active package and the app constants at the moment they are called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DalveRix;
using DalveRix.Action;
using DalveRix.UserControls.Result;
using MireLio.Util.Activation;
using MireLio.Model;
using MireLio.Model.Content;
using MireLio.Util.Content;
using MireLio.Util.Theme;
using DalveRix.Views.Dialogs;
using DalveRix.Views.Pages;
using DalveRix.Views.Pages.OnlineEvents;

namespace MireLio.Util {
    /// <summary>Shared home-screen destinations.</summary>
    public static class HomeNavigationActions {
        public static void showResultHistory() => AppNavigationService.getInstance()?.navigateTo(new ResultHistory());
        public static void showOrganizerEvents() => AppNavigationService.getInstance()?.navigateTo(new OrganizerEventsPage());
        public static void showBookmarks() => AppNavigationService.getInstance()?.navigateTo(new BookmarksDialog());
        /// <summary>
        /// Picks the search scope from the active package's exam contents. With none, it falls back
        /// to the active exam content id; with exactly one, it opens that content directly; with
        /// several, it shows a picker first and opens the search only after a choice is made.
        /// </summary>
        public static void showQuestionSearch() {
            // A missing active package and a null content list both become an empty list, so the
            // zero-content branch below handles them too.
            List<ExamContent> selectable = ContentSyncService.getInstance().getActivePackage(PackageService.getInstance().all())?.exam_contents ?? new List<ExamContent>();
            if (selectable.Count == 0) {
                AppNavigationService.getInstance()?.navigateTo(new QuestionSearchPage(contentMode(ContentSyncService.getInstance().getActiveExamContentId())));
                return;
            }
            if (selectable.Count == 1) {
                AppNavigationService.getInstance()?.navigateTo(new QuestionSearchPage(contentMode(selectable[0].id)));
                return;
            }

            // Each picker entry carries its ExamContent in data so the callback can get the id
            // back. The title falls back to fullname when exam_name is blank or whitespace.
            List<SummarySubject> options = selectable.Select(item => new SummarySubject {
                id = item.id,
                title = string.IsNullOrWhiteSpace(item.exam_name) ? item.fullname : item.exam_name,
                data = item
            }).ToList();

            AppNavigationService.getInstance()?.navigateTo(new SummarySubjectSelectPage(
                new ObservableCollection<SummarySubject>(options),
                "Choose where to search", selected => {
                    // If the chosen entry's data is not an ExamContent, the pattern check fails
                    // and nothing is opened.
                    if (selected.data is ExamContent content)
                        AppNavigationService.getInstance()?.navigateTo(new QuestionSearchPage(contentMode(content.id)));
                }));
        }
        /// <summary>
        /// Turns an exam content id into the mode string the search page takes. Ids 3, 4, 2 and 5
        /// have their own labels, and every other id, including 0, falls to the default; for
        /// example, 7 yields "JAMB".
        /// </summary>
        private static string contentMode(int examContentId) {
            switch (examContentId) {
                case 3: return "WAEC";
                case 4: return "BECE";
                case 2: return "NCEE";
                case 5: return "JAMB Literature";
                default: return "JAMB";
            }
        }
        public static void showTheoryResults() => AppNavigationService.getInstance()?.navigateTo(new TheoryResultsDialog());
        public static void showPerformanceAnalysis() => AppNavigationService.getInstance()?.navigateTo(new PerformanceAnalysisDialog());
        public static void showMistakeReview() => StartMistakeReview.run();
        public static void showStudyPlan() => AppNavigationService.getInstance()?.navigateTo(new StudyPlanDialog());
        public static void showStudyCoach() => AppNavigationService.getInstance()?.navigateTo(new StudyCoachDialog());
        public static void showReadinessCheck() => AppNavigationService.getInstance()?.navigateTo(new ReadinessDialog());
        public static void showProgressReport() => AppNavigationService.getInstance()?.navigateTo(new ProgressReportDialog());
        /// <summary>
        /// Streaks require activation; an app that is not activated gets the activation prompt as
        /// an owned dialog instead of the streaks page.
        /// </summary>
        public static void showStreaks() {
            if (!ActivationLogic.getInstance().isActivated) {
                Helpers.ShowOwnedDialog(new ActivationPrompt());
                return;
            }
            AppNavigationService.getInstance()?.navigateTo(new StreaksDialog());
        }
        public static void showGames() => AppNavigationService.getInstance()?.navigateTo(new GamesDialog());
        public static void showFindTutor() => AppNavigationService.getInstance()?.navigateTo(new SelectTutorTypeDialog());
        public static void showChallengeEvents() => AppNavigationService.getInstance()?.navigateTo(new ListChallengeEventsDialog());
        public static void showCareerGuidance() => AppNavigationService.getInstance()?.navigateTo(new CareerGuidanceDialog());
        public static void showForum() => AppNavigationService.getInstance()?.navigateTo(new ForumDialog());
        public static void showNotifications() => AppNavigationService.getInstance()?.navigateTo(new NotificationsDialog());
        public static void showSettings() => AppNavigationService.getInstance()?.navigateTo(new SettingsDialog());
        public static void showFeedback() => Helpers.ShowOwnedDialog(new FeedbackDialog());
        public static void copyProductKey() {
            string key = ActivationLogic.getInstance().getProductKey();
            System.Windows.Clipboard.SetText(key);
            MainWindow.current?.showStatus($"Product key {key} copied to clipboard");
        }
        /// <summary>
        /// A null activation code goes on the clipboard as an empty string, and the status text
        /// then shows no code.
        /// </summary>
        public static void copyActivationCode() {
            string code = ActivationLogic.getInstance().getActivationCode();
            System.Windows.Clipboard.SetText(code ?? "");
            MainWindow.current?.showStatus($"Activation Code {code} copied to clipboard");
        }
        /// <summary>
        /// The reverse of the streaks guard: an activated app only gets a message box, and
        /// otherwise the activation router is opened with a null argument.
        /// </summary>
        public static void showActivation() {
            if (ActivationLogic.getInstance().isActivated) {
                MessageBox.Show("App is already activated");
                return;
            }
            ActivationRouter.show(null);
        }
        public static void showStudentProfiles() => AppNavigationService.getInstance()?.navigateTo(new UserProfilesDialog());
        public static void showSelectPackage() => AppNavigationService.getInstance()?.navigateTo(new SelectPackagePage());
        public static void showManageContent() => AppNavigationService.getInstance()?.navigateTo(new ContentManagerDialog());
        public static void showContactUs() => AppNavigationService.getInstance()?.navigateTo(new ContactUsPage());
        public static void showAbout() => AppNavigationService.getInstance()?.navigateTo(new AboutPage());
        public static string whatsAppUrl() => whatsAppUrl(KStrings.CUSTOMER_CARE_NUMBER, "Hello " + KStrings.APP_NAMESPACE);
        /// <summary>
        /// Builds a chat link from any phone format by dropping non-digits and replacing a leading
        /// 0 with 234; for example, "0(12) 345" becomes "012345" and then "23412345". The message
        /// is percent-escaped, and a null phone or message becomes an empty part.
        /// </summary>
        public static string whatsAppUrl(string rawPhone, string message) {
            var digits = new string((rawPhone ?? "").Where(char.IsDigit).ToArray());
            if (digits.StartsWith("0")) digits = "234" + digits.Substring(1);
            return "https://wa.me/" + digits + "?text=" + Uri.EscapeDataString(message ?? "");
        }
        public static void openChat() => openExternal(whatsAppUrl(), "WhatsApp");
        public static void openPrivacyPolicy() {
            // The partner name is trimmed and lower-cased before matching, so " MireLio " selects
            // the first fixed page. Any other partner gets a page path ending in the escaped app
            // namespace.
            var partner = (KStrings.PARTNER_USERNAME ?? "").Trim().ToLowerInvariant();
            string url = partner == "mirelio"
                ? "https://portal-one.example/privacy-policy"
                : partner == "pridetia"
                    ? "https://partner-two.example/privacy-policy-app"
                    : "https://portal-one.example/privacy-policy/" + Uri.EscapeDataString(KStrings.APP_NAMESPACE);
            openExternal(url, "Privacy Policy");
        }
        public static void shareApp() {
            var package = ContentSyncService.getInstance().getActivePackage(PackageService.getInstance().all());
            // With no active package, the share text names a generic examination instead of the
            // package's display name.
            string examLabel = package == null ? "your examination" : package.display_name + " examination";
            Clipboard.SetText($"Learn and prepare for {examLabel} with {KStrings.APP_NAMESPACE}. Download or learn more at {KStrings.WEBSITE}");
            MessageBox.Show("Share message copied to the clipboard.", "Share " + KStrings.APP_NAMESPACE);
        }
        /// <summary>
        /// A null or blank target, such as an empty partner constant, shows a not-available message
        /// instead of starting anything. Any exception from Process.Start is turned into a message
        /// box, so callers never receive an error.
        /// </summary>
        public static void openExternal(string target, string label) {
            if (string.IsNullOrWhiteSpace(target)) {
                MessageBox.Show(label + " is not available for this partner.", label);
                return;
            }
            try {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(target) { UseShellExecute = true });
            } catch (Exception) {
                MessageBox.Show("Windows could not open " + label + ".", label);
            }
        }
        public static void openContactUs() => showContactUs();
        public static void openFacebook() => openExternal(KStrings.FACEBOOK_PAGE, "Facebook");
        public static void openYoutubeChannel() => openExternal(KStrings.YOUTUBE_PAGE, "YouTube");
        public static void openSalesPoint() => openExternal(KStrings.SALESPOINT_WEB_PAGE, "Sales Point");
        public static void toggleDarkMode(bool isDark) => ThemeService.getInstance().apply(isDark);
        public static void exitApp() => Application.Current.Shutdown();
    }
}
