/*
 * Reduces three kinds of results (an exam attempt, a flashcard session and a dated set of streak
 * records) to a ShareablePerformanceReport of plain strings, then draws that report as a
 * fixed-width WPF card. The forExam, forFlashcards and forStreak factories do all the arithmetic
 * and formatting, so buildCard only lays text out and computes no figures. renderPng and print
 * each build a fresh card from the report, lay it out off-screen and hand it to a bitmap or a
 * printer; saveImage and copyImage go through renderPng. Colours and the app name are read from
 * application resources on each call, with built-in fallbacks when a resource is missing or no
 * Application exists.
 */
using MireLio.Model.Exam;
using MireLio.Model.Streak;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MireLio.Util.PerformanceSharing
{
    /// <summary>A labelled value shown on the share card (e.g. "Correct" / "42").</summary>
    public class PerformanceMetric
    {
        public string label { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// Everything a share card needs, already reduced to plain text.
    /// </summary>
    public class ShareablePerformanceReport
    {
        public string title { get; set; }
        /// <summary>Human-readable context — an exam date or a period description.</summary>
        public string periodLabel { get; set; }
        public string headlineLabel { get; set; }
        public string headlineValue { get; set; }
        public string summary { get; set; }
        /// <summary>
        /// These start as empty lists rather than null, and buildCard reads Count on both, so they
        /// must stay non-null.
        /// </summary>
        public List<PerformanceMetric> metrics { get; set; } = new List<PerformanceMetric>();
        public List<string> highlights { get; set; } = new List<string>();

        private static string formatDate(DateTime date)
        {
            // Writes the month name in full, the day without a leading zero and a four-digit year;
            // the month name follows the current culture.
            return date.ToString("MMMM d, yyyy");
        }

        /// <summary>
        /// A null subject list is treated as empty, which gives a headline of "0 / 0" and a summary
        /// naming 0 subjects.
        /// </summary>
        public static ShareablePerformanceReport forExam(DalveRix.Model.Exam.ExamResult result)
        {
            var subjects = result.examsList ?? new List<Exams>();
            int count = subjects.Count;
            DateTime examDate;
            // A null or unparseable created_at falls back to the current time, so the card still
            // shows a date.
            if (!DateTime.TryParse(result.created_at, out examDate)) examDate = DateTime.Now;

            // Sum of each subject's own 0–100 score; the total is out of count × 100.
            int totalPercent = (int)subjects.Sum(e => e.scorePercent);

            // For example, three subjects scoring 80, 65 and 90 give the headline "235 / 300",
            // plus one highlight line per subject showing its course code (empty when course is
            // null) and its score without decimals.
            return new ShareablePerformanceReport
            {
                title = "Exam result",
                periodLabel = formatDate(examDate),
                headlineLabel = "Overall score",
                headlineValue = String.Format("{0} / {1}", totalPercent, count * 100),
                summary = String.Format(
                    "Each subject is scored out of 100. Your total combines all {0} subject{1}.",
                    count, count == 1 ? "" : "s"),
                metrics = new List<PerformanceMetric>
                {
                    new PerformanceMetric { label = "Correct answers", value = result.totalScore.ToString() },
                    new PerformanceMetric { label = "Questions", value = result.totalNumOfQuestions.ToString() },
                    new PerformanceMetric { label = "Subjects", value = count.ToString() },
                },
                highlights = subjects
                    .Select(e => String.Format("{0} · {1:0} / 100", e.course?.course_code, e.scorePercent))
                    .ToList(),
            };
        }

        public static ShareablePerformanceReport forFlashcards(string courseName, string sessionName, int correct, int total)
        {
            // A zero total gives 0% instead of dividing by zero. Math.Round rounds halves to even
            // here: 7 of 8 is 87.5 and shows as 88%, while 1 of 8 is 12.5 and shows as 12%.
            int percent = total == 0 ? 0 : (int)Math.Round(correct * 100.0 / total);
            return new ShareablePerformanceReport
            {
                title = "Flashcard practice",
                periodLabel = formatDate(DateTime.Now),
                headlineLabel = "Practice accuracy",
                headlineValue = String.Format("{0}%", percent),
                summary = String.Format("{0} of {1} cards answered correctly", correct, total),
                metrics = new List<PerformanceMetric>
                {
                    new PerformanceMetric { label = "Correct", value = correct.ToString() },
                    new PerformanceMetric { label = "Cards", value = total.ToString() },
                    new PerformanceMetric { label = "Subject", value = courseName ?? "" },
                    new PerformanceMetric { label = "Session", value = sessionName ?? "" },
                },
                highlights = new List<string>
                {
                    "Every card is a step toward stronger recall.",
                }
            };
        }

        /// <summary>
        /// Covers the inclusive day range from startDate to endDate. currentStreak and bestStreak
        /// are shown as given, while the in-period figures are computed here from the records.
        /// </summary>
        public static ShareablePerformanceReport forStreak(
            string periodLabel,
            DateTime startDate,
            DateTime endDate,
            IList<StreakRecord> attempts,
            int currentStreak,
            int bestStreak)
        {
            // Times of day are dropped so that records anywhere on the first or last day fall
            // inside the range.
            DateTime start = startDate.Date;
            DateTime end = endDate.Date;
            var datedAttempts = (attempts ?? new List<StreakRecord>())
                .Select(item =>
                {
                    DateTime date;
                    // A record whose activity_date does not parse becomes null and is filtered out
                    // next, along with any date outside the range.
                    return DateTime.TryParse(item.activity_date, out date) ? new { Record = item, Date = date.Date } : null;
                })
                .Where(item => item != null && item.Date >= start && item.Date <= end)
                .ToList();

            // Several records on one day count as one active day here, whereas the highlight
            // counts below count every record.
            HashSet<DateTime> activeDates = new HashSet<DateTime>(datedAttempts.Select(item => item.Date));

            // Both ends are inclusive, so a start and an end six days apart give 7 days. An end
            // before the start gives 0, which the consistency metric reports as 0%.
            int totalDays = Math.Max(0, (end - start).Days + 1);
            int longest = longestStreak(activeDates);
            // Maps streak_type values to display names regardless of case; a type not listed,
            // including a missing one, is shown as "Study activity".
            Dictionary<string, string> activityLabels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Exam", "Exam practice" },
                { "TopicPractice", "Topic practice" },
                { "Flashcard", "Flash cards" },
                { "MistakeReview", "Mistake review" },
                { "study_note", "Study notes" },
                { "read_novel_summary", "Novel summaries" }
            };

            // Keeps the three most frequent activity types with their record counts. GroupBy keeps
            // keys in order of first appearance and OrderByDescending is stable, so types with
            // equal counts stay in the order they first appear in the records.
            List<string> highlights = datedAttempts
                .GroupBy(item => item.Record.streak_type ?? "")
                .OrderByDescending(group => group.Count())
                .Take(3)
                .Select(group => String.Format(
                    "{0} · {1}",
                    activityLabels.ContainsKey(group.Key) ? activityLabels[group.Key] : "Study activity",
                    group.Count()))
                .ToList();

            // For example, 5 active days in a 7-day period give "5 / 7" and a consistency of 71%,
            // from 71.43 rounded.
            return new ShareablePerformanceReport
            {
                title = "Study streak",
                periodLabel = periodLabel,
                headlineLabel = "Active days",
                headlineValue = String.Format("{0} / {1}", activeDates.Count, totalDays),
                summary = String.Format(
                    "I showed up to study on {0} of {1} days in this period.",
                    activeDates.Count,
                    totalDays),
                metrics = new List<PerformanceMetric>
                {
                    new PerformanceMetric { label = "Current streak", value = dayLabel(currentStreak) },
                    new PerformanceMetric { label = "Best streak", value = dayLabel(bestStreak) },
                    new PerformanceMetric { label = "Longest this period", value = dayLabel(longest) },
                    new PerformanceMetric
                    {
                        label = "Consistency",
                        value = totalDays <= 0 ? "0%" : String.Format("{0}%", (int)Math.Round(activeDates.Count * 100.0 / totalDays))
                    },
                },
                highlights = highlights,
            };
        }

        /// <summary>
        /// Sorts the dates, then extends the current run when a date is exactly one day after the
        /// previous one and restarts it at 1 otherwise. Active days d, d+1, d+2 and d+5 give 3, and
        /// no dates give 0. The caller passes distinct midnights, so the day difference is exact.
        /// </summary>
        private static int longestStreak(IEnumerable<DateTime> dates)
        {
            int best = 0;
            int current = 0;
            DateTime? previous = null;
            foreach (DateTime value in dates.OrderBy(value => value))
            {
                current = previous.HasValue && (value - previous.Value).Days == 1 ? current + 1 : 1;
                best = Math.Max(best, current);
                previous = value;
            }
            return best;
        }

        private static string dayLabel(int days)
        {
            // Uses the singular only for exactly 1, so the labels read "1 day", "0 days" and "2
            // days".
            return String.Format("{0} day{1}", days, days == 1 ? "" : "s");
        }

        /// <summary>A file name that is safe on every filesystem.</summary>
        public string fileName(string appName)
        {
            // Lowercases the text, turns each run of characters outside a–z and 0–9 into one
            // underscore, then trims underscores from both ends. For example, "My App!" becomes
            // "my_app". Accented letters fall outside the range.
            Func<string, string> slug = (s) => Regex.Replace((s ?? "").ToLowerInvariant(), "[^a-z0-9]+", "_").Trim('_');
            // Only the date is stamped, so two saves of the same title on the same day get the
            // same suggested name.
            return String.Format("{0}_{1}_{2:yyyyMMdd}", slug(appName), slug(title), DateTime.Now);
        }
    }

    /// <summary>
    /// Builds the share card and turns it into an image, a print job, or a clipboard bitmap.
    ///
    /// The card is a WPF element tree, so the exported image carries the app's own fonts and
    /// colours.
    /// </summary>
    public static class PerformanceShareService
    {
        /// <summary>Width of the rendered card, in device-independent pixels.</summary>
        private const double WIDTH = 1080;

        /// <summary>
        /// Accepts a resource defined either as a Color or as a SolidColorBrush. Any other type, a
        /// missing key or no running Application yields the fallback.
        /// </summary>
        private static Color resColor(string key, Color fallback)
        {
            object res = Application.Current?.TryFindResource(key);
            if (res is Color c) return c;
            if (res is SolidColorBrush b) return b.Color;
            return fallback;
        }

        public static string appName
        {
            // Uses the APP_NAMESPACE resource only when it is a string; otherwise it falls back to
            // the fixed default name.
            get { return Application.Current?.TryFindResource("APP_NAMESPACE") as string ?? "MireLio"; }
        }

        /// <summary>
        /// Every text on the card goes through this helper, so all of it wraps and is cut with an
        /// ellipsis when it overflows.
        /// </summary>
        private static TextBlock text(string value, double size, Color color, FontWeight weight,
                                      double top = 0, int maxLines = 0)
        {
            var block = new TextBlock
            {
                Text = value ?? "",
                FontSize = size,
                Foreground = new SolidColorBrush(color),
                FontWeight = weight,
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(0, top, 0, 0),
            };
            if (maxLines > 0)
            {
                // Approximates a line limit from the font size: 2 lines at size 25 allow 67.5
                // units. A maxLines of zero leaves the height unlimited.
                block.MaxHeight = size * 1.35 * maxLines;
            }
            return block;
        }

        /// <summary>Builds the whole card. The same element is rendered to an image and measured for printing.</summary>
        public static FrameworkElement buildCard(ShareablePerformanceReport report)
        {
            // Brand colours come from the resource dictionary when present; the grey text tones
            // are fixed.
            Color primary = resColor("Primary500", Color.FromRgb(30, 136, 229));
            Color deep = resColor("Primary800", Color.FromRgb(21, 101, 192));
            Color accent = resColor("Accent500", Color.FromRgb(255, 160, 0));
            Color muted = Color.FromRgb(99, 113, 123);
            Color ink = Color.FromRgb(52, 67, 76);

            // Only the width is fixed; the height follows from the content, which is why callers
            // measure with unbounded height.
            var root = new StackPanel { Width = WIDTH, Background = new SolidColorBrush(Color.FromRgb(243, 246, 248)) };

            // --- Hero with the score, in the brand's gradient. ---
            var hero = new Border
            {
                Margin = new Thickness(42, 42, 42, 0),
                CornerRadius = new CornerRadius(42),
                Padding = new Thickness(50, 46, 50, 120),
                Background = new LinearGradientBrush(primary, deep, 30),
            };
            var heroStack = new StackPanel();
            // An alpha of 209 out of 255 makes the secondary hero text about 82% opaque.
            Color translucentWhite = Color.FromArgb(209, 255, 255, 255);
            heroStack.Children.Add(text(appName.ToUpperInvariant(), 26, translucentWhite, FontWeights.Bold));
            heroStack.Children.Add(text(report.title, 54, Colors.White, FontWeights.ExtraBold, 10));
            heroStack.Children.Add(text(report.periodLabel, 25, translucentWhite, FontWeights.Normal, 12));
            hero.Child = heroStack;
            // The score card's -90 top margin pulls it up into the hero's 120-unit bottom padding,
            // so it overlaps the gradient while leaving 30 units below the hero text.
            root.Children.Add(hero);

            // --- Score card, overlapping the hero. ---
            var scoreCard = new Border
            {
                Margin = new Thickness(74, -90, 74, 0),
                CornerRadius = new CornerRadius(32),
                Background = Brushes.White,
                Padding = new Thickness(26, 30, 40, 34),
            };
            // The accent bar is docked left, and the text stack, added last, fills the rest
            // because a DockPanel's last child fills by default.
            var scoreRow = new DockPanel();
            var bar = new Border
            {
                Width = 12,
                CornerRadius = new CornerRadius(6),
                Background = new SolidColorBrush(accent),
                Margin = new Thickness(0, 0, 34, 0),
            };
            DockPanel.SetDock(bar, Dock.Left);
            scoreRow.Children.Add(bar);

            var scoreStack = new StackPanel();
            scoreStack.Children.Add(text((report.headlineLabel ?? "").ToUpperInvariant(), 24, muted, FontWeights.Bold));
            scoreStack.Children.Add(text(report.headlineValue, 92, deep, FontWeights.ExtraBold));
            // The summary sits 4 units below the score and is limited to two lines.
            scoreStack.Children.Add(text(report.summary, 25, ink, FontWeights.Normal, 4, 2));
            scoreRow.Children.Add(scoreStack);

            scoreCard.Child = scoreRow;
            root.Children.Add(scoreCard);

            // --- Detail metrics. ---
            if (report.metrics.Count > 0)
            {
                root.Children.Add(new Border
                {
                    Margin = new Thickness(74, 40, 74, 12),
                    Child = text("AT A GLANCE", 24, muted, FontWeights.Bold),
                });

                // The grid's 62-unit side margin plus each cell's 12-unit margin lines the cells
                // up with the 74-unit inset of the other sections. An odd metric count, such as
                // the exam card's three, leaves the last row with one cell.
                var grid = new UniformGrid
                {
                    Columns = 2,
                    Margin = new Thickness(62, 0, 62, 0),
                };
                foreach (var metric in report.metrics)
                {
                    var cell = new Border
                    {
                        Margin = new Thickness(12),
                        CornerRadius = new CornerRadius(24),
                        Background = Brushes.White,
                        Padding = new Thickness(28, 22, 28, 24),
                    };
                    var cellStack = new StackPanel();
                    cellStack.Children.Add(text(metric.label, 22, muted, FontWeights.SemiBold));
                    // Values are kept to one line, so a long subject or session name ends in an
                    // ellipsis instead of making the cell taller.
                    cellStack.Children.Add(text(metric.value, 38, deep, FontWeights.ExtraBold, 6, 1));
                    cell.Child = cellStack;
                    grid.Children.Add(cell);
                }
                root.Children.Add(grid);
            }

            // --- Highlights. ---
            if (report.highlights.Count > 0)
            {
                root.Children.Add(new Border
                {
                    Margin = new Thickness(74, 34, 74, 12),
                    Child = text("HIGHLIGHTS", 24, muted, FontWeights.Bold),
                });

                foreach (string highlight in report.highlights)
                {
                    // Each row has a 14-unit dot docked left, and its text, limited to two lines,
                    // fills the remaining width.
                    var row = new DockPanel { Margin = new Thickness(74, 6, 74, 6) };
                    var dot = new Border
                    {
                        Width = 14,
                        Height = 14,
                        CornerRadius = new CornerRadius(7),
                        Background = new SolidColorBrush(primary),
                        Margin = new Thickness(0, 0, 18, 0),
                        VerticalAlignment = VerticalAlignment.Center,
                    };
                    DockPanel.SetDock(dot, Dock.Left);
                    row.Children.Add(dot);
                    row.Children.Add(text(highlight, 27, ink, FontWeights.Normal, 0, 2));
                    root.Children.Add(row);
                }
            }

            // --- Footer. ---
            root.Children.Add(new Border
            {
                Margin = new Thickness(74, 40, 74, 54),
                Child = text("Shared from " + appName, 22, muted, FontWeights.Normal),
            });

            return root;
        }

        /// <summary>Measures and arranges the card off-screen, then renders it to a PNG-ready bitmap.</summary>
        public static BitmapSource renderPng(ShareablePerformanceReport report)
        {
            // Builds a fresh element tree on each call and never attaches it to a window, so
            // layout has to be driven by hand here.
            FrameworkElement card = buildCard(report);
            // With the width fixed and the height unbounded, the card takes exactly the height its
            // content needs.
            card.Measure(new Size(WIDTH, double.PositiveInfinity));
            card.Arrange(new Rect(card.DesiredSize));
            // A measured-only element still has zero ActualWidth, and RenderTargetBitmap fails on
            // any zero dimension. UpdateLayout forces the layout pass that fills ActualWidth in.
            card.UpdateLayout();

            // 96 DPI keeps one WPF unit equal to one pixel.
            var bitmap = new RenderTargetBitmap(
                (int)Math.Ceiling(card.ActualWidth),
                (int)Math.Ceiling(card.ActualHeight),
                96, 96, PixelFormats.Pbgra32);
            // The pixel size was rounded up with Ceiling, so a fractional width or height is not
            // cut off.
            bitmap.Render(card);
            // Freezing makes the bitmap immutable and usable across threads.
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>Asks for a destination and writes the PNG there. Returns null when cancelled.</summary>
        public static string saveImage(ShareablePerformanceReport report)
        {
            // Suggests the slugged app name, title and date with .png added, starting in the
            // user's Pictures folder.
            var dialog = new SaveFileDialog
            {
                Title = "Save your progress",
                FileName = report.fileName(appName) + ".png",
                Filter = "PNG image (*.png)|*.png",
                AddExtension = true,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
            };
            // Rendering happens only after the user confirms, so a cancelled dialog costs no
            // layout work.
            if (dialog.ShowDialog() != true) return null;

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderPng(report)));
            // File.Create overwrites any existing file at the chosen path, and the using block
            // closes the stream even if encoding throws.
            using (var stream = File.Create(dialog.FileName))
            {
                encoder.Save(stream);
            }
            return dialog.FileName;
        }

        /// <summary>
        /// Renders a new bitmap and places it on the clipboard without writing anything to disk.
        /// </summary>
        public static void copyImage(ShareablePerformanceReport report)
        {
            Clipboard.SetImage(renderPng(report));
        }

        /// <summary>Opens the printer picker and prints the card. Returns false when cancelled.</summary>
        public static bool print(ShareablePerformanceReport report)
        {
            // The dialog is shown before the card is built, so cancelling skips layout entirely.
            var dialog = new System.Windows.Controls.PrintDialog();
            if (dialog.ShowDialog() != true) return false;

            // Scale the card to fit the chosen paper, keeping its proportions.
            FrameworkElement card = buildCard(report);
            // This first measurement runs without a transform and gives the card's natural height
            // for the scale.
            card.Measure(new Size(WIDTH, double.PositiveInfinity));
            // The smaller ratio fits both dimensions. A printable area of 720 by 1000 with a card
            // 1800 high gives min(0.667, 0.556) = 0.556. The ratio exceeds 1 when the paper is
            // larger than the card, which enlarges it.
            double scale = Math.Min(
                dialog.PrintableAreaWidth / WIDTH,
                dialog.PrintableAreaHeight / card.DesiredSize.Height);

            // LayoutTransform, unlike RenderTransform, takes part in layout, so the second measure
            // and arrange work with the scaled size.
            card.LayoutTransform = new ScaleTransform(scale, scale);
            card.Measure(new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight));
            card.Arrange(new Rect(card.DesiredSize));
            card.UpdateLayout();

            // The report's file name also serves as the print job description.
            dialog.PrintVisual(card, report.fileName(appName));
            return true;
        }
    }
}
