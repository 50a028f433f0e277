/*
 * Startup screen that makes sure question content is extracted before it opens the main window.
 * When extraction is needed, it shows progress text fed by the extractor's callback and moves on
 * once the extractor signals completion. Otherwise it waits one second on a dispatcher timer.
 * Database initialisation is called right after extraction is started.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DalveRix.Model.Exam;
using DalveRix.Models.Exam;
using MireLio.Util;

namespace MireLio.Views {
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window {
        public SplashScreen() {
            this.InitializeComponent();

            tbQuestionsLoading.Visibility = Visibility.Hidden;

            // Only the non-white-label case changes the pictures; otherwise both keep the
            // visibility set in markup.
            if (!KStrings.IS_WHITE_LABEL) {
                useWhiteLabelPic.Visibility = Visibility.Hidden;
                notWhiteLabelPic.Visibility = Visibility.Visible;
            }

            extractFiles();
            DBCreator.getInstance().init();
        }

        private void gotoNextPage() {
            MainWindow w = new MainWindow();
            w.Show();
            // The splash closes only after the main window has been shown.
            Close();
        }

        private void extractFiles() {

            Zipper zipper = new Zipper();
            if (!zipper.isContentExtracted()) {

                tbQuestionsLoading.Visibility = Visibility.Visible;

                zipper.startExtractingQuestionContent(updateExtractionProgress, delegate {
                    gotoNextPage();
                }); 

            }
            else {
                DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
                timer.Start();
                // The timer stops on its first tick, so the main window opens once.
                timer.Tick += (sender, e) => { timer.Stop(); gotoNextPage(); };
            }
        }

        /// <summary>
        /// mode is compared with MergeMode values cast to int. NONE leaves the text alone, and only
        /// QUESTION also makes the text visible. Example: 40 with IMAGE shows "Processing content
        /// 40%".
        /// </summary>
        private void updateExtractionProgress(int progressPercent, int mode) {
            switch (mode) {
                case (int)MergeMode.NONE:
                    break;
                case (int)MergeMode.QUESTION:
                    tbQuestionsLoading.Visibility = Visibility.Visible;
                    tbQuestionsLoading.Text = $"Processing content {progressPercent}%";
                    break;
                case (int)MergeMode.IMAGE:
                    tbQuestionsLoading.Text = $"Processing content {progressPercent}%";
                    break;
                case (int)MergeMode.CONTENT:
                    tbQuestionsLoading.Text = $"Processing content {progressPercent}%";
                    break;
            }
        }

        private void animateTextBlock() {

            // Describes a 0 to 360 sweep lasting five seconds that repeats forever without
            // reversing.
            DoubleAnimation myDoubleAnimation = new DoubleAnimation() {
                From = 0,
                To = 360,
                Duration = TimeSpan.FromSeconds(5),
                AutoReverse = false,
                RepeatBehavior = RepeatBehavior.Forever
            };
        }

    }
}
