/*
 * The author of a forum thread or post (the JSON userable object).
 */
namespace MireLio.Model.Forum
{
    public class ForumUser
    {
        public string username { get; set; }
    }
}
