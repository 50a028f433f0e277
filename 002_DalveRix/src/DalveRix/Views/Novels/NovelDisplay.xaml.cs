/*
 * A window that lists a novel's chapters and shows the selected one in a frame, caching one page
 * per chapter title. The constructor loads the chapter list and closes the window with a message
 * when the list is empty; otherwise it shows the first chapter. Later list selections go through
 * displayChapter, which moves the selected flag and navigates the frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TheArtOfDev.HtmlRenderer.WPF;

namespace DalveRix.Views.Novels
{
    /// <summary>
    /// Interaction logic for NovelDisplay.xaml
    /// </summary>
    public partial class NovelDisplay : Window
    {
        public List<MireLio.Model.NovelChapter> NovelChapterList;
        public MireLio.Model.Novel Novel;
        MireLio.Model.NovelChapter currentNovelChapter;
        /// <summary>
        /// Pages built so far, keyed by chapter title, so going back to a chapter reuses its page;
        /// chapters that share a title also share one page.
        /// </summary>
        Dictionary<string, NovelDisplayPage> pages = new Dictionary<string, NovelDisplayPage>();
        public NovelDisplay(MireLio.Model.Novel Novel)
        {
            this.Novel = Novel;
            NovelChapterList = getNovelChapters();
            // This check runs before InitializeComponent, so on an empty list the window closes
            // without its XAML content ever being loaded.
            if (NovelChapterList == null || NovelChapterList.Count <= 0)
            {
                MessageBox.Show("The content of this novel cannot be found.");
                this.Close();
                return;
            }
            InitializeComponent();
            this.DataContext = this;
            displayChapter(NovelChapterList[0]);
        }

        /// <summary>
        /// The flag is cleared on the previous chapter before it is set on the new one, so this
        /// window leaves it set on only one chapter at a time.
        /// </summary>
        private void displayChapter(MireLio.Model.NovelChapter currentNovelChapter)
        {
            if(this.currentNovelChapter != null)
            {
                this.currentNovelChapter.selected = false;
            }
            this.currentNovelChapter = currentNovelChapter;
            this.currentNovelChapter.selected = true;
            if (!pages.ContainsKey(this.currentNovelChapter.title))
            {
                pages.Add(this.currentNovelChapter.title, new NovelDisplayPage(getChapterContent(this.currentNovelChapter)));
            }
            novelPageFrame.Navigate(pages[this.currentNovelChapter.title]);
        }

        private string getChapterContent(MireLio.Model.NovelChapter NovelChapter)
        {
            return NovelChapter.title;
        }

        /// <summary>
        /// Builds a fixed list of seven chapters, each with index 1 and titles numbered 1 to 7.
        /// </summary>
        private List<MireLio.Model.NovelChapter> getNovelChapters()
        {
            return new List<MireLio.Model.NovelChapter>()
            {
                new MireLio.Model.NovelChapter(){
                            index = 1,
                            title = "Chapter Title 1"},
                new MireLio.Model.NovelChapter(){
                            index = 1,
                            title = "Chapter Title 2"},
                        new MireLio.Model.NovelChapter(){
                            index = 1,
                            title = "Chapter Title 3"},
                        new MireLio.Model.NovelChapter(){
                            index = 1,
                            title = "Chapter Title 4"},
                        new MireLio.Model.NovelChapter(){
                            index = 1,
                            title = "Chapter Title 5"},
                        new MireLio.Model.NovelChapter(){
                            index = 1,
                            title = "Chapter Title 6"},
                        new MireLio.Model.NovelChapter(){
                            index = 1,
                            title = "Chapter Title 7"},
            };
        }

        private void lbNovelChapterList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The sender must be the chapter ListBox and its selected item a NovelChapter, or the
            // cast throws.
            var selectedItem = sender as ListBox;
            var item = (MireLio.Model.NovelChapter)selectedItem.SelectedItem;
            displayChapter(item);
        }
    }
}
