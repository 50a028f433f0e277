/*
 * A selectable course topic that lists its objective and theory question ids, each paired with a
 * course session id, along with their counts. getTopicForId finds a topic in a list by id.
 */
using MireLio.Util;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace MireLio.Model
{
    public sealed class QuestionIdentifier
    {
        public int id { get; set; }
        public int course_session_id { get; set; }
    }

    public class Topic : ObservableObject
	{
		private bool _selected;
		public Topic()
		{
            // New topics start selected, including ones a deserializer builds through this
            // constructor.
            this.selected = true;
		}

        /// <summary>
        /// Both id lists start empty, so callers can iterate them without a null check unless the
        /// data sets them to null.
        /// </summary>
        public List<QuestionIdentifier> question_ids { get; set; } = new List<QuestionIdentifier>();

        public List<QuestionIdentifier> theory_question_ids { get; set; } = new List<QuestionIdentifier>();
		public int id { get; set; }
		public bool selected
		{
			get { return this._selected; }
			set
			{
				this._selected = value;
				NotifyPropertyChanged("selected");
			}
		}
		public int course_id { get; set; }
		public string title { get; set; }

        public string description { get; set; }

        public string content { get; set; }

        public int questions_count { get; set; }

        public int theory_questions_count { get; set; }

		public override  string ToString()
		{
			System.Console.WriteLine("id = " + this.id + ", course_id = " + this.course_id + ", title = " + this.title + ", description = " + this.description + ", content = " + this.content);
			return base.ToString();
		}

		/// <summary>
		/// A linear scan that returns the first topic with a matching id. A null list or no match
		/// returns null.
		/// </summary>
		public static Topic getTopicForId(List<Topic> topicList, int topicId)
		{
            if (topicList == null)
                return null;

			foreach (Topic topicd in topicList)
			{
				if (topicd.id == topicId)
				{
                    return topicd;
				}
			}
			return null;
		}
	}
}
