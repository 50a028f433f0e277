/*
 * Backs the exam window. It exposes a bindable countdown string, forwards navigation and option
 * key presses for a given exam page onto the event bus, and ends the session. When the session
 * uses a timer, each tick reformats the remaining seconds and submits automatically at zero.
 * Submission processes and saves the result, switches the session to review and stops the timer.
 * It then either closes the window for a tutor exam or opens a result window.
 */
using DalveRix.Model.Exam;
using DalveRix.Util;
using DalveRix.Views.Dialogs;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Views;
using MireLio.Views.Dialogs;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MireLio.ViewModel
{
    class ExamWindowVM : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        public ExamSession examSession { get; set; }
        /// <summary>
        /// Created only when examSession.useTimer is true; every stop call checks it for null.
        /// </summary>
        Timer myTimer;

        private string countDown;
        public string CountDown
        {
            get
            {
                return countDown;
            }
            set
            {
                countDown = value;
                NotifyPropertyChanged("CountDown");
            }
        }

        ExamWindow examWindow;
        public ExamWindowVM(ExamSession examSession, ExamWindow examWindow)
        {
            this.examSession = examSession;
            this.examWindow = examWindow;
            if (examSession.useTimer)
            {
                myTimer = new Timer(timerTick);
                myTimer.start(examSession.duration);
            }
        }

        void timerTick(long timeSecs)
        {
            TimeSpan t = TimeSpan.FromSeconds(timeSecs);
            // Hours use TotalHours so durations past a day keep counting, e.g. 3725 seconds shows
            // 01:02:05.
            CountDown = string.Format("{0:D2}:{1:D2}:{2:D2}",
                            (int)t.TotalHours,
                            t.Minutes,
                            t.Seconds);
            if (timeSecs <= 0)
            {
                submitNow();
                return;
            }
        }

        /// <summary>
        /// pageIndex selects the exam within the session, and the posted event carries that Exams
        /// object.
        /// </summary>
        public void next(int pageIndex)
        {
            MyEventBus.post(new EventMessage(MyEvent.NEXT_QUESTION, examSession.examsList[pageIndex]));
        }

        public void previous(int pageIndex)
        {
            MyEventBus.post(new EventMessage(MyEvent.PREVIOUS_QUESTION, examSession.examsList[pageIndex]));
        }

        public void questionOptionKeyPressed(int pageIndex, string selectedOption)
        {
            MyEventBus.post(new EventMessage(MyEvent.QUESTION_OPTION_KEYPRESSED, examSession.examsList[pageIndex], selectedOption));
        }

        public void submit()
        {
            // Only an explicit Yes proceeds; No leaves the exam running.
            if (MessageBox.Show("Do you want to submit and end this test?", "Submit", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;

            submitNow();
        }

        private void submitNow()
        {
            // Results are processed before ExamResult.generate builds its record from this
            // session.
            examSession.processResult();
            examSession.setReview(true);
            if (myTimer != null)
            {
                myTimer.stop();
            }

            ExamResult examResult = ExamResult.generate(examSession);
            ExamResult.create(examResult);

          
            // Tutor exams close the window, show a completion message and then start an upload
            // whose callback ignores the outcome; other exams open a result window and leave this
            // one open.
            if (examSession.IsTutorExam)
            {
                examWindow.Close();
                new ExamCompletionMessage(examResult).ShowDialog();
                new DalveRix.Action.UploadExamResult(examResult).run((bool b)=> { });
            }
            else
            {
                new ResultWindow(examResult).Show();   
            }
        }
        
        public void calculator()
        {
        }

        /// <summary>
        /// Stops any timer so it cannot reach submitNow after the window is gone, then announces
        /// the closure on the bus.
        /// </summary>
        public void onWindowClosed()
        {
            if(myTimer != null)
            {
                myTimer.stop();
            }
            MyEventBus.post(new EventMessage(MyEvent.EXAM_WINDOW_CLOSED, null));
        }


        public void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
    }
}
