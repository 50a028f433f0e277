/*
 * Shows the given classifications as clickable rows in a modal window. Clicking a row stores that
 * classification in selectedClassification and closes with a true dialog result, while Cancel
 * closes with false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MireLio.Model;

namespace DalveRix.Views.Dialogs
{
	public partial class SelectClassDialog : System.Windows.Window
	{
		public Classification selectedClassification { get; private set; }

		public SelectClassDialog(List<Classification> classes)
		{
			InitializeComponent();
			lbClasses.ItemsSource = classes;
		}

		private void ClassRow_Click(object sender, RoutedEventArgs e)
		{
			selectedClassification = (Classification)((Button)sender).Tag;
			DialogResult = true;
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
