/*
 * One exam's names and its courses; courses starts as an empty list rather than null.
 */
using System.Collections.Generic;

namespace MireLio.Model.Content
{
    public class ExamContent
    {
        public int id { get; set; }
        public string exam_name { get; set; }
        public string fullname { get; set; }
        public List<CourseStatus> courses { get; set; } = new List<CourseStatus>();
    }
}
