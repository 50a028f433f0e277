/*
 * Displays a home-screen tile with a title, background brush and icon, all bound to the control
 * itself. getIcon picks the icon from the title before InitializeComponent. The foreground brush
 * is applied straight to the SlabIcon element afterwards, because that element exists only once
 * the XAML is loaded.
 */
using MireLio;
using MireLio.Util;
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DalveRix.UserControls.Home
{
    /// <summary>
    /// Interaction logic for SlabUserControl.xaml
    /// </summary>
    public partial class SlabUserControl : UserControl
    {
        private MainWindow mainWindow;

        public string title { get; set; }
        public Brush bgBrush { get; set; }
        public PackIconKind icon { get; set; }

        public SlabUserControl(MainWindow mainWindow, string title, Brush bgBrush, Brush foregroundBrush)
        {
            this.mainWindow = mainWindow;
            this.title = title;
            this.bgBrush = bgBrush;
            this.icon = getIcon(title);
            InitializeComponent();
            this.DataContext = this; // this sets the binding and also update the view on the fly   

            SlabIcon.Foreground = foregroundBrush;
        }

        /// <summary>
        /// Compares against exact, case-sensitive title text. Several titles share OpenBook, such
        /// as "WAEC Practice" and "BECE Practice". A null title fails every comparison and falls
        /// through to the default.
        /// </summary>
        private PackIconKind getIcon(string title)
        {
            if("UTME Practice".Equals(title))
            {
                return PackIconKind.NotebookOutline;
            }
            if ("BECE Practice".Equals(title))
            {
                return PackIconKind.OpenBook;
            }
            if ("Literature Practice".Equals(title))
            {
                return PackIconKind.OpenBook;
            }
            if ("Lekki Headmaster".Equals(title))
            {
                return PackIconKind.School;
            }
            if ("WAEC Practice".Equals(title))
            {
                return PackIconKind.OpenBook;
            }          
            if ("Literature Summary".Equals(title))
            {
                return PackIconKind.BookOpenPageVariant;
            }
            if ("Subject Materials".Equals(title))
            {
                return PackIconKind.BookOpenVariant;
            }           
            if ("UTME Syllabus".Equals(title))
            {
                return PackIconKind.BookOutline;
            }
            // Default icon for any title not matched above, so an unknown or misspelled title
            // still shows an icon.
            return PackIconKind.QuestionMarkCircle;
        }
    }
}
