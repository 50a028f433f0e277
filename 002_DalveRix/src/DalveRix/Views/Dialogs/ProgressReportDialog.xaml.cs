/*
 * Builds a progress report on a background task for the selected number of days and renders it as
 * tiles and text comparing the current period with the one before. A version counter lets only the
 * latest load render, so changing the period quickly can't show stale results. Loading, error and
 * empty states use asyncState and keep the report panel hidden and printing disabled. Printing
 * sends the container visual to a print dialog.
 */
using MireLio.Model;
using MireLio.Util;
using MireLio.Util.ProgressReport;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DalveRix.Views.Dialogs;

public partial class ProgressReportDialog
{
    // Tracks the latest load request, so an older in-flight load can't overwrite a newer one (e.g. if the user changes the period quickly).
    private int loadVersion;

    public ProgressReportDialog()
    {
        InitializeComponent();
        pageHeader.Title = "Progress Report";
        load();
    }

    /// <summary>
    /// Falls back to 7 days when nothing is selected or the item's Tag does not parse as an
    /// integer. Example: a Tag of "30" gives 30, and a Tag of "abc" gives 7.
    /// </summary>
    private int getSelectedPeriodDays()
    {
        var selected = periodSelector?.SelectedItem as ComboBoxItem;
        if (selected == null || !int.TryParse(selected.Tag?.ToString(), out int days)) days = 7;
        return days;
    }

    private async void load()
    {
        // The version is taken before the await. Example: load A gets 1 and load B gets 2; if A
        // finishes after B, 1 != 2 and A's result is dropped.
        int currentLoadVersion = ++loadVersion;
        int periodDays = getSelectedPeriodDays();

        // Keep the exportable/printable report surface isolated from loading/error/empty UI.
        reportPanel.Visibility = Visibility.Collapsed;
        asyncState.Visibility = Visibility.Visible;
        asyncState.show(UserControls.Shared.AsyncStateType.Loading, "Building your progress report", "Reviewing your recent study activity...");
        // Printing stays disabled until renderReport shows a full report.
        btnPrint.IsEnabled = false;

        try
        {
            // Generation runs off the UI thread. The await resumes on the UI thread, so the
            // version check and the rendering can touch controls.
            ProgressReport report = await Task.Run(() => ProgressReportGenerator.build(periodDays));
            if (currentLoadVersion != loadVersion) return;
            renderReport(report);
        }
        catch (Exception ex)
        {
            // A failure from a load that has been superseded is also dropped, so it can't replace
            // a newer report.
            if (currentLoadVersion != loadVersion) return;
            Console.WriteLine("Progress report generation failed: " + ex);
            reportPanel.Visibility = Visibility.Collapsed;
            asyncState.Visibility = Visibility.Visible;
            // The retry action calls load again, which takes a new version number.
            asyncState.show(UserControls.Shared.AsyncStateType.Error, "Unable to generate report", "Your progress report could not be generated. Your study activity is safe.", "Try again", load);
            btnPrint.IsEnabled = false;
        }
    }

