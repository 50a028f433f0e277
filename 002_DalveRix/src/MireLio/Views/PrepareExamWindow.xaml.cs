/*
 * Window for setting up an exam, with the work handed to a VMPrepareExam that receives the window
 * itself, so activeContent and the default course selection are stored before the view model is
 * built.
 */
using Dravitia.Calculator;
using MireLio.Model;
using MireLio.Views;
using DalveRix.Views;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MireLio.Views
{
    /// <summary>
    /// Interaction logic for PrepareExamWindow.xaml
    /// </summary>
    public partial class PrepareExamWindow : Window {

        public VMPrepareExam vMPrepareExam { get; set; }

        public string activeContent;
        public string[] defaultSelectedCourses;
        public PrepareExamWindow(string activeContent, string[] defaultSelectedCourses = null) {
           
            this.activeContent = activeContent;
            this.defaultSelectedCourses = defaultSelectedCourses;
            vMPrepareExam = new VMPrepareExam(this);

            // The view model exists before the controls, but init runs only after they are created
            // and its course-year converter is registered as myConverter. Closing the window calls
            // its onWindowClosed.
            InitializeComponent();
            Resources.Add("myConverter", vMPrepareExam.listCourseYearsConverter);

            vMPrepareExam.init();         
            Closed += Window_Closed;
        }

        private void Window_Closed(object sender, EventArgs e) {
            vMPrepareExam.onWindowClosed();            
        }

        
    }
}
