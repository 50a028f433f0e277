/*
 * One reply in a forum discussion, with its author and like and dislike counts.
 */
namespace MireLio.Model.Forum
{
    public class Post
    {
        public int id { get; set; }
        public string content { get; set; }
        public ForumUser userable { get; set; }
        public int likes_count { get; set; }
        public int dislikes_count { get; set; }
    }
}
