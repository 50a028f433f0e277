/*
 * Runs a five-letter guessing game on a 6×5 grid of text cells with an on-screen keyboard,
 * switching between a daily puzzle and practice rounds. Both modes load or create a
 * WordGameSession through WordGameStorageService and then call loadCurrentSession, which redraws
 * the board and key colours from the session's saved guesses. Letters from physical keys or key
 * buttons collect in currentInput until submitGuess checks the word, records its evaluations and
 * saves the session. Once a game is won or lost, finishGame counts statistics once and shows the
 * result panel. Every input handler reads the session field, so startDaily or startPractice must
 * set it before any input arrives.
 */
using MireLio.Model.Games;
using MireLio.Util.Games;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MireLio.Views.Games {
    public partial class WordChallengeWindow : Page {
        /// <summary>
        /// Tile and key colours per evaluation; each TEXT_ON_ brush is the foreground that
        /// evaluationTextColor pairs with the COLOR_ background of the same evaluation.
        /// </summary>
        private static readonly Brush COLOR_CORRECT = (Brush)new BrushConverter().ConvertFromString("#168A55");
        private static readonly Brush COLOR_PRESENT = (Brush)new BrushConverter().ConvertFromString("#F2A900");
        private static readonly Brush COLOR_ABSENT = (Brush)new BrushConverter().ConvertFromString("#E2E8F0");
        private static readonly Brush COLOR_EMPTY = Brushes.White;
        private static readonly Brush TEXT_ON_CORRECT = Brushes.White;
        private static readonly Brush TEXT_ON_PRESENT = (Brush)new BrushConverter().ConvertFromString("#2B2100");
        private static readonly Brush TEXT_ON_ABSENT = (Brush)new BrushConverter().ConvertFromString("#1E293B");

        /// <summary>
        /// Supplies the indexed answers list used to pick a puzzle word and the acceptedGuesses set
        /// that submitGuess checks typed words against.
        /// </summary>
        private readonly WordDictionaryRepository dictionary = new WordDictionaryRepository();
        /// <summary>
        /// Used only to pick practice answers; daily answers come from DailyWordSelector.
        /// </summary>
        private readonly System.Random random = new System.Random();
        private WordGameSession session;
        private WordGameStatistics stats;
        /// <summary>
        /// Letters of the row being typed and not yet submitted, 0 to 5 characters, upper case from
        /// both key sources until submitGuess lowercases them.
        /// </summary>
        private string currentInput = "";
        private bool isPracticeMode = false;
        /// <summary>
        /// Indexed [row, column]: row r shows guess r, from 0 to 5.
        /// </summary>
        private TextBlock[,] boardCells = new TextBlock[6, 5];
        /// <summary>
        /// Keyed by upper-case letter; updateKeyboardColors lowercases each key to look up its
        /// evaluation.
        /// </summary>
        private Dictionary<char, Button> keyboardButtons = new Dictionary<char, Button>();

        public WordChallengeWindow() {
            InitializeComponent();
            // The board and keyboard must exist before startDaily, because loadCurrentSession
            // renders into them.
            buildBoard();
            buildKeyboard();
            startDaily();
        }

        private void buildBoard() {
            boardGrid.Children.Clear();
            for (int r = 0; r < 6; r++) {
                // UniformGrid places children row by row in the order they are added, so with r
                // outer and c inner, cell (r, c) lands at row r, column c.
                for (int c = 0; c < 5; c++) {
                    Border border = new Border {
                        BorderBrush = (Brush)new BrushConverter().ConvertFromString("#E2E8F0"),
                        BorderThickness = new Thickness(1.5),
                        CornerRadius = new CornerRadius(8),
                        Margin = new Thickness(2)
                    };
                    TextBlock tb = new TextBlock {
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        FontSize = 22,
                        FontWeight = FontWeights.Bold
                    };
                    border.Child = tb;
                    boardGrid.Children.Add(border);
                    // Only the TextBlock is stored; renderBoard reaches its Border through Parent
                    // to set the tile background.
                    boardCells[r, c] = tb;
                }
            }
        }

        private void buildKeyboard() {
            addKeyRow(keyboardRow1, "QWERTYUIOP");
            addKeyRow(keyboardRow2, "ASDFGHJKL");

            // Children are appended in order, so Enter sits left of the Z–M letters and Backspace
            // sits right of them.
            Button btnEnter = new Button {
                Content = "Enter",
                Margin = new Thickness(2),
                Padding = new Thickness(6, 4, 6, 4)
            };
            btnEnter.Click += (s, e) => submitGuess();
            keyboardRow3.Children.Add(btnEnter);

            addKeyRow(keyboardRow3, "ZXCVBNM");

            Button btnBack = new Button {
                Content = "⌫",
                Margin = new Thickness(2),
                Padding = new Thickness(6, 4, 6, 4)
            };
            btnBack.Click += (s, e) => backspace();
            keyboardRow3.Children.Add(btnBack);
        }

        private void addKeyRow(Panel row, string letters) {
            foreach (char c in letters) {
                Button btn = new Button {
                    Content = c.ToString(),
                    Width = 32,
                    Margin = new Thickness(2),
                    Tag = c
                };
                // The letter travels in Tag and is cast back to char, so every button shares one
                // handler shape.
                btn.Click += (s, e) => typeLetter((char)((Button)s).Tag);
                row.Children.Add(btn);
                keyboardButtons[c] = btn;
            }
        }

        private void startDaily() {
            isPracticeMode = false;
            btnPracticeToggle.Content = "Practice";
            System.DateTime now = System.DateTime.Now;
            // The puzzle id and answer index both derive from the current time, so every visit on
            // the same day maps to the same saved session.
            string puzzleId = DailyWordSelector.getPuzzleId(now);
            session = WordGameStorageService.getSession(puzzleId);
            // A stored session for today is reused, which restores earlier guesses; a missing one,
            // or one whose schemaVersion is not 1, is replaced by a fresh session.
            if (session == null || session.schemaVersion != 1) {
                int answerIndex = DailyWordSelector.selectAnswerIndex(now, dictionary.answers.Count);
                session = new WordGameSession {
                    puzzleId = puzzleId,
                    answer = dictionary.answers[answerIndex],
                    isPractice = false
                };
                // Saving right away ties the chosen answer to this puzzle id for later visits.
                WordGameStorageService.saveSession(session);
            }
            tbTitle.Text = string.Format("Word Challenge - Daily Puzzle #{0}", DailyWordSelector.getPuzzleNumber(now));
            loadCurrentSession();
        }

        private void startPractice(bool forceNew) {
            isPracticeMode = true;
            btnPracticeToggle.Content = "Today's Puzzle";
            string currentPracticeId = WordGameStorageService.getCurrentPracticePuzzleId();
            // When forceNew is true, the saved practice game is skipped and a new one is always
            // created; otherwise the current practice id is resumed if it has a session.
            session = forceNew ? null : (currentPracticeId == null ? null : WordGameStorageService.getSession(currentPracticeId));
            if (session == null || session.schemaVersion != 1) {
                int answerIndex = random.Next(dictionary.answers.Count);
                // The "N" format gives 32 hex digits without hyphens, so each practice game gets
                // its own storage id beside the daily ids.
                string puzzleId = "practice-" + System.Guid.NewGuid().ToString("N");
                session = new WordGameSession {
                    puzzleId = puzzleId,
                    answer = dictionary.answers[answerIndex],
                    isPractice = true
                };
                WordGameStorageService.saveSession(session);
                // Recording the id lets a later toggle resume this game instead of starting over.
                WordGameStorageService.setCurrentPracticePuzzleId(puzzleId);
            }
            tbTitle.Text = "Word Challenge - Practice";
            loadCurrentSession();
        }

        private void loadCurrentSession() {
            // Clears per-round UI state before redrawing, so switching modes never carries typed
            // letters, messages or the result panel across.
            currentInput = "";
            tbMessage.Text = "";
            panelResult.Visibility = Visibility.Collapsed;
            panelKeyboard.Visibility = Visibility.Visible;
            foreach (KeyValuePair<char, Button> key in keyboardButtons) {
                key.Value.Background = null;
            }
            renderBoard();
            updateKeyboardColors();
            // A game loaded already finished goes straight to the result panel and keyboard input
            // stays ignored.
            if (session.status != WordGameStatus.InProgress) {
                showResult();
            }
        }

        private void btnPracticeToggle_Click(object sender, RoutedEventArgs e) {
            if (isPracticeMode) {
                startDaily();
            } else {
                // With no practice id, currentPracticeSessionIsFinished returns false, yet
                // startPractice still creates a game because the lookup yields null; a finished
                // practice game forces a new one.
                startPractice(currentPracticeSessionIsFinished());
            }
        }

        private bool currentPracticeSessionIsFinished() {
            string puzzleId = WordGameStorageService.getCurrentPracticePuzzleId();
            if (puzzleId == null) return false;
            WordGameSession s = WordGameStorageService.getSession(puzzleId);
            // Returns false when the saved session is missing, so only a stored finished game
            // counts.
            return s != null && s.status != WordGameStatus.InProgress;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e) {
            // Also covers the moment before any session is loaded, since the other input methods
            // dereference session without a null check.
            if (session == null || session.status != WordGameStatus.InProgress) return;
            if (e.Key == Key.Enter) {
                submitGuess();
            } else if (e.Key == Key.Back) {
                backspace();
            } else if (e.Key >= Key.A && e.Key <= Key.Z) {
                // Key.A to Key.Z are consecutive enum values, so the offset maps to the letter:
                // Key.C - Key.A = 2 gives 'C'.
                typeLetter((char)('A' + (e.Key - Key.A)));
            }
        }

        private void typeLetter(char c) {
            if (session.status != WordGameStatus.InProgress) return;
            // A row holds five letters; further keys are ignored until a guess is submitted or a
            // letter is removed.
            if (currentInput.Length >= 5) return;
            currentInput += c;
            renderBoard();
        }

        private void backspace() {
            if (session.status != WordGameStatus.InProgress) return;
            if (currentInput.Length == 0) return;
            currentInput = currentInput.Substring(0, currentInput.Length - 1);
            renderBoard();
        }

        private void submitGuess() {
            if (session.status != WordGameStatus.InProgress) return;
            // Checks run in this order (length, repeat, word list), and each stops with a message
            // while keeping the typed letters for editing.
            if (currentInput.Length != 5) {
                tbMessage.Text = "Not enough letters";
                return;
            }
            // Guesses are stored and compared in lower case against the answer and word list;
            // upper case is applied only for display.
            string word = currentInput.ToLowerInvariant();
            if (session.guesses.Any(g => g.word == word)) {
                tbMessage.Text = "You've already tried that word.";
                return;
            }
            if (!dictionary.acceptedGuesses.Contains(word)) {
                tbMessage.Text = "That word is not in the word list.";
                return;
            }
            tbMessage.Text = "";

            List<WordLetterEvaluation> evaluations = WordEvaluator.evaluate(session.answer, word);
            // The guess is stored with one evaluation per letter, which renderBoard and the share
            // text read by position.
            session.guesses.Add(new WordGuess { word = word, evaluations = evaluations });
            currentInput = "";

            // The win check comes first, so a correct sixth guess counts as won rather than lost.
            if (word == session.answer) {
                session.status = WordGameStatus.Won;
            } else if (session.guesses.Count >= 6) {
                session.status = WordGameStatus.Lost;
            }

            // Saved after every accepted guess, so progress survives leaving the page mid-game.
            WordGameStorageService.saveSession(session);
            renderBoard();
            updateKeyboardColors();

            if (session.status != WordGameStatus.InProgress) {
                finishGame();
            }
        }

        /// <summary>
        /// Row r below the guess count shows a submitted guess, the row equal to the count shows
        /// currentInput, and all others are blank; with 2 guesses and input "CRA", rows 0–1 are
        /// coloured and row 2 shows C, R, A then two empty cells.
        /// </summary>
        private void renderBoard() {
            for (int r = 0; r < 6; r++) {
                for (int c = 0; c < 5; c++) {
                    TextBlock cell = boardCells[r, c];
                    Border border = (Border)cell.Parent;
                    if (r < session.guesses.Count) {
                        WordGuess guess = session.guesses[r];
                        cell.Text = guess.word[c].ToString().ToUpperInvariant();
                        border.Background = evaluationColor(guess.evaluations[c]);
                        cell.Foreground = evaluationTextColor(guess.evaluations[c]);
                    } else if (r == session.guesses.Count && c < currentInput.Length) {
                        cell.Text = currentInput[c].ToString().ToUpperInvariant();
                        border.Background = COLOR_EMPTY;
                        cell.Foreground = Brushes.Black;
                    } else {
                        cell.Text = "";
                        border.Background = COLOR_EMPTY;
                    }
                }
            }
        }

        private void updateKeyboardColors() {
            // Evaluations are keyed by lower-case letter; keys without an entry fall back to the
            // default background and black text.
            Dictionary<char, WordLetterEvaluation> keyboardEvaluations = WordEvaluator.keyboardEvaluations(session.guesses);
            foreach (KeyValuePair<char, Button> key in keyboardButtons) {
                char keyLower = char.ToLowerInvariant(key.Key);
                key.Value.Background = keyboardEvaluations.ContainsKey(keyLower) ? evaluationColor(keyboardEvaluations[keyLower]) : null;
                key.Value.Foreground = keyboardEvaluations.ContainsKey(keyLower) ? evaluationTextColor(keyboardEvaluations[keyLower]) : Brushes.Black;
            }
        }

        private Brush evaluationColor(WordLetterEvaluation evaluation) {
            switch (evaluation) {
                case WordLetterEvaluation.Correct: return COLOR_CORRECT;
                case WordLetterEvaluation.Present: return COLOR_PRESENT;
                case WordLetterEvaluation.Absent: return COLOR_ABSENT;
                // Any value besides the three known evaluations renders as an empty white tile.
                default: return COLOR_EMPTY;
            }
        }

        private Brush evaluationTextColor(WordLetterEvaluation evaluation) {
            switch (evaluation) {
                case WordLetterEvaluation.Correct: return TEXT_ON_CORRECT;
                case WordLetterEvaluation.Present: return TEXT_ON_PRESENT;
                case WordLetterEvaluation.Absent: return TEXT_ON_ABSENT;
                default: return Brushes.Black;
            }
        }

        private void finishGame() {
            // The statisticsCounted flag, saved with the session, ensures each game is recorded
            // once even if finishGame runs again.
            if (!session.statisticsCounted) {
                WordGameStatistics st = WordGameStorageService.getStatistics();
                // recordResult returns the updated statistics, which must be saved explicitly.
                st = WordGameStorageService.recordResult(session, st);
                WordGameStorageService.saveStatistics(st);
                session.statisticsCounted = true;
                WordGameStorageService.saveSession(session);
            }
            showResult();
        }

        private void showResult() {
            // Kept in the stats field so btnShare_Click can add the current streak line.
            stats = WordGameStorageService.getStatistics();
            panelKeyboard.Visibility = Visibility.Collapsed;
            panelResult.Visibility = Visibility.Visible;
            // For example, a win on the third guess reads "Solved in 3/6!".
            tbResultTitle.Text = session.status == WordGameStatus.Won ? string.Format("Solved in {0}/6!", session.guesses.Count) : ("Out of guesses - the word was " + session.answer.ToUpperInvariant());
            if (session.isPractice) {
                tbResultStats.Text = string.Format("Practice games played: {0}", stats.practiceGamesPlayed);
            } else {
                tbResultStats.Text = string.Format("Current streak: {0}   Best streak: {1}\n", stats.currentDailyStreak, stats.maximumDailyStreak) +
                                     string.Format("Games played: {0}   Won: {1}", stats.gamesPlayed, stats.gamesWon);
            }
        }

        /// <summary>
        /// Builds a text summary (title, puzzle label, score with X/6 for a loss, streak for daily
        /// games, then one row of symbols per guess) and places it on the clipboard.
        /// </summary>
        private void btnShare_Click(object sender, RoutedEventArgs e) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.AppendLine("Mirelio Word Challenge");
            builder.AppendLine(session.isPractice ? "Practice Puzzle" : string.Format("Daily Puzzle #{0}", DailyWordSelector.getPuzzleNumber(System.DateTime.Now)));
            builder.AppendLine(session.status == WordGameStatus.Won ? string.Format("{0}/6", session.guesses.Count) : "X/6");
            // Stats stay null until showResult runs, and the streak line appears only for daily
            // games with a streak above zero.
            if (!session.isPractice && stats != null && stats.currentDailyStreak > 0) {
                builder.AppendLine(string.Format("Streak: {0}", stats.currentDailyStreak));
            }
            builder.AppendLine();
            foreach (WordGuess guess in session.guesses) {
                foreach (WordLetterEvaluation eval in guess.evaluations) {
                    builder.Append(eval == WordLetterEvaluation.Correct ? "✅" : (eval == WordLetterEvaluation.Present ? "🟧" : "⬜"));
                }
                builder.AppendLine();
            }
            Clipboard.SetText(builder.ToString());
            tbMessage.Text = "Result copied to clipboard!";
        }
    }
}
