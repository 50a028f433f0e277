/*
 * Sends one saved exam result's totals to the server as form fields and, when the server accepts
 * it, stamps the local row as uploaded. isLoading is passed straight through to NetworkClient.post.
 */
using DalveRix.Model.Exam;
using DalveRix.Model.http;
using DalveRix.Util.DB;
using MireLio.Util;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace DalveRix.Action
{
    public class UploadExamResult
    {
        /// <summary>
        /// Fixed at construction; run reads the result's current values each time it is called.
        /// </summary>
        private readonly ExamResult examResult;

        public UploadExamResult(ExamResult examResult)
        {
            this.examResult = examResult;
        }

        public async Task<BaseResponse> run(System.Action<bool> isLoading)
        {
            // Null strings are sent as empty fields. The fractional scores use the invariant
            // culture, so 72.5 is sent as "72.5" in every locale.
            var data = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("exam_content_id", examResult.examContentId.ToString()),
                new KeyValuePair<string, string>("username", examResult.username ?? ""),
                new KeyValuePair<string, string>("reg_no", examResult.regNo ?? ""),
                new KeyValuePair<string, string>("reference", examResult.reference ?? ""),
                new KeyValuePair<string, string>("event_code", examResult.eventCode ?? ""),
                new KeyValuePair<string, string>("mode", examResult.mode ?? ""),
                new KeyValuePair<string, string>("exam_type", examResult.examType ?? ""),
                new KeyValuePair<string, string>("duration", examResult.duration.ToString()),
                new KeyValuePair<string, string>("total_score", examResult.totalScore.ToString()),
                new KeyValuePair<string, string>("total_num_of_questions", examResult.totalNumOfQuestions.ToString()),
                new KeyValuePair<string, string>("total_attempted", examResult.totalAttempted.ToString()),
                new KeyValuePair<string, string>("total_visited", examResult.totalVisited.ToString()),
                new KeyValuePair<string, string>("exam_score", examResult.examScore.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>("score_percent", examResult.totalScorePercent.ToString(CultureInfo.InvariantCulture))
            };
            // The response is returned as it is, whatever its outcome.
            BaseResponse response = await NetworkClient.post<BaseResponse>(KStrings.URL_UPLOAD_EXAM_RESULT, data, isLoading);
            // Only an accepted upload marks the row; a rejected one leaves the row unmarked.
            if (response.isSuccessful)
                ExamResultRepository.markAsUploaded(examResult);
            return response;
        }
    }
}
