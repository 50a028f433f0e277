/*
 * A university, polytechnic or college; the school finder shows it by its name.
 */
namespace MireLio.Model.GC
{
    public class TertiaryInstitution
    {
        public int id { get; set; }
        public string name { get; set; }

        public override string ToString()
        {
            return name;
        }
    }
}
