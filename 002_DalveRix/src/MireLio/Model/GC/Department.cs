/*
 * A department for career guidance, as in the bundled departments.json and the server's department
 * details (which add its faculty and course requirements).
 */
using System.Collections.Generic;

namespace MireLio.Model.GC
{
    public class Department
    {
        public int id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public Faculty faculty { get; set; }
        public List<DepartmentCourseRequirement> department_course_requirements { get; set; }
    }
}
