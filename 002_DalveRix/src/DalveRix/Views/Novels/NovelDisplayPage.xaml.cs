/*
 * A page that shows the given string as plain text in its pageText element, set once at
 * construction.
 */
using System.Windows;
using System.Windows.Controls;
using TheArtOfDev.HtmlRenderer.WPF;

namespace DalveRix.Views.Novels
{
    /// <summary>
    /// Interaction logic for NovelDisplayPage.xaml
    /// </summary>
    public partial class NovelDisplayPage : Page
    {
        public NovelDisplayPage(string content)
        {
            InitializeComponent();
            pageText.Text = content;
        }
    }
}
