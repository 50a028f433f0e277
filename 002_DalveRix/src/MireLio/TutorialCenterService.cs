/*
 * Requests tutorial centres for a state and local area, sent as form fields along with partner and
 * version values, and wraps the returned page of centres in CentersResult.
 */
using System
.Collections
.Generic
;
using System
.Threading
.Tasks
;
using DalveRix
.Model
.http
;

namespace MireLio
.Util {
	public static class TutorialCenterService
	 {
		public static async Task<CentersResult> list(string state, string lga) {
            var request = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("state", state),
                new KeyValuePair<string, string>("lga", lga),
                new KeyValuePair<string, string>("type", ""),
                new KeyValuePair<string, string>("partner", KStrings.PARTNER_USERNAME),
                new KeyValuePair<string, string>("app_version", "2027"),
            };

            var response = await NetworkClient.post<GenericResponse<PaginatedData<Model.Center>>>(MireLio.Util.KStrings.onServer("https://app.example/api/centers/index"), request);
            // Success needs both the response flag and a non-null centre list; on failure, centers
            // is an empty list rather than null.
            return new CentersResult {
                isSuccessful = response.isSuccessful && response.data?.data != null,
                centers = response.data?.data ?? new List<Model.Center>(),
            };
        }

        /// <summary>
        /// The centers list starts out empty, so readers need no null check unless it is
        /// reassigned.
        /// </summary>
        public class CentersResult {
            public bool isSuccessful { get; set; }
            public List<Model.Center> centers { get; set; } = new List<Model.Center>();
        }
    }
}
