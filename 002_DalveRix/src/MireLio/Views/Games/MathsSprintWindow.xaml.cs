/*
 * Runs one maths sprint round on a page that switches between setup, game, result and review
 * panels, with a pause overlay on top. Picking a mode in the list starts the round: a one-second
 * clock begins and the first generated question appears. Each Submit or Skip adds a
 * MathsSprintQuestionResult to result and updates the scoring service, then after a short pause
 * shows the next question. A round ends when a timed mode's clock reaches zero or the question
 * limit is reached, and finishGame then copies score and streak into result and fills the result
 * panel. Play again swaps in fresh scoring and result objects before the next round.
 */
using DalveRix.Views.Dialogs;
using MireLio.Model.Games;
using MireLio.Util;
using MireLio.Util.Games;
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MireLio.Views.Games
{
    public partial class MathsSprintWindow : Page
    {
        /// <summary>
        /// Every value of the category enum; nextQuestion draws one uniformly at random for each
        /// question.
        /// </summary>
        private static readonly MathsSprintCategory[] CATEGORIES = (MathsSprintCategory[])Enum.GetValues(typeof(MathsSprintCategory));

        private readonly MathsSprintQuestionGenerator generator;
        /// <summary>
        /// The same Random instance serves the category draw in nextQuestion and is passed to the
        /// generator.
        /// </summary>
        private readonly Random random = new Random();
        /// <summary>
        /// Replaced rather than reset by btnPlayAgain_Click, so a new round never inherits the
        /// previous score, streak or answers.
        /// </summary>
        private MathsSprintScoringService scoring = new MathsSprintScoringService();
        private MathsSprintResult result = new MathsSprintResult();

        private MathsSprintMode mode;
        private MathsSprintDifficulty difficulty;
        private MathsSprintQuestion currentQuestion;
        private DispatcherTimer clockTimer;

        private int remainingSeconds;
        private int elapsedSeconds;
        /// <summary>
        /// Value of elapsedSeconds when the current question appeared; Submit and Skip subtract it
        /// to get whole seconds spent.
        /// </summary>
        private int questionStartedAtSeconds;
        /// <summary>
        /// Set during the short delay after Submit or Skip; every keypad handler ignores input
        /// while this or isPaused is true, so a double click cannot record one question twice.
        /// </summary>
        private bool isAwaitingFeedback;
        private bool isPaused;

        public MathsSprintWindow()
        {
            generator = new MathsSprintQuestionGenerator(random);
            InitializeComponent();
        }

        private void lbModes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem selected = lbModes.SelectedItem as ListBoxItem;
            // SelectedItem is null when the selection is cleared, as btnPlayAgain_Click does, so
            // clearing never starts a game.
            if (selected == null) return;

            // The item's string Tag is parsed as an index into MathsSprintMode.ALL, e.g. Tag "1"
            // selects ALL[1].
            mode = MathsSprintMode.ALL[int.Parse((string)selected.Tag)];
            // The difficulty enum value is the combo index plus one: Easy at index 0 becomes 1 and
            // Hard at index 2 becomes 3.
            difficulty = (MathsSprintDifficulty)(cbDifficulty.SelectedIndex + 1);

            startGame();
        }

        private void startGame()
        {
            panelSetup.Visibility = Visibility.Collapsed;
            panelGame.Visibility = Visibility.Visible;

            // A mode with no duration starts from 0, and the tick handler only decrements this in
            // timed modes.
            remainingSeconds = mode.durationSeconds ?? 0;
            elapsedSeconds = 0;

            // Each round gets a new timer; finishGame stops it when the round ends.
            clockTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
            clockTimer.Tick += clockTimer_Tick;
            clockTimer.Start();

            updateScoreDisplay();
            nextQuestion();
        }

        private void clockTimer_Tick(object sender, EventArgs e)
        {
            elapsedSeconds++;

            // Timed modes show a countdown clamped at 0 so it never shows negative time; other
            // modes count up from elapsedSeconds.
            if (mode.isTimed)
            {
                remainingSeconds--;

                tbTimer.Text = TimeSpan.FromSeconds(Math.Max(0, remainingSeconds)).ToString(@"mm\:ss");

                // For example, a 60-second mode finishes on the 60th tick.
                if (remainingSeconds <= 0)
                {
                    finishGame();
                }
            }
            else
            {
                tbTimer.Text = TimeSpan.FromSeconds(elapsedSeconds).ToString(@"mm\:ss");
            }
        }

        private void nextQuestion()
        {
            // Skips count toward the limit too: with a limit of 10, the call after the tenth
            // recorded result ends the game instead of generating an eleventh question.
            if (mode.questionLimit.HasValue && result.questionResults.Count >= mode.questionLimit.Value)
            {
                finishGame();
                return;
            }

            MathsSprintCategory category = CATEGORIES[random.Next(CATEGORIES.Length)];

            currentQuestion = generator.generate(category, difficulty);

            // Recorded in whole clock ticks, so time spent is only measured to the second.
            questionStartedAtSeconds = elapsedSeconds;

            tbQuestionText.Text = currentQuestion.text;
            tbAnswer.Text = "";
        }

        private void updateScoreDisplay()
        {
            tbScore.Text = $"Score: {scoring.score}";
            // A streak of 1 shows nothing; the label appears from the second consecutive correct
            // answer onward.
            tbStreak.Text = scoring.streak > 1 ? $"🔥 {scoring.streak} streak" : "";
        }

        private void Digit_Click(object sender, RoutedEventArgs e)
        {
            if (isAwaitingFeedback || isPaused) return;

            // Appends the button's text, and the keypad includes minus and decimal point keys, so
            // the answer stays raw text for the checker to interpret.
            tbAnswer.Text += (string)((Button)sender).Content;
        }

        private void btnBackspace_Click(object sender, RoutedEventArgs e)
        {
            if (isAwaitingFeedback || isPaused) return;

            if (tbAnswer.Text.Length == 0) return;

            tbAnswer.Text = tbAnswer.Text.Substring(0, tbAnswer.Text.Length - 1);
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            if (isAwaitingFeedback || isPaused) return;

            tbAnswer.Text = "";
        }

        private async void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            if (isAwaitingFeedback || isPaused) return;

            // The minimum is 1 second: a question shown and submitted at elapsed 12 counts as 1
            // rather than 0, while one shown at 12 and submitted at 15 counts as 3.
            int spent = Math.Max(1, elapsedSeconds - questionStartedAtSeconds);

            bool correct = MathsSprintAnswerChecker.isCorrect(currentQuestion, tbAnswer.Text);

            // Only a correct answer passes category, difficulty and time to scoring; the returned
            // points are stored in the review entry.
            int points = correct
                ? scoring.recordCorrect(currentQuestion.category, currentQuestion.difficulty, spent)
                : scoring.recordWrong();

            result.questionResults.Add(new MathsSprintQuestionResult()
            {
                question = currentQuestion,
                givenAnswer = tbAnswer.Text,
                wasCorrect = correct,
                wasSkipped = false,
                timeSpentSeconds = spent,
                pointsEarned = points
            });

            updateScoreDisplay();

            // Blocks input for 650 ms so the updated score is visible before the next question
            // replaces the current one.
            isAwaitingFeedback = true;
            await System.Threading.Tasks.Task.Delay(650);
            isAwaitingFeedback = false;

            nextQuestion();
        }

        private async void btnSkip_Click(object sender, RoutedEventArgs e)
        {
            if (isAwaitingFeedback || isPaused) return;

            int spent = Math.Max(1, elapsedSeconds - questionStartedAtSeconds);

            // A skip earns no points and is stored with an empty answer and wasSkipped set, which
            // the review template shows in gray.
            scoring.recordSkip();

            result.questionResults.Add(new MathsSprintQuestionResult()
            {
                question = currentQuestion,
                givenAnswer = "",
                wasCorrect = false,
                wasSkipped = true,
                timeSpentSeconds = spent,
                pointsEarned = 0
            });

            updateScoreDisplay();

            isAwaitingFeedback = true;
            await System.Threading.Tasks.Task.Delay(450);
            isAwaitingFeedback = false;

            nextQuestion();
        }

        private void finishGame()
        {
            // The timer is null only if no round has started.
            if (clockTimer != null) clockTimer.Stop();

            result.mode = mode;
            result.difficulty = difficulty;
            // Score and streak are copied before ratingFor runs, because the rating is computed
            // from result.
            result.score = scoring.score;
            result.highestStreak = scoring.highestStreak;

            panelGame.Visibility = Visibility.Collapsed;
            panelResult.Visibility = Visibility.Visible;

            string rating = MathsSprintStatsService.ratingFor(result);

            tbResultBadge.Text = MathsSprintStatsService.badgeFor(rating) + " (" + rating + ")";
            tbResultMessage.Text = MathsSprintStatsService.messageFor(rating);

            tileScore.configure(
                "Score",
                result.score.ToString(),
                (System.Windows.Media.Brush)FindResource("PC_600"),
                PackIconKind.Sigma);

            tileAccuracy.configure(
                "Accuracy",
                string.Format("{0:N0}%", result.accuracyPercent),
                (System.Windows.Media.Brush)FindResource("AC_600"),
                PackIconKind.Target);

            tileStreak.configure(
                "Best streak",
                result.highestStreak.ToString(),
                (System.Windows.Media.Brush)FindResource("PC_500"),
                PackIconKind.Fire);

            tbResultStats.Text = string.Format(
                "Correct: {0}   Wrong: {1}   Skipped: {2}",
                result.correctCount,
                result.wrongCount,
                result.skippedCount);
        }

        private void btnPlayAgain_Click(object sender, RoutedEventArgs e)
        {
            panelResult.Visibility = Visibility.Collapsed;
            panelSetup.Visibility = Visibility.Visible;

            // Clearing the selection lets the player pick the same mode again and still raise
            // SelectionChanged.
            lbModes.SelectedIndex = -1;

            scoring = new MathsSprintScoringService();
            result = new MathsSprintResult();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            AppNavigationService.getInstance()?.goBack();
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            // One button both pauses and resumes; pauseGame and resumeGame switch its label.
            if (isPaused)
                resumeGame();
            else
                pauseGame();
        }

        private void btnPauseResume_Click(object sender, RoutedEventArgs e)
        {
            resumeGame();
        }

        private void btnPauseQuit_Click(object sender, RoutedEventArgs e)
        {
            if (clockTimer != null) clockTimer.Stop();

            // Collapsing panelGame first makes confirmNavigationExit report no game in progress,
            // so it returns true without asking.
            panelGame.Visibility = Visibility.Collapsed;
            pauseOverlay.Visibility = Visibility.Collapsed;

            AppNavigationService.getInstance()?.goBack();
        }

        private void pauseGame()
        {
            isPaused = true;

            // Stopping the clock freezes both elapsedSeconds and remainingSeconds, so time spent
            // paused is not charged to the question or the countdown.
            if (clockTimer != null) clockTimer.Stop();

            btnPause.Content = "Resume";

            pauseOverlay.Visibility = Visibility.Visible;
        }

        private void resumeGame()
        {
            isPaused = false;

            if (clockTimer != null) clockTimer.Start();

            btnPause.Content = "Pause";

            pauseOverlay.Visibility = Visibility.Collapsed;
        }

        private void btnReview_Click(object sender, RoutedEventArgs e)
        {
            // The list is bound again on each visit because Play again replaces result with a new
            // object.
            icReview.ItemsSource = result.questionResults;
            panelResult.Visibility = Visibility.Collapsed;
            panelReview.Visibility = Visibility.Visible;
        }

        private void btnReviewBack_Click(object sender, RoutedEventArgs e)
        {
            panelReview.Visibility = Visibility.Collapsed;
            panelResult.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns true straight away unless the game panel is showing; otherwise the clock stops
        /// while the confirmation dialog is open and restarts only when the player picks Continue
        /// playing, and the return value says whether leaving was confirmed.
        /// </summary>
        public bool confirmNavigationExit()
        {
            if (panelGame.Visibility != Visibility.Visible)
                return true;

            if (clockTimer != null) clockTimer.Stop();

            bool confirm = ConfirmDialog.show(
                "Quit Sprint?",
                "Your current Maths Sprint progress will be lost.",
                "Quit",
                "Continue playing",
                true);

            if (!confirm && !isPaused && clockTimer != null)
                clockTimer.Start();

            return confirm;
        }
    }
}
