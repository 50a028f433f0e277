/*
 * Wraps forum HTTP calls for listing threads and a thread's posts, creating threads and posts, and
 * favouriting, liking and disliking. Every write starts from baseParams, adds its own form fields
 * and posts them. Creation calls also read the active profile's server id, and thread creation
 * adds the active exam content id. List calls yield empty lists when the reply failed or lacked
 * nested data.
 */
using DalveRix.Model.http;
using MireLio.Model;
using MireLio.Model.Forum;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MireLio.Util
{
    public static class ForumService
    {
        public const string NOT_REGISTERED_MESSAGE = "This action requires the registered base profile on this device.";

        /// <summary>
        /// Returns a new list on each call, so callers can append their own fields without
        /// affecting other requests.
        /// </summary>
        private static List<KeyValuePair<string, string>> baseParams()
        {
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("partner", KStrings.PARTNER_USERNAME),
                new KeyValuePair<string, string>("app_version", "2027")
            };
        }

        public static async Task<ListResult<ForumThread>> listThreads()
        {
            var response = await NetworkClient.get<GenericResponse<PaginatedData<ForumThread>>>(MireLio.Util.KStrings.onServer("https://community.example/forum/api/threads"), null);
            return new ListResult<ForumThread>
            {
                isSuccessful = response.isSuccessful && response.data?.data != null,
                items = response.data?.data ?? new List<ForumThread>()
            };
        }

        public static async Task<GenericResponse<ForumThread>> createThread(string title, string content)
        {
            // The profile's serverId is sent as the author, with userable_type marking it as an
            // app user.
            UserProfile profile = Users.ActiveUserService.getInstance().getActiveProfile();
            var parameters = baseParams();
            parameters.Add(new KeyValuePair<string, string>("userable_id", profile.serverId.ToString()));
            parameters.Add(new KeyValuePair<string, string>("userable_type", "app-user"));
            parameters.Add(new KeyValuePair<string, string>("title", title));
            parameters.Add(new KeyValuePair<string, string>("content", content));
            // Ties the new thread to whichever exam content is active when the call runs.
            parameters.Add(new KeyValuePair<string, string>("exam_content_id", Content.ContentSyncService.getInstance().getActiveExamContentId().ToString()));
            return await NetworkClient.post<GenericResponse<ForumThread>>(MireLio.Util.KStrings.onServer("https://community.example/forum/api/threads/store"), parameters, null);
        }

        public static async Task<List<Post>> listPosts(int threadId)
        {
            var response = await NetworkClient.get<GenericResponse<PaginatedData<Post>>>(KStrings.urlForumListPosts(threadId), null);
            // A failure gives an empty list, which callers cannot tell apart from a thread with no
            // posts.
            if (response.isSuccessful && response.data?.data != null)
                return response.data.data;
            return new List<Post>();
        }

        public static async Task<GenericResponse<Post>> createPost(int threadId, string content)
        {
            UserProfile profile = Users.ActiveUserService.getInstance().getActiveProfile();
            var parameters = baseParams();
            parameters.Add(new KeyValuePair<string, string>("content", content));
            parameters.Add(new KeyValuePair<string, string>("userable_id", profile.serverId.ToString()));
            parameters.Add(new KeyValuePair<string, string>("userable_type", "app-user"));
            return await NetworkClient.post<GenericResponse<Post>>(KStrings.urlForumCreatePost(threadId), parameters, null);
        }

        public static async Task<GenericResponse<ForumThread>> favouriteThread(int threadId)
        {
            // Favourite, like and dislike send only the base fields; the target id travels in the
            // URL.
            return await NetworkClient.post<GenericResponse<ForumThread>>(KStrings.urlForumFavouriteThread(threadId), baseParams(), null);
        }

        public static async Task<GenericResponse<Post>> likePost(int postId)
        {
            return await NetworkClient.post<GenericResponse<Post>>(KStrings.urlForumLikePost(postId), baseParams(), null);
        }

        public static async Task<GenericResponse<Post>> dislikePost(int postId)
        {
            return await NetworkClient.post<GenericResponse<Post>>(KStrings.urlForumDislikePost(postId), baseParams(), null);
        }

        public static bool canWrite()
        {
            // The answer comes entirely from AppUserRegistrationService.
            return Users.AppUserRegistrationService.canActAsServerUser();
        }

        public class ListResult<T>
        {
            public bool isSuccessful { get; set; }

            public List<T> items { get; set; } = new List<T>();
        }
    }
}
