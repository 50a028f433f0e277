/*
 * A faculty that departments belong to.
 */
namespace MireLio.Model.GC
{
    public class Faculty
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
