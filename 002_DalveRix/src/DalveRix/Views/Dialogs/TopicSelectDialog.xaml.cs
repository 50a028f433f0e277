/*
 * Modal dialog for choosing the topics of a course, using itself as the binding source for course,
 * topicList and allTopicsSelected, each of which raises PropertyChanged when set. Each topic
 * checkbox and the select-all checkbox write into Topic.selected and then rerun
 * analyzeSelectedTopics, which sets allTopicsSelected from getNumOfSelectedTopics. OK closes with
 * DialogResult true unless no topic is selected.
 */
using MireLio.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace DalveRix.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for TopicSelectDialog.xaml
    /// </summary>
    public partial class TopicSelectDialog : Window, INotifyPropertyChanged
    {
        private Course _course;
        public Course course
        {
            get { return _course; }
            set { 
                _course = value; 
                NotifyPropertyChanged("course");
            }
        }

        private ObservableCollection<Topic> _topicList;
        public ObservableCollection<Topic> topicList
        {
            get { return _topicList; }
            set { 
                _topicList = value;
                NotifyPropertyChanged("topicList");
            }
        }

        private bool _allTopicsSelected;
        public bool allTopicsSelected
        {
            get { return _allTopicsSelected; }
            set { 
                _allTopicsSelected = value;
                NotifyPropertyChanged("allTopicsSelected");
            }
        }


        
        public TopicSelectDialog(Course course, List<Topic> topicList)
        {
            InitializeComponent();
            // The incoming list is copied into a new ObservableCollection, but the Topic objects
            // are shared, so selection changes reach the caller's topics.
            this.topicList = new ObservableCollection<Topic>(topicList);
            this.course = course;

            // allTopicsSelected is worked out before DataContext is set, so the first binding pass
            // already sees it.
            analyzeSelectedTopics();

            this.DataContext = this;
        }

        private void analyzeSelectedTopics()
        {
            if (getNumOfSelectedTopics() == -1)
            {
                this.allTopicsSelected = true;
                return;
            }

            allTopicsSelected = false;
        }

        /// <summary>
        /// Returns -1 when every topic is selected, and the count otherwise: with five topics,
        /// three checked gives 3 and five checked gives -1. An empty list also returns -1, since 0
        /// equals its Count.
        /// </summary>
        public int getNumOfSelectedTopics()
        {
            int count = 0;

            foreach (Topic topic in topicList)
            {
                if (topic.selected)
                {
                    count++;
                }
            }
            Console.WriteLine(string.Format("count = {0} topicList.Count = {1}", count, topicList.Count));
            if (count == topicList.Count)
            {
                return -1;
            }

            return count;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Only a count of 0 is refused; -1 means all topics are selected, and it passes.
            if (getNumOfSelectedTopics() == 0)
            {
                MessageBox.Show("You must select at least one topic");
                return;
            }

            DialogResult = true;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox cBox = (System.Windows.Controls.CheckBox)sender;
            Topic topic = (Topic)cBox.Tag;
            // The Topic comes from the checkbox Tag; an indeterminate state counts as unchecked.
            topic.selected = cBox.IsChecked.GetValueOrDefault();

            analyzeSelectedTopics();
        }

        private void ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
          
        }

        private void cbAllTopics_Click(object sender, RoutedEventArgs e)
        {
            var aBox = (System.Windows.Controls.CheckBox)sender;

            // An indeterminate select-all box counts as unchecked and clears every topic.
            var isChecked = aBox.IsChecked.GetValueOrDefault();

            foreach (Topic topic in topicList)
            {
                topic.selected = isChecked;
            }

            analyzeSelectedTopics();
        }
    }
}
