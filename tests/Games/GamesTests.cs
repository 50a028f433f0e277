/*
 * Checks the game logic without any UI. Covered are Maths Sprint question generation, answer
 * checking, scoring and result statistics; Speed Challenge scoring and rating; word-guess letter
 * evaluation and daily statistics; and the shipped word lists.
 */
using MireLio.Model.Games;
using MireLio.Util.Games;
using Newtonsoft.Json;
using Xunit;

public class GamesTests
{
    [Fact]
    public void SprintQuestionIsGeneratedAnsweredAndScored()
    {
        // A fixed seed gives the same question on every run.
        var question = new MathsSprintQuestionGenerator(new Random(7)).generate(MathsSprintCategory.Fractions, MathsSprintDifficulty.Medium);
        // Surrounding spaces are ignored when checking, while an empty answer is wrong.
        Assert.True(MathsSprintAnswerChecker.isCorrect(question, " " + question.correctAnswer + " "));
        Assert.False(MathsSprintAnswerChecker.isCorrect(question, ""));

        var scoring = new MathsSprintScoringService();
        int points = scoring.recordCorrect(question.category, question.difficulty, 5);
        // A correct Medium Fractions answer given after 5 seconds earns 125, written here as 75 +
        // 50.
        Assert.Equal(75 + 50, points);
        var result = new MathsSprintResult { score = scoring.score, highestStreak = scoring.highestStreak };
        result.questionResults.Add(new MathsSprintQuestionResult { question = question, wasCorrect = true, timeSpentSeconds = 5, pointsEarned = points });
        result.questionResults.Add(new MathsSprintQuestionResult { question = question, wasSkipped = true, timeSpentSeconds = 3 });
        // One correct and one skipped gives 1 of 2, or 50%. The average time is (5 + 3) / 2 = 4.
        Assert.Equal(50, result.accuracyPercent);
        Assert.Equal(4, result.averageTimeSeconds);
        // A skipped question is not counted as wrong.
        Assert.Equal(0, result.wrongCount);
        Assert.Equal("Fair", MathsSprintStatsService.ratingFor(result));
    }

    [Fact]
    public void SpeedRoundIsScored()
    {
        var mode = SpeedChallengeMode.ALL[0];
        var scoring = new SpeedChallengeScoringService();
        var result = new SpeedChallengeResult { mode = mode };
        // A correct answer in 6 seconds earns 150 in this mode.
        result.questionResults.Add(new SpeedChallengeQuestionResult { wasCorrect = true, timeSpentSeconds = 6, pointsEarned = scoring.recordCorrect(mode.averageSecondsPerQuestion, 6) });
        result.questionResults.Add(new SpeedChallengeQuestionResult { givenOption = "B", timeSpentSeconds = 10, pointsEarned = scoring.recordWrong() });
        result.questionResults.Add(new SpeedChallengeQuestionResult { wasUnanswered = true });
        Assert.Equal(150, result.questionResults[0].pointsEarned);
        // The score falls from 150 to 130, so recordWrong took 20 off the total here.
        Assert.Equal(130, scoring.score);
        // Only the answered-but-wrong entry counts as wrong, not the unanswered one.
        Assert.Equal(1, result.wrongCount);
        // (6 + 10) / 2 = 8, so the unanswered entry is left out of the average; including it would
        // give 16 / 3.
        Assert.Equal(8, result.averageTimeSeconds);
        Assert.Equal("Needs Practice", SpeedChallengeScoringService.ratingFor(result.accuracyPercent, result.averageTimeSeconds, mode.averageSecondsPerQuestion, scoring.highestStreak));
    }

    [Fact]
    public void WordGuessIsEvaluatedAndDayStatisticsKept()
    {
        // Repeated letters count against the answer's letters. In PAPAL, the third-position P is
        // correct and the other P is present. The first A is present, but the second A is absent
        // because APPLE has only one A. L is present.
        var evaluations = WordEvaluator.evaluate("APPLE", "PAPAL");
        Assert.Equal(new[] { WordLetterEvaluation.Present, WordLetterEvaluation.Present, WordLetterEvaluation.Correct, WordLetterEvaluation.Absent, WordLetterEvaluation.Present }, evaluations);

        var session = new WordGameSession { puzzleId = "daily-x", answer = "APPLE", status = WordGameStatus.Won };
        session.guesses.Add(new WordGuess { word = "PAPAL", evaluations = evaluations });
        session.guesses.Add(new WordGuess { word = "APPLE", evaluations = WordEvaluator.evaluate("APPLE", "APPLE") });
        var stats = WordGameStorageService.recordResult(session, new WordGameStatistics());
        // Recording the same session a second time leaves gamesPlayed at 1.
        WordGameStorageService.recordResult(session, stats);

        // The statistics are round-tripped through JSON so the assertions check what would be
        // stored.
        var stored = JsonConvert.DeserializeObject<WordGameStatistics>(JsonConvert.SerializeObject(stats));
        Assert.Equal(1, stored.gamesPlayed);
        Assert.Equal(1, stored.currentDailyStreak);
        // The game was won on guess 2, so the distribution is keyed by guess count.
        Assert.Equal(1, stored.guessDistribution[2]);
        Assert.Equal(DailyWordSelector.dateKey(DateTime.Now), stored.lastCompletedDailyDate);
    }

    [Fact]
    public void ShippedWordListGivesADailyFiveLetterAnswer()
    {
        string folder = Path.Combine(ShippedAssets.folder, "word_challenge");
        var answers = MireLio.Util.BundledJsonReader.read<List<string>>(folder, "answer_words.json");
        Assert.NotEmpty(answers);
        // The chosen date maps to an index below answers.Count.
        string answer = answers[DailyWordSelector.selectAnswerIndex(new DateTime(2026, 12, 25), answers.Count)];
        Assert.Matches("^[a-z]{5}$", answer);
        // Every accepted guess is also five lowercase letters.
        Assert.All(MireLio.Util.BundledJsonReader.read<List<string>>(folder, "accepted_guesses.json"), w => Assert.Matches("^[a-z]{5}$", w));
    }
}
