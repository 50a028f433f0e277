/*
 * Starts a challenge by writing the event's id and exam content id onto the session, then hands
 * off to StartExam with the Challenge type. An id of 0 still becomes "0".
 */
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using System.Windows;

namespace DalveRix.Action
{
    public static class StartChallengeExam
    {
        public static void run(Event challengeEvent, ExamSession examSession, FileReader fileReader, System.Action? callback)
        {
            examSession.eventCode = challengeEvent.id.ToString();
            examSession.examContentId = challengeEvent.exam_content_id;
            StartExam.run(challengeEvent, examSession, fileReader, callback, "Challenge");
        }
    }
}
