/*
 * Holds one session (year) of a course with its instructions, passages and counts, and exposes the
 * instruction and passage lists so that a missing list reads as an empty one.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System.Collections.Generic;

namespace MireLio.Model
{
    public class CourseYear
    {
        #region properties
        public int id { get; set; }
        public int course_id { get; set; }
        public string session { get; set; }
        public string category { get; set; }
        public string general_instructions { get; set; }
        public List<Instruction> per_question_instructions { get; set; }
        public List<Passage> passages { get; set; }
        public Course course { get; set; }
        public string file_path;
        public string video_link;
        public int questions_count;
        public int theory_questions_count;
        #endregion
        #region functions
        /// <summary>
        /// Returns the stored list, or a new empty list when none is set; that empty list is not
        /// stored, so anything added to it is lost.
        /// </summary>
        public List<Instruction> getInstructions()
        {
            if (per_question_instructions != null) return per_question_instructions;
            return new List<Instruction>();
        }
        public List<Passage> getPassages()
        {
            if (passages != null) return passages;
            return new List<Passage>();
        }
        #endregion
    }
}
