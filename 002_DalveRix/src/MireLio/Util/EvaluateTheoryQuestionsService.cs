/*
 * Sends attempted essay answers for online grading and writes the returned scores and comments
 * back onto the question objects. run filters and checks the attempts, posts them, and hands the
 * reply to validateResponses. That method accepts the reply only if every returned entry is a
 * known, unique question with an in-range score and every sent question is covered. Questions are
 * updated only after the whole reply passes, so a rejected reply leaves all of them unchanged.
 */
using DalveRix.Model.http;
using MireLio.Model.Exam;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace MireLio.Util {
    public static class EvaluateTheoryQuestionsService {
        public static async Task<EvaluateTheoryQuestionsResult> run(List<TheoryQuestion> questions, Action<bool> isLoading = null) {
            // A null list, or one with no attempted questions, returns success without sending any
            // request.
            var attempted = questions?.FindAll(q => q != null && q.isAttempted) ?? new List<TheoryQuestion>();
            if (attempted.Count == 0) {
                return new EvaluateTheoryQuestionsResult {
                    isSuccessful = true,
                    message = "No questions were attempted"
                };
            }

            var request = new {
                theory_questions = attempted.ConvertAll(q => new {
                    id = q.id,
                    attempt = q.providedAnswer.Trim(),
                }),
            };
            var expectedIds = new HashSet<int>(attempted.ConvertAll(q => q.id));
            // A set smaller than the list means two attempts share an id, which would break the
            // id-keyed matching below; such input fails before any request is sent.
            if (expectedIds.Count != attempted.Count) {
                return new EvaluateTheoryQuestionsResult {
                    isSuccessful = false,
                    message = "This attempt contains duplicate questions."
                };
            }

            var response = await NetworkClient.postJson<TheoryEvaluationEnvelope>(
                MireLio.Util.KStrings.onServer("https://content.app.example/api/theory-questions/evaluate"), request, isLoading);

            // A null response passes nulls here, which then fails because there is no data.
            var validationResult = validateResponses(
                response?.success, response?.message, response?.data, expectedIds, out var validScores);
            if (!validationResult.isSuccessful)
                return validationResult;

            var attemptById = attempted.ToDictionary(q => q.id);
            foreach (var scored in validScores) {
                if (!attemptById.TryGetValue(scored.Key, out var question))
                    continue;
                question.score_percent = scored.Value.score;
                question.comment = scored.Value.comment;
            }

            return new EvaluateTheoryQuestionsResult {
                isSuccessful = true,
                message = "Questions evaluated successfully"
            };
        }

        public static EvaluateTheoryQuestionsResult validateResponses(bool? success,
                string responseMessage, List<TheoryScoreResponse> responses,
                IEnumerable<int> expectedQuestionIds,
                out Dictionary<int, TheoryScoreResponse> validScores) {
            validScores = new Dictionary<int, TheoryScoreResponse>();

            // Only an explicit false fails here; a missing success flag leaves the data to be
            // judged on its own.
            if (success == false)
                return invalidResponse(responseMessage ?? "The evaluator could not grade this attempt.");

            if (responses == null || responses.Count == 0)
                return invalidResponse(responseMessage ?? "No response found, please try again");

            // A null expected list is treated as empty, so any returned entry then counts as
            // unknown.
            var expectedIds = new HashSet<int>(expectedQuestionIds ?? System.Linq.Enumerable.Empty<int>());
            var scoresById = new Dictionary<int, TheoryScoreResponse>();
            foreach (var result in responses) {
                if (result == null || !expectedIds.Contains(result.question_id))
                    return invalidResponse("The evaluator returned an unknown question.");

                if (scoresById.ContainsKey(result.question_id))
                    return invalidResponse("The evaluator returned a duplicate question.");

                // Scores in (0, 1] are read as fractions: 0.8 becomes 80 and 1 becomes 100, while
                // 0 and values above 1 stay as given. The change is made on the response object
                // itself.
                if (result.score > 0 && result.score <= 1)
                    result.score *= 100;
                if (double.IsNaN(result.score) || double.IsInfinity(result.score) || result.score < 0 || result.score > 100)
                    return invalidResponse("The evaluator returned a score outside 0 to 100.");

                scoresById.Add(result.question_id, result);
            }

            // Entries are already known and unique, so equal counts mean every expected question
            // was scored; three sent and two returned fails here.
            if (scoresById.Count != expectedIds.Count)
                return invalidResponse("The evaluator returned an incomplete result.");

            foreach (var scoredResponse in scoresById) {
                validScores.Add(scoredResponse.Key, scoredResponse.Value);
            }

            return new EvaluateTheoryQuestionsResult {
                isSuccessful = true,
                message = "Questions evaluated successfully"
            };
        }

        private static EvaluateTheoryQuestionsResult invalidResponse(string message) {
            return new EvaluateTheoryQuestionsResult {
                isSuccessful = false,
                message = message
            };
        }

        private sealed class TheoryEvaluationEnvelope {
            [JsonProperty("success")]
            public bool? success { get; set; }
            public string message { get; set; }
            public List<TheoryScoreResponse> data { get; set; }
        }
    }
}
