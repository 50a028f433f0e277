/*
 * A selectable summary entry for UI binding. prepareListFromTopics turns a list of topics into an
 * observable collection of these entries, in the same order.
 */
using MireLio.Util;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Windows.Media.Media3D.Converters;

namespace MireLio.Model
{
	public class SummarySubject : ObservableObject
	{
		private bool _selected;
		public SummarySubject()
		{
		}

		public bool selected
		{
			get { return this._selected; }
			set
			{
				this._selected = value;
				NotifyPropertyChanged("selected");
			}
		}

		public int id { get; set; }
		public string title { get; set; }
		public string filename { get; set; }
		public string content { get; set; }

		public object data { get; set; }

		public override string ToString()
		{
			System.Console.WriteLine("id = " + this.id + ", title = " + this.title + ", filename = " + this.filename + ", content = " + this.content);
			return base.ToString();
		}

		public static ObservableCollection<SummarySubject> prepareListFromTopics(List<Topic> topics)
		{
			ObservableCollection<SummarySubject> summaryList = new ObservableCollection<SummarySubject>();
			foreach (Topic c in topics)
			{
				// Maps title to title, description to filename and content to content. id stays 0,
				// data stays null and selected starts false. A null list throws when enumerated.
				summaryList.Add(new SummarySubject { title = c.title, filename = c.description, content = c.content });
			}
			return summaryList;
		}
	}
}
