/*
 * Fetches the challenge events for the active content package, and a paginated leaderboard for one
 * event, wrapping each in a small result type. listEvents also records the server's time when it
 * can be parsed. leaderboard numbers each returned entry with its overall rank through
 * assignLeaderboardRanks.
 */
using DalveRix.Model.http;
using MireLio.Model;
using MireLio.Util.Content;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MireLio.Util {
    public static class ChallengeEventService {
        public static async Task<EventsResult> listEvents() {
            var package = MireLio.Util.Content.ContentSyncService.getInstance().getActivePackage();
            int examContentId = MireLio.Util.Content.ContentSyncService.getInstance().getActiveExamContentId();
            // With no active package a fixed default key is sent; the package key is escaped for
            // the query string, while the product key is appended as is.
            string packageKey = package?.name ?? "utme";

            var response = await NetworkClient.get<GenericResponse<List<Event>>>(
                MireLio.Util.KStrings.onServer("https://app.example/api/offline-app/challenge/events") + "?product_key=" + ActivationLogic.getInstance().getProductKey() +
                $"&exam_content_id={examContentId}" +
                "&package=" + Uri.EscapeDataString(packageKey));

            var result = new EventsResult {
                isSuccessful = response.isSuccessful && response.data != null
            };

            if (result.isSuccessful)
                result.events = response.data;

            // A missing or unparseable time leaves serverNow at the local clock time taken when
            // the result was created.
            if (!string.IsNullOrEmpty(response.time) && DateTime.TryParse(response.time, out var parsed))
                result.serverNow = parsed;

            return result;
        }

        public static async Task<LeaderboardResult> leaderboard(int eventId, int page = 1, int perPage = 100) {
            // A page or page size below 1 is raised to 1, so a request for page 0 asks for page 1.
            page = Math.Max(1, page);
            perPage = Math.Max(1, perPage);
            var response = await NetworkClient.get<GenericResponse<PaginatedData<ChallengeLeaderboardEntry>>>(
                KStrings.urlChallengeLeaderBoard(eventId) + $"?page={page}&perPage={perPage}");
            var result = new LeaderboardResult {
                isSuccessful = response.isSuccessful && response.data != null && response.data.data != null,
                message = response.message,
                page = response.data,
            };
            if (!result.isSuccessful)
                return result;

            assignLeaderboardRanks(result.page);

            return result;
        }

        internal static void assignLeaderboardRanks(PaginatedData<ChallengeLeaderboardEntry> page) {
            if (page?.data == null)
                return;

            int currentPage = Math.Max(1, page.current_page);
            int perPage = Math.Max(1, page.per_page);
            // The server's from index is used when present; otherwise ranks count from the start
            // of the page. For example, page 3 with 20 per page and no from gives ranks 41 to 60
            // for a full page.
            int firstRank = page.from ?? ((currentPage - 1) * perPage) + 1;
            for (int i = 0; i < page.data.Count; i++)
                page.data[i].rank = firstRank + i;
        }

        public class EventsResult {
            public bool isSuccessful { get; set; }
            public List<Event> events { get; set; } = new List<Event>();
            public DateTime serverNow { get; set; } = DateTime.Now;
        }

        public class LeaderboardResult {
            public bool isSuccessful { get; set; }
            public string message { get; set; }
            public PaginatedData<ChallengeLeaderboardEntry> page { get; set; }
        }
    }
}
