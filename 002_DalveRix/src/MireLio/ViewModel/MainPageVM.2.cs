/*
 * View model for the home page: it holds four home image paths, a bindable Username defaulting to
 * "User", and a command that opens the exam preparation window.
 */
using MireLio.Commands;
using MireLio.Util;
using MireLio.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace MireLio.ViewModel
{
    public class MainPageVM : INotifyPropertyChanged
    {
        public ICommand prepareExamCommand { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public List<String> imgs { get; set; }

        public String Username
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
                // Raises change notification so bound views refresh the displayed name.
                NotifyPropertyChanged("Username");
            }
        }
        String username = "User";

        public MainPageVM()
        {
           
            this.imgs = new List<string>();
            imgs.Add("Assets/images/app_home_1.jpg");
            imgs.Add("Assets/images/app_home_2.jpg");
            imgs.Add("Assets/images/app_home_3.jpg");
            imgs.Add("Assets/images/app_home_4.jpg");

            prepareExamCommand = new GenericCommand(gotoPrepareExam, null);
        }

        private void gotoPrepareExam(object param)
        {
            // Always opens for "JAMB" content with no preselected courses; each invocation shows a
            // new window.
            PrepareExamWindow prepareExamWindow = new PrepareExamWindow("JAMB", null);
            prepareExamWindow.Show();
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
    }
}
