using MireLio.Util;

namespace MireLio.Model.Practice
{
    /// <summary>
    /// A checkable slice of a topic's questions: zero-based, inclusive indexes from..to. forAll marks
    /// the "select all" entry.
    /// </summary>
    public class QuestionRangeOption : ObservableObject
    {
        private bool _selected;

        public int from { get; set; }
        public int to { get; set; }
        public bool forAll { get; set; }
        public string label { get; set; }

        public bool selected
        {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }
    }
}
