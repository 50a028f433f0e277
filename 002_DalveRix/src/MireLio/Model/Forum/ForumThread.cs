/*
 * A forum discussion as the server sends it: title, opening text, who started it and its reply
 * and favourite counts.
 */
namespace MireLio.Model.Forum
{
    public class ForumThread
    {
        public int id { get; set; }
        public string title { get; set; }
        public string content { get; set; }
        public ForumUser userable { get; set; }
        public int posts_count { get; set; }
        public int favourites_count { get; set; }
    }
}
