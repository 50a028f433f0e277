/*
 * A course record with code, title, description and counts, plus selected and weakSubject flags.
 * ToString writes the main fields to the console and returns the default type name.
 */
using System;
using System.Collections.Generic;

namespace MireLio.Model
{
    public class Course
    {
        public int id { get; set; }
        public string course_code { get; set; }
        public string course_title { get; set; }
        public string description { get; set; }
        /// <summary>
        /// These are plain fields rather than properties, so WPF data binding does not see them.
        /// </summary>
        public string syllabus;
        public int topics_count;
        public int sessions_count;
        public bool selected { get; set; }
        public bool weakSubject { get; set; }
        public List<string> dummy { get; set; }

        public override string ToString()
        {
            Console.WriteLine("id = " + id + ", course_code = " + course_code + ", course_title = " + course_title + ", description = " + description);
            return base.ToString();
        }
    }
}
