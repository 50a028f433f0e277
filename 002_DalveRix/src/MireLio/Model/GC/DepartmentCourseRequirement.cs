/*
 * One subject a department requires, for "UTME" or "SSCE".
 */
namespace MireLio.Model.GC
{
    public class DepartmentCourseRequirement
    {
        public string type { get; set; }
        public Course course { get; set; }
    }
}
