/*
 * Holds a novel and its chapters for display. A chapter reports changes to selected so that a
 * bound checkbox or list stays in step; the other properties never raise change events.
 */
using System;
using System.ComponentModel;

namespace MireLio.Model
{
    public class NovelChapter : INotifyPropertyChanged
    {
        private bool _selected = false;
        #region properties
        public bool selected
        {
            get { return _selected; }
            // The event is raised on every set, even when the value does not change.
            set { _selected = value; NotifyPropertyChanged("selected"); }
        }

        public int index { get; set; }
        public string title { get; set; }
        #endregion
        #region OverideMethods
        public override string ToString()
        {
            // Writes the fields to the console as a side effect, then returns the default type
            // name rather than the title.
            Console.WriteLine("index = " + index + ", selected = " + selected + ", title = " + title);
            return base.ToString();
        }
        #endregion

        //implement Observable Property
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyname)
        {
            // With no subscribers the event is null, so this check is needed to avoid a null
            // reference.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
    }

    public class Novel
    {
        public Novel()
        {
            
        }
        #region properties
        public int id { get; set; }
        public string title { get; set; }
        #endregion
        #region OverideMethods
        public override string ToString()
        {
            // Like the chapter's ToString, this writes to the console and returns the default type
            // name.
            Console.WriteLine("id = " + id + ", title = " + title);
            return base.ToString();
        }
        #endregion
    }
}
