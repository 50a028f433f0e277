/*
 * A server announcement with an id and message text.
 */
namespace MireLio.Model
{
    public class Announcement
    {
        public int id { get; set; }
        public string message { get; set; }
    }
}
