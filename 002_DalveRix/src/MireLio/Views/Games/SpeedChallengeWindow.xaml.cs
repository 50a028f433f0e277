/*
 * Runs a timed multiple-choice sprint on one WPF page that switches between setup, game, result
 * and review panels by changing their visibility. A mode card's Tag picks the mode, which sets the
 * question count and duration. startGame then resets scoring, opens a result record and starts a
 * one-second DispatcherTimer that counts remainingSeconds down. Each answer is scored, logged to
 * the result and shown as coloured feedback before the next question appears. The game ends after
 * the last answer, or when the clock reaches zero, in which case every remaining question is
 * logged as unanswered.
 */
using DalveRix.Views.Dialogs;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Model.Games;
using MireLio.Util;
using MireLio.Util.Games;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MireLio.Views.Games
{
    /// <summary>
    /// Speed CBT Mode: a chained, one-question-at-a-time sprint against the clock.
    /// </summary>
    public partial class SpeedChallengeWindow : Page
    {
        private readonly FileReader fileReader;
        private readonly Course course;

        private SpeedChallengeMode mode;
        private SpeedChallengeScoringService scoring;
        private SpeedChallengeResult result;
        private List<Question> questions;
        /// <summary>
        /// Index into questions of the question on screen; it advances only after the feedback
        /// delay, so during that delay it still points at the answered question.
        /// </summary>
        private int currentIndex;
        /// <summary>
        /// Counts down from mode.durationSeconds, one step per tick; elapsed time is derived from
        /// it rather than kept separately.
        /// </summary>
        private int remainingSeconds;
        /// <summary>
        /// Elapsed second at which the current question appeared; selectOption subtracts it from
        /// elapsedSeconds to get the time spent.
        /// </summary>
        private int questionStartedAtSecond;
        private DispatcherTimer clockTimer;
        private bool isAwaitingFeedback;   // brief pause to show feedback before next
        /// <summary>
        /// While true, selectOption ignores answers and confirmNavigationExit leaves the timer
        /// stopped.
        /// </summary>
        private bool isPaused;

        /// <summary>
        /// Keyed by the letters "A" to "E", the same letters stored in selectedOption and compared
        /// with q.answer.
        /// </summary>
        private Dictionary<string, Border> optionBorders;
        /// <summary>
        /// Each border's XAML background, so displayQuestion can clear the previous question's
        /// feedback colours.
        /// </summary>
        private Dictionary<string, Brush> optionDefaultBg;

        public SpeedChallengeWindow(FileReader fileReader, Course course)
        {
            this.fileReader = fileReader;
            this.course = course;
            InitializeComponent();
            tbSetupTitle.Text = "Speed CBT Challenge - " + course.course_code;

            // Built after InitializeComponent, because the named borders exist only once the XAML
            // has loaded.
            optionBorders = new Dictionary<string, Border>
            {
                { "A", optionABorder }, { "B", optionBBorder }, { "C", optionCBorder },
                { "D", optionDBorder }, { "E", optionEBorder }
            };
            optionDefaultBg = new Dictionary<string, Brush>();
            foreach (var p in optionBorders) optionDefaultBg[p.Key] = p.Value.Background;
        }

        #region Mode selection & game start

        private void modeCard_Click(object sender, RoutedEventArgs e)
        {
            selectMode((Button)sender);
        }

        private void selectMode(Button card)
        {
            // The XAML Tags "0", "1" and "2" are indexes into SpeedChallengeMode.ALL; for example,
            // the second card picks ALL[1].
            mode = SpeedChallengeMode.ALL[int.Parse((string)card.Tag)];
            questions = SpeedChallengeQuestionService.loadQuestions(fileReader, course, mode.questionCount);
            // With too few questions, the setup panel stays up with a message and no game state is
            // created.
            if (questions.Count < mode.questionCount)
            {
                tbSetupStatus.Text = "Not enough questions available for this challenge. Please choose " +
                    "another subject or challenge mode.";
                tbSetupStatus.Visibility = Visibility.Visible;
                return;
            }
            tbSetupStatus.Visibility = Visibility.Collapsed;
            startGame();
        }

        private void startGame()
        {
            // A new scoring service and result on every start, so score, streak and the question
            // log begin empty.
            scoring = new SpeedChallengeScoringService();
            result = new SpeedChallengeResult { mode = mode, courseCode = course.course_code };
            currentIndex = 0;
            remainingSeconds = mode.durationSeconds;

            panelSetup.Visibility = Visibility.Collapsed;
            panelGame.Visibility = Visibility.Visible;

            // DispatcherTimer raises Tick on the UI thread, so the handler can update controls
            // directly.
            clockTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            clockTimer.Tick += clockTimer_Tick;
            clockTimer.Start();
            displayQuestion();
        }

        private void clockTimer_Tick(object sender, EventArgs e)
        {
            // Decrement first, then display the value clamped at zero; for example, 90 becomes 89
            // and shows "01:29".
            remainingSeconds--;
            tbTimer.Text = TimeSpan.FromSeconds(Math.Max(0, remainingSeconds)).ToString(@"mm\:ss");
            if (remainingSeconds <= 0) completeDueToTime();
        }

        private int elapsedSeconds
        {
            // For example, a duration of 120 with 95 remaining gives 25. Because only ticks change
            // remainingSeconds, time spent paused is not counted.
            get { return mode.durationSeconds - remainingSeconds; }
        }

        #endregion

        #region Display & answering

        private void displayQuestion()
        {
            Question q = questions[currentIndex];
            questionStartedAtSecond = elapsedSeconds;

            tbProgress.Text = String.Format("Question {0} of {1}", currentIndex + 1, questions.Count);
            // The streak is shown only once it reaches 2.
            tbScoreLine.Text = String.Format("Score: {0}", scoring.score) +
                (scoring.streak > 1 ? String.Format("   🔥 {0} streak", scoring.streak) : "");

            questionText.Text = Helpers.wrapInDivTag(q.question);
            optionAText.Text = Helpers.wrapInDivTag(q.option_a);
            optionBText.Text = Helpers.wrapInDivTag(q.option_b);
            optionCText.Text = Helpers.wrapInDivTag(q.option_c);
            optionDText.Text = Helpers.wrapInDivTag(q.option_d);
            optionEText.Text = Helpers.wrapInDivTag(q.option_e);

            // D is hidden when null or empty; E is also hidden when it is only whitespace.
            optionDButton.Visibility = String.IsNullOrEmpty(q.option_d) ? Visibility.Collapsed : Visibility.Visible;
            optionEButton.Visibility = String.IsNullOrWhiteSpace(q.option_e) ? Visibility.Collapsed : Visibility.Visible;

            foreach (var p in optionBorders) p.Value.Background = optionDefaultBg[p.Key];
        }

        private void optionABorder_Click(object sender, RoutedEventArgs e) { selectOption("A"); }
        private void optionBBorder_Click(object sender, RoutedEventArgs e) { selectOption("B"); }
        private void optionCBorder_Click(object sender, RoutedEventArgs e) { selectOption("C"); }
        private void optionDBorder_Click(object sender, RoutedEventArgs e) { selectOption("D"); }
        private void optionEBorder_Click(object sender, RoutedEventArgs e) { selectOption("E"); }

        private async void selectOption(string selectedOption)
        {
            // Blocking clicks during the feedback delay or a pause keeps each question to at most
            // one answer and one log entry.
            if (isAwaitingFeedback || isPaused) return;

            Question q = questions[currentIndex];
            q.selectedOption = selectedOption;
            // Time is measured in whole ticks and clamped to at least 1. A question shown at 25
            // and answered before the next tick gives 0, which becomes 1; one answered at 31 gives
            // 6.
            int timeSpent = Math.Max(1, elapsedSeconds - questionStartedAtSecond);
            bool correct = q.isCorrect();
            // A correct answer passes the mode's average seconds per question and the time spent
            // to recordCorrect. Both branches return the points stored in the log.
            int pointsEarned = correct
                ? scoring.recordCorrect(mode.averageSecondsPerQuestion, timeSpent)
                : scoring.recordWrong();

            result.questionResults.Add(new SpeedChallengeQuestionResult
            {
                question = q, givenOption = selectedOption, wasCorrect = correct,
                wasUnanswered = false, timeSpentSeconds = timeSpent, pointsEarned = pointsEarned
            });

            // Brief feedback: mark the choice correct or wrong (and show the correct one)
            optionBorders[selectedOption].Background = correct ? KStrings.CORRECT_ANSWER_COLOR : KStrings.WRONG_ANSWER_COLOR;
            // On a wrong answer, the right option is also marked, but only when q.answer is one of
            // the five letters.
            if (!correct && optionBorders.ContainsKey(q.answer)) optionBorders[q.answer].Background = KStrings.CORRECT_ANSWER_COLOR;

            tbScoreLine.Text = String.Format("Score: {0}", scoring.score) +
                (scoring.streak > 1 ? String.Format("   🔥 {0} streak", scoring.streak) : "");

            // After the last question, the timer stops and the result panel replaces the game at
            // once, with no feedback delay.
            if (currentIndex >= questions.Count - 1)
            {
                clockTimer?.Stop();
                finishGame();
                return;
            }

            // This flag spans the delay, so completeDueToTime can tell that the current question
            // already has a log entry.
            isAwaitingFeedback = true;
            await Task.Delay(720);
            isAwaitingFeedback = false;
            currentIndex++;
            displayQuestion();
        }

        #endregion

        #region Timeout / result

        private void completeDueToTime()
        {
            clockTimer?.Stop();
            // If time runs out during feedback, the current question is already logged. With 10
            // questions and currentIndex 6, that adds indexes 7–9 (three entries); otherwise it
            // adds 6–9 (four entries).
            int firstUnanswered = isAwaitingFeedback ? currentIndex + 1 : currentIndex;
            for (int i = firstUnanswered; i < questions.Count; i++)
            {
                result.questionResults.Add(new SpeedChallengeQuestionResult
                {
                    question = questions[i], givenOption = null, wasCorrect = false, wasUnanswered = true,
                    timeSpentSeconds = 0, pointsEarned = 0
                });
            }
            finishGame();
        }

        private void finishGame()
        {
            // Copied before ratingFor runs, because the rating reads result.highestStreak.
            result.score = scoring.score;
            result.highestStreak = scoring.highestStreak;

            panelGame.Visibility = Visibility.Collapsed;
            panelResult.Visibility = Visibility.Visible;

            // One rating string drives both the badge and the message, so the two always match.
            string rating = SpeedChallengeScoringService.ratingFor(result.accuracyPercent,
                result.averageTimeSeconds, mode.averageSecondsPerQuestion, result.highestStreak);

            tbResultBadge.Text = SpeedChallengeScoringService.badgeFor(rating) + " (" + rating + ")";
            tbResultMessage.Text = SpeedChallengeScoringService.messageFor(rating);
            // FindResource throws if a brush key is not found in the resource lookup.
            tileScore.configure("Score", result.score.ToString(),
                (Brush)FindResource("PC_600"), PackIconKind.TrophyOutline);
            // N0 rounds to a whole number, so 66.7 shows as "67%".
            tileAccuracy.configure("Accuracy", String.Format("{0:N0}%", result.accuracyPercent),
                (Brush)FindResource("AC_600"), PackIconKind.BullseyeArrow);
            tileStreak.configure("Best streak", result.highestStreak.ToString(),
                (Brush)FindResource("PC_500"), PackIconKind.Fire);
            tbResultStats.Text = String.Format("Correct: {0}   Wrong: {1}", result.correctCount, result.wrongCount);
        }

        #endregion

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            AppNavigationService.getInstance()?.goBack();
        }

        #region Pause / Resume / Quit

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            if (isPaused) resumeGame();
            else pauseGame();
        }

        private void btnPauseResume_Click(object sender, RoutedEventArgs e) { resumeGame(); }

        private void btnPauseQuit_Click(object sender, RoutedEventArgs e)
        {
            // Stopping first means no later tick can call completeDueToTime after the page is
            // left.
            clockTimer?.Stop();
            // With panelGame collapsed, confirmNavigationExit returns true without asking.
            panelGame.Visibility = Visibility.Collapsed;
            pauseOverlay.Visibility = Visibility.Collapsed;
            AppNavigationService.getInstance()?.goBack();
        }

        private void pauseGame()
        {
            isPaused = true;
            clockTimer?.Stop();
            btnPause.Content = "Resume";
            // Disabling the borders only grays out the options visually; selectOption also checks
            // isPaused.
            foreach (var border in optionBorders.Values) border.IsEnabled = false;
            pauseOverlay.Visibility = Visibility.Visible;
        }

        private void resumeGame()
        {
            isPaused = false;
            // The same timer resumes with remainingSeconds unchanged, so the countdown continues
            // from where it stopped.
            clockTimer?.Start();
            btnPause.Content = "Pause";
            foreach (var border in optionBorders.Values) border.IsEnabled = true;
            pauseOverlay.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Review

        private void btnReview_Click(object sender, RoutedEventArgs e)
        {
            // Answered entries appear in answer order, followed by any unanswered ones added at
            // timeout; those have a null givenOption, so "Your answer" shows blank.
            icReview.ItemsSource = result.questionResults;
            panelResult.Visibility = Visibility.Collapsed;
            panelReview.Visibility = Visibility.Visible;
        }

        private void btnReviewBack_Click(object sender, RoutedEventArgs e)
        {
            panelReview.Visibility = Visibility.Collapsed;
            panelResult.Visibility = Visibility.Visible;
        }

        #endregion

        /// <summary>Asks for confirmation before leaving a running challenge.</summary>
        public bool confirmNavigationExit()
        {
            if (panelGame.Visibility != Visibility.Visible) return true; // setup, result or review — allow

            // The clock is held while the modal dialog is open, so deciding does not use up time.
            clockTimer?.Stop();
            bool accepted = ConfirmDialog.show("Quit Challenge?",
                "Your current Speed CBT Challenge progress will be lost.", "Quit", "Continue playing", true);
            // The timer restarts only when the player stays and the game was not already paused,
            // so a paused game stays paused.
            if (!accepted && !isPaused) clockTimer?.Start();
            return accepted;
        }
    }
}
