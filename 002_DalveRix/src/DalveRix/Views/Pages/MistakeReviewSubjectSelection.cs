/*
 * Holds one subject row on the mistake review page. It carries the course, its due items, the
 * question-count choices and the row's selected state. isSelected and selectedQuestionCount raise
 * PropertyChanged so bound controls update when code changes them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.UserControls.PrepareExam;
using MireLio.Util;

namespace DalveRix.Views.Pages
{
    public sealed class MistakeReviewSubjectSelection : INotifyPropertyChanged
    {
        private bool _isSelected;
        private int _selectedQuestionCount;

        public Course course { get; private set; }
        public List<MistakeReviewItem> items { get; private set; }
        public ObservableCollection<int> questionCounts { get; private set; }
        /// <summary>
        /// Shown next to the title; it counts due items and includes any repeats.
        /// </summary>
        public int availableCount { get { return items.Count; } }
        public bool isSelected
        {
            get { return _isSelected; }
            set
            {
                // PropertyChanged is raised on every set, even when the value is unchanged.
                _isSelected = value;
                if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("isSelected")); }
            }
        }
        public int selectedQuestionCount
        {
            get { return _selectedQuestionCount; }
            set
            {
                _selectedQuestionCount = value;
                if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("selectedQuestionCount")); }
            }
        }

        public MistakeReviewSubjectSelection(Course course, List<MistakeReviewItem> items)
        {
            this.course = course;
            // A null item list becomes empty, so availableCount is 0.
            this.items = items ?? new List<MistakeReviewItem>();
            questionCounts = new ObservableCollection<int>(CourseUtil.getQuestionNumSelectionsList(this.items.Count));
            // The largest choice is selected by default, or 0 when the choice list is empty.
            selectedQuestionCount = questionCounts.LastOrDefault();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
