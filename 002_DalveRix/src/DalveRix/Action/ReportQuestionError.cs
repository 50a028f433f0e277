/*
 * Sends a user's report about a question to a server and returns the parsed BaseResponse.
 * Questions with a positive course_session_id get a short comment post to a per-question URL. All
 * others get a fuller form with course, session, question number and contact details. Missing
 * profile or exam fields are sent as empty strings, and loadingStatus is passed straight through
 * to NetworkClient.post.
 */
using DalveRix.Model.http;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.Users;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalveRix.Action
{
    public static class ReportQuestionError
    {
        public static async Task<BaseResponse> run(Exams exam, Question question, string comment, System.Action<bool>? loadingStatus = null)
        {
            UserProfile? userProfile = ActiveUserService.getInstance().getActiveProfile();
            if (question.course_session_id > 0)
            {
                // A fresh GUID is sent as the reference on each call, so two reports on the same
                // question carry different references.
                var data1 = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("comment", comment),
                    new KeyValuePair<string, string>("reference", Guid.NewGuid().ToString()),
                    new KeyValuePair<string, string>("name", userProfile?.name ?? "")
                };
                return await NetworkClient.post<BaseResponse>(KStrings.urlStoreQuestionComment(question.id), data1, loadingStatus);
            }
            // This branch is reached only when course_session_id is 0 or negative, so that value
            // is sent as it is, for example "0".
            List<KeyValuePair<string, string>> data = new List<KeyValuePair<string, string>>
            {

                new KeyValuePair<string, string>("vendor", ""),
                new KeyValuePair<string, string>("course_name", exam?.course?.course_code ?? ""),
                new KeyValuePair<string, string>("session", exam?.courseYear?.session ?? ""),
                new KeyValuePair<string, string>("course_session_id", question.course_session_id.ToString()),
                new KeyValuePair<string, string>("question_no", question.question_no.ToString()),
                new KeyValuePair<string, string>("comment", comment),
                new KeyValuePair<string, string>("phone", userProfile?.phone ?? ""),
                new KeyValuePair<string, string>("email", userProfile?.email ?? ""),
                new KeyValuePair<string, string>("question_id", question.id.ToString()),
            };
            return await NetworkClient.post<BaseResponse>(MireLio.Util.KStrings.onServer("https://reports.example/api/report-error"), data, loadingStatus);
        }
    }
}