    private void renderReport(ProgressReport report)
    {
        // The period text is set before the empty check, so it is filled in even when the empty
        // state is shown.
        tbPeriod.Text = $"{report.periodStart:MMM d} - {report.periodEnd:MMM d} vs the {report.periodDays} day(s) before that";
        // The empty state appears only when both periods have no attempts. Activity in just one of
        // them still renders the report.
        if (report.current.totalAttempted < 1 && report.previous.totalAttempted < 1)
        {
            reportPanel.Visibility = Visibility.Collapsed;
            asyncState.Visibility = Visibility.Visible;
            asyncState.show(UserControls.Shared.AsyncStateType.Empty, null, "Not enough practice activity yet to build a progress report - keep practicing and check back soon.");
            btnPrint.IsEnabled = false;
            return;
        }

        tileAttempted.configure("Questions attempted", report.current.totalAttempted.ToString(), (Brush)FindResource("PC_600"), MaterialDesignThemes.Wpf.PackIconKind.FormatListChecks);
        tileAccuracy.configure("Accuracy", $"{report.current.accuracyPercent:N0}%", (Brush)FindResource("AC_600"), MaterialDesignThemes.Wpf.PackIconKind.TrendingUp);

        double accuracyMovement = report.accuracyMovement;
        // Only an exact 0 counts as no change. Example: -3.6 gives "▼ 4% vs last period" in
        // OrangeRed, and 0.3 gives "▲ 0%" in green.
        tbAccuracyMovement.Text = accuracyMovement == 0
            ? "No change from last period"
            : (accuracyMovement > 0 ? $"▲ {accuracyMovement:N0}% vs last period" : $"▼ {Math.Abs(accuracyMovement):N0}% vs last period");
        tbAccuracyMovement.Foreground = accuracyMovement >= 0 ? Brushes.Green : Brushes.OrangeRed;

        // Example: 200000 ms is 3.33 minutes and shows "3 min", while 45000 ms is 0.75 minutes and
        // shows "< 1 min".
        double studyMinutes = report.current.studyTimeMs / 60000.0;
        tileStudyTime.configure("Study time", studyMinutes < 1 ? "< 1 min" : $"{studyMinutes:N0} min", (Brush)FindResource("PC_500"), MaterialDesignThemes.Wpf.PackIconKind.Clock);

        // A null course code shows the not-enough-data text for that line.
        tbStrongest.Text = report.strongestCourseCode != null
            ? $"Strongest subject: {report.strongestCourseCode} ({report.strongestCourseAccuracy:N0}%)"
            : "Strongest subject: not enough data yet";
        tbWeakest.Text = report.weakestCourseCode != null
            ? $"Weakest subject: {report.weakestCourseCode} ({report.weakestCourseAccuracy:N0}%)"
            : "Weakest subject: not enough data yet";
        // A "+" is added only for zero or positive movement, because N0 already prints the minus
        // sign. Example: 12.4 gives "+12%".
        tbMostImproved.Text = report.mostImprovedCourseCode != null
            ? $"Most improved subject: {report.mostImprovedCourseCode} ({(report.mostImprovedCourseMovement >= 0 ? "+" : "")}{report.mostImprovedCourseMovement:N0}%)"
            : "Most improved subject: not enough data yet";

        // A null topic list is treated as empty. The panel is cleared first so repeated loads
        // don't pile up entries.
        var topics = report.topicsToFocusOn ?? new List<MireLio.Model.TopicPerformance>();
        tbNoTopics.Visibility = topics.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        topicsPanel.Children.Clear();
        foreach (var topic in topics)
        {
            topicsPanel.Children.Add(new TextBlock
            {
                Text = $"- {topic.topicTitle} ({topic.accuracyPercent:N0}%)",
                Margin = new Thickness(0, 0, 0, 4)
            });
        }

        double readinessMovement = report.readinessMovement;
        // Example: a movement of 8 with a previous score of 60 gives "(up 8 points from 60% at the
        // start of this period)."
        tbReadiness.Text = $"Your readiness score is now {report.currentReadinessScore:N0}% " +
            (readinessMovement == 0 ? "(unchanged from the start of this period)."
             : readinessMovement > 0 ? $"(up {readinessMovement:N0} points from {report.previousReadinessScore:N0}% at the start of this period)."
             : $"(down {Math.Abs(readinessMovement):N0} points from {report.previousReadinessScore:N0}% at the start of this period).");

        // Only this path shows the report and enables printing.
        reportPanel.Visibility = Visibility.Visible;
        asyncState.Visibility = Visibility.Collapsed;
        btnPrint.IsEnabled = true;
    }

    private void btnPrint_Click(object sender, RoutedEventArgs e)
    {
        // Hide UI elements that shouldn't be part of the printed/saved report document.
        btnPrint.Visibility = Visibility.Collapsed;

        PrintDialog printDialog = new PrintDialog();
        // The button is restored whether the dialog is confirmed or cancelled.
        if (printDialog.ShowDialog() == true)
        {
            printDialog.PrintVisual(container, "Progress Report");
        }

        btnPrint.Visibility = Visibility.Visible;
    }

    private void periodSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Initial UI setup triggers SelectionChanged before the page tree is ready - ignore until then.
        if (!IsInitialized) return;
        // Each period change starts a new load, and the version counter discards results from
        // earlier ones.
        load();
    }
}
