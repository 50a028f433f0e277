/*
 * Holds one finished attempt's identity fields and totals. generate copies each value from an
 * ExamSession, and the session's examsList is shared by reference, not copied. generate leaves id,
 * created_at and uploaded_at at their defaults. canViewResult combines IsTutorExam and showResult
 * to decide whether scores may be shown.
 */
using System.Collections.Generic;
using MireLio.Model.Exam;

namespace DalveRix.Model.Exam
{
    /// <summary>
    /// A finished exam attempt: the totals of its session and its per-course rows. Saved as one
    /// exam_results row by ExamResultRepository.
    /// </summary>
    public class ExamResult
    {
        public int id { get; set; }
        public int examContentId { get; set; }
        public string activeContent { get; set; }
        public string username { get; set; }
        public string regNo { get; set; }
        public string reference { get; set; }
        public string eventCode { get; set; }
        public string mode { get; set; }
        public string examType { get; set; }
        public bool IsTutorExam { get; set; }
        public bool showResult { get; set; }
        public int duration { get; set; }
        public int totalScore { get; set; }
        public int totalNumOfQuestions { get; set; }
        public int totalAttempted { get; set; }
        public int totalVisited { get; set; }
        public double examScore { get; set; }
        public float totalScorePercent { get; set; }
        public string created_at { get; set; }
        public string uploaded_at { get; set; }
        public List<Exams> examsList { get; set; }

        /// <summary>
        /// Stores the given list itself, so later changes to it show through this result.
        /// </summary>
        public ExamResult(string activeContent, List<Exams> examsList)
        {
            this.activeContent = activeContent;
            this.examsList = examsList;
        }

        /// <summary>
        /// Copies the session's totals as they stand; callers run processResult first.
        /// </summary>
        public static ExamResult generate(ExamSession examSession)
        {
            // Values are read at the moment of the call, so totals updated on the session
            // afterwards are not reflected here.
            return new ExamResult(examSession.activeContent, examSession.examsList)
            {
                examContentId = examSession.examContentId,
                username = examSession.username,
                regNo = examSession.regNo,
                reference = examSession.reference,
                eventCode = examSession.eventCode,
                mode = examSession.mode,
                examType = examSession.examType,
                IsTutorExam = examSession.IsTutorExam,
                showResult = examSession.showResult,
                duration = examSession.duration,
                totalScore = examSession.totalScore,
                totalNumOfQuestions = examSession.totalNumOfQuestions,
                totalAttempted = examSession.totalAttempted,
                totalVisited = examSession.totalVisited,
                examScore = examSession.examScore,
                totalScorePercent = examSession.totalScorePercent
            };
        }

        /// <summary>
        /// An event organiser's exam shows its scores only when the organiser allows it.
        /// </summary>
        public bool canViewResult()
        {
            // A non-tutor exam is always viewable. A tutor exam is viewable only when showResult
            // is true.
            return !IsTutorExam || showResult;
        }
    }
}
