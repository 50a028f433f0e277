/*
 * A selectable chapter entry with an index and a title. Setting selected raises a change
 * notification through ObservableObject, so bound list items refresh.
 */
using MireLio.Util;
using System;

namespace MireLio.Model
{
	public class SummaryChapter : ObservableObject
	{
		private bool _selected;
		public SummaryChapter()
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

		public int index { get; set; }
		public string title { get; set; }

		public override string ToString()
		{
			Console.WriteLine("index = " + this.index + ", selected = " + this.selected + ", title = " + this.title);
			return base.ToString();
		}
	}
}
