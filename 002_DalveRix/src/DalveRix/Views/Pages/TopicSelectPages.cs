/*
 * Two WPF pages let the user tick topics of a course and hand the result back through a callback
 * given to the constructor. Each page binds its XAML to itself. Every checkbox click writes the
 * Topic's selected flag directly, then recomputes the selection state so the "all" flag stays in
 * step, along with the button text and enabled state on the practice page. The test page counts
 * selections with -1 meaning "all", blocks confirmation on zero and goes back after the callback.
 * The practice page narrows the topics by classification, clears their flags and confirms through
 * the navigation service.
 */
using MireLio.Model;
using MireLio.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Pages
{
    /// <summary>Topic selection page for a course.</summary>
    public partial class TopicSelectPage : Page, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Called with the page itself, so the caller can read the selected flags in topicList
        /// after confirmation.
        /// </summary>
        private readonly Action<TopicSelectPage> onSelected;

        private Course _course;
        public Course course
        {
            get => _course;
            set { _course = value; NotifyPropertyChanged(nameof(course)); }
        }

        private ObservableCollection<Topic> _topicList;
        public ObservableCollection<Topic> topicList
        {
            get => _topicList;
            set { _topicList = value; NotifyPropertyChanged(nameof(topicList)); }
        }

        private bool _allTopicsSelected;
        public bool allTopicsSelected
        {
            get => _allTopicsSelected;
            set { _allTopicsSelected = value; NotifyPropertyChanged(nameof(allTopicsSelected)); }
        }

        public TopicSelectPage(Course course, List<Topic> topicList, Action<TopicSelectPage> onSelected)
        {
            this.onSelected = onSelected;
            InitializeComponent();
            pageHeader.Title = "Select Topics";
            // The new collection holds the same Topic references as the caller's list, so setting
            // selected here also changes the caller's objects.
            this.topicList = new ObservableCollection<Topic>(topicList);
            this.course = course;
            // Runs before DataContext is set, so the first binding pass already sees the right
            // all-topics state.
            analyzeSelectedTopics();
            DataContext = this;
        }

        private void analyzeSelectedTopics()
        {
            int selected = getNumOfSelectedTopics();
            // -1 is the "every topic ticked" marker; any other count, including 0, clears the
            // flag.
            if (selected == -1) { allTopicsSelected = true; return; }
            allTopicsSelected = false;
        }

        /// <summary>
        /// Counts ticked topics and returns -1 when every topic is ticked. Example: 5 topics with 3
        /// ticked gives 3, and all 5 ticked gives -1. With an empty list, 0 equals Count, so the
        /// result is -1.
        /// </summary>
        public int getNumOfSelectedTopics()
        {
            var num = (from t in topicList where t.selected == true select t).ToList().Count;
            if (num == topicList.Count) return -1;
            return num;
        }

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyname));
        }
        #endregion

        #region Helpers
        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }
        #endregion

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // An exact 0, or an empty topic list, stops here; -1 (all ticked) passes otherwise.
            if (getNumOfSelectedTopics() == 0 || topicList.Count == 0)
            {
                showStatus("You must select at least one topic.");
                return;
            }
            // The callback runs before goBack is called.
            onSelected?.Invoke(this);
            AppNavigationService.getInstance()?.goBack();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The template binds Tag to the item itself, so the cast yields the row's Topic.
            // IsChecked is bound one way, so this handler is what writes the click back to the
            // model.
            var cb = (CheckBox)sender;
            var tag = (Topic)cb.Tag;
            tag.selected = cb.IsChecked ?? false;
            analyzeSelectedTopics();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) { }

        private void cbAllTopics_Click(object sender, RoutedEventArgs e)
        {
            var isChecked = ((CheckBox)sender).IsChecked ?? false;
            // Applies the box's new state to every topic in the current list, then recomputes the
            // all flag.
            foreach (var topic in topicList) topic.selected = isChecked;
            analyzeSelectedTopics();
        }
    }
    #region Practice

    /// <summary>Practice topic selection page, optionally filtered by classification.</summary>
    public partial class PracticeTopicSelectPage : Page, System.ComponentModel.INotifyPropertyChanged
    {
        private readonly FileReader fileReader;
        private readonly List<Topic> allTopics;
        private readonly Action<PracticeTopicSelectPage> onSelected;

        private Course _course;
        public Course course
        {
            get => _course;
            set { _course = value; NotifyPropertyChanged(nameof(course)); }
        }

        private ObservableCollection<Topic> _topicList;
        public ObservableCollection<Topic> topicList
        {
            get => _topicList;
            set { _topicList = value; NotifyPropertyChanged(nameof(topicList)); }
        }

        private bool _allTopicsSelected;
        public bool allTopicsSelected
        {
            get => _allTopicsSelected;
            set { _allTopicsSelected = value; NotifyPropertyChanged(nameof(allTopicsSelected)); }
        }

        /// <summary>
        /// Computed on each read with no backing field, which is why analyzeSelectedTopics raises
        /// notifications for it and the two properties below. Example: 1 ticked gives "Continue
        /// with 1 topic", 3 gives "Continue with 3 topics", and 0 disables the button with "Select
        /// at least one topic".
        /// </summary>
        public int selectedTopicsCount => topicList != null ? topicList.Count(t => t.selected) : 0;
        public bool canContinue => selectedTopicsCount > 0;
        public string continueText => canContinue
            ? $"Continue with {selectedTopicsCount} topic{(selectedTopicsCount == 1 ? "" : "s")}"
            : "Select at least one topic";

        public PracticeTopicSelectPage(FileReader fileReader, Course course,
            List<Topic> topicList, Classification preselectedClass, Action<PracticeTopicSelectPage> onSelected)
        {
            this.fileReader   = fileReader;
            // Kept whole so each filter starts from the full list rather than narrowing an earlier
            // result.
            this.allTopics = topicList;
            this.course   = course;
            this.onSelected   = onSelected;
            InitializeComponent();
            pageHeader.Title    = "Select Practice Topics";
            // course must not be null here, because its code is read for the subtitle.
            pageHeader.Subtitle = "Topics from " + course.course_code;
            // Set before filtering, so the topicList setter's notification reaches the bindings.
            DataContext         = this;
            applyClassFilter(preselectedClass);
        }

        private void applyClassFilter(Classification selected)
        {
            // A null classification, or one with id 0, shows all topics unfiltered.
            if (selected == null || selected.id == 0)
            {
                this.topicList = new ObservableCollection<Topic>(allTopics);
            }
            else
            {
                // Collects the topic ids linked to the classification into a set for the
                // membership test below; the order of allTopics is kept.
                var topicIds = new System.Collections.Generic.HashSet<int>(
                    fileReader.listTopicClasses(selected.id).Select(tc => tc.topic_id));
                this.topicList = new ObservableCollection<Topic>(
                    allTopics.Where(t => topicIds.Contains(t.id)));
            }
            // Only topics in the filtered view are cleared; topics outside it keep their earlier
            // flag.
            foreach (var t in this.topicList) t.selected = false;
            analyzeSelectedTopics();
        }

        private void analyzeSelectedTopics()
        {
            int selected  = getNumOfSelectedTopics();
            if (selected == -1) { allTopicsSelected = true; }
            else                  allTopicsSelected = false;
            NotifyPropertyChanged(nameof(selectedTopicsCount));
            NotifyPropertyChanged(nameof(canContinue));
            NotifyPropertyChanged(nameof(continueText));
        }

        public int getNumOfSelectedTopics()
        {
            // Uses the same -1 convention as the test page, but canContinue counts directly and
            // does not use it.
            var num = topicList.Count(t => t.selected);
            if (num == topicList.Count) return -1;
            return num;
        }

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyname) =>
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyname));
        #endregion

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Repeats the button's enabled rule, so nothing is passed on with zero topics.
            if (!canContinue) return;
            // The callback is handed to the navigation service rather than invoked here, so when
            // it runs depends on replaceSelf; if there is no instance, nothing happens.
            AppNavigationService.getInstance()?.replaceSelf(() => onSelected?.Invoke(this));
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var cb  = (CheckBox)sender;
            var tag = (Topic)cb.Tag;
            tag.selected = cb.IsChecked ?? false;
            analyzeSelectedTopics();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) { }

        private void cbAllTopics_Click(object sender, RoutedEventArgs e)
        {
            var isChecked = ((CheckBox)sender).IsChecked ?? false;
            foreach (var topic in topicList) topic.selected = isChecked;
            analyzeSelectedTopics();
        }
    }

    #endregion
}
