/*
 * Shows one saved exam result as a clickable, keyboard- and automation-invokable row, plus an
 * upload button. ResultHistory binds a result to myExamResult, and each change of that property
 * redraws the texts through updateUI. A mouse click, Enter or Space, and the UI Automation Invoke
 * pattern all lead to openResult. openResult opens a ResultWindow unless the organiser hid
 * results. Outcomes the row can't show itself are sent up as the StatusRequested routed event.
 */
using MireLio.Model.Exam;
using MireLio.Views;
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DalveRix.UserControls.Result
{
    /// <summary>
    /// Carries the text of a status message up the element tree to whichever ancestor handles
    /// StatusRequested.
    /// </summary>
    public class StatusRequestedEventArgs : RoutedEventArgs
    {
        public string Message { get; }

        public StatusRequestedEventArgs(RoutedEvent routedEvent, object source, string message) : base(routedEvent, source)
        {
            Message = message;
        }
    }

    /// <summary>
    /// Interaction logic for ResultRow.xaml
    /// </summary>
    public partial class ResultRow : UserControl
    {
        /// <summary>
        /// Set by the list binding. OnPropertyChanged watches this property by name to trigger a
        /// redraw.
        /// </summary>
        public static readonly DependencyProperty myExamResultProperty = DependencyProperty.Register("myExamResult", typeof(DalveRix.Model.Exam.ExamResult), typeof(ResultRow));

        public DalveRix.Model.Exam.ExamResult myExamResult
        {
            get { return (DalveRix.Model.Exam.ExamResult)GetValue(myExamResultProperty); }
            set { SetValue(myExamResultProperty, value); }
        }

        /// <summary>
        /// Bubble routing lets an ancestor such as the ResultHistory page handle the event without
        /// wiring up each row.
        /// </summary>
        public static readonly RoutedEvent StatusRequestedEvent = EventManager.RegisterRoutedEvent("StatusRequested", RoutingStrategy.Bubble, typeof(EventHandler<StatusRequestedEventArgs>), typeof(ResultRow));

        public event EventHandler<StatusRequestedEventArgs> StatusRequested
        {
            add { AddHandler(StatusRequestedEvent, value); }
            remove { RemoveHandler(StatusRequestedEvent, value); }
        }

        private void raiseStatus(string message)
        {
            RaiseEvent(new StatusRequestedEventArgs(StatusRequestedEvent, this, message));
        }

        public ResultRow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the row texts, returning early before a result is bound. The subject total adds
        /// each exam's scorePercent and is rounded up, with 100 possible per exam. For example,
        /// 72.4 and 65.3 sum to 137.7, which is shown as 138/200.
        /// </summary>
        private void updateUI()
        {
            if(myExamResult == null)
            {
                return;
            }
            float subjectTotalScore = 0f;
            float subjectTotalPossibleScore = myExamResult.examsList.Count * 100;
            foreach (var item in myExamResult.examsList)
            {
                subjectTotalScore += item.scorePercent;
            }
            double subjectTotalScorePercent = Math.Ceiling(subjectTotalScore);
            if(string.IsNullOrEmpty(myExamResult.username))
            {
                // Writes the default back into the bound result, and it also keeps username[0]
                // below from failing on an empty name.
                myExamResult.username = "User";
            }
            // When the organiser hides results, every score text below is masked with asterisks,
            // while the name and first letter are still shown.
            bool resultsHidden = !myExamResult.canViewResult();
            tbScore.Text = myExamResult.username + ": " + (resultsHidden ? "Results hidden by event organiser" : $"{myExamResult.totalScore}/{myExamResult.totalNumOfQuestions}");
            tbUTMEscore.Text = ExamSession.displayLabelFor(myExamResult.activeContent) + " Score: " + (resultsHidden ? "**/**" : $"{subjectTotalScorePercent}/{subjectTotalPossibleScore}");
            tbFirstLetter.Text = myExamResult.username[0].ToString().ToUpper();

            tbTotalScore.Text = !resultsHidden ? $"{myExamResult.totalScore}" : "**";
            tbTotalNumOfQuestions.Text = !resultsHidden ? $"{myExamResult.totalNumOfQuestions}" : "**";
            // Gives screen readers one spoken label built from the texts just set, so masked
            // scores are read as masked.
            AutomationProperties.SetName(this, $"Result for {myExamResult.username}, " +
                $"{tbScore.Text}, {tbUTMEscore.Text}");
            AutomationProperties.SetHelpText(this, "Press Enter to open this result");
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // DependencyProperty.ToString returns the registered name, so this matches only
            // myExamResult changes.
            if ("myExamResult".Equals(e.Property.ToString()))
            {
                updateUI();
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            openResult();
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter and Space open the result. Marking the key handled keeps it from bubbling
            // to ancestors.
            if (e.Key != Key.Return && e.Key != Key.Space)
            {
                return;
            }
            openResult();
            e.Handled = true;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ResultRowAutomationPeer(this);
        }

        /// <summary>
        /// Automation calls do nothing on a disabled row. Otherwise openResult is queued on the
        /// Dispatcher at Input priority instead of running inside the automation call.
        /// </summary>
        internal void InvokeFromAutomation()
        {
            if (!IsEnabled)
            {
                return;
            }
            Dispatcher.BeginInvoke(DispatcherPriority.Input, (System.Action)openResult);
        }

        private void openResult()
        {
            // Hidden results never open a window. The user gets a bubbled status message instead.
            if (!myExamResult.canViewResult())
            {
                raiseStatus("Results are hidden. The event organiser has chosen not to share results.");
                return;
            }

            new ResultWindow(myExamResult).ShowResultDialog();
        }

        /// <summary>
        /// The callback switches the upload icon to a loading glyph while the upload is loading and
        /// back to the upload glyph otherwise. A failure with an empty message raises no status.
        /// </summary>
        private async void uploadResult()
        {
            var baseResponse = await new DalveRix.Action.UploadExamResult(myExamResult).run(delegate (bool isLoading) {
                iconUploadResult.Kind = isLoading ? MaterialDesignThemes.Wpf.PackIconKind.Loading : MaterialDesignThemes.Wpf.PackIconKind.FileUpload;
            });
            if (baseResponse.isSuccessful)
            {
                raiseStatus("Exam result uploaded successfully.");
            }
            else if (!string.IsNullOrEmpty(baseResponse.message))
            {
                raiseStatus(baseResponse.message);
            }
        }

        private void btnUploadResult_Click(object sender, RoutedEventArgs e)
        {
            uploadResult();
        }
    }

    /// <summary>
    /// Presents the row to UI Automation as a Button supporting Invoke, so assistive tools can
    /// activate it like a click.
    /// </summary>
    internal sealed class ResultRowAutomationPeer : FrameworkElementAutomationPeer, IInvokeProvider
    {
        private readonly ResultRow row;

        public ResultRowAutomationPeer(ResultRow owner) : base(owner)
        {
            row = owner;
        }

        protected override string GetClassNameCore()
        {
            return "Button";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Button;
        }

        /// <summary>
        /// Returns this peer for Invoke so the Invoke method below handles it. Other patterns fall
        /// back to the base peer.
        /// </summary>
        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Invoke)
            {
                return this;
            }
            return base.GetPattern(patternInterface);
        }

        public void Invoke()
        {
            row.InvokeFromAutomation();
        }
    }
}
