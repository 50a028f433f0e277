/*
 * Another package linked from a Package, holding only its id, identifier, name and logo.
 */
namespace MireLio.Model.Content
{
    public class RelatedPackage
    {
        public int id { get; set; }
        public string identifier { get; set; }
        public string display_name { get; set; }
        public string logo { get; set; }
    }
}
