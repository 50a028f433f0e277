/*
 * One past session of a course, with its question counts, instructions, passages and linked
 * course. The getters return the stored list or a new empty one, so callers never get null.
 */
using System.Collections.Generic;

namespace MireLio.Model {
    public class CourseYear {
        public string file_path;
        public string video_link;

        public int id { get; set; }

        public int course_id { get; set; }

        public string session { get; set; }

        public int questions_count;

        public int theory_questions_count;

        public string category { get; set; }

        public string general_instructions { get; set; }

        public List<Instruction> per_question_instructions { get; set; }

        public List<Passage> passages { get; set; }

        public Course course { get; set; }

        //Instructions arrays
        public List<Instruction> getInstructions() {
            // The empty fallback is not stored, so items added to it are lost.
            return this.per_question_instructions != null ? this.per_question_instructions : new List<Instruction>();
        }

        public List<Passage> getPassages() {
            return this.passages != null ? this.passages : new List<Passage>();
        }
    }
}
