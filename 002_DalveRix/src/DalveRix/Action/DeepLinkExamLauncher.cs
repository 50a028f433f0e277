/*
 * Opens an exam from a shared reference. It fetches a launch configuration, checks that the exam
 * content belongs to the active package, and maps each requested course to locally installed
 * content. It then asks the user to confirm, and builds an Event and an ExamSession for StartExam.
 * Failures show a message box and end the call before anything starts, and any exception inside
 * the try is caught and its message shown.
 */
using DalveRix.Model.http;
using DalveRix.Views.Pages;
using MireLio.Model;
using MireLio.Model.Content;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.Content;
using MireLio.Util.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DalveRix.Action
{
    public static class DeepLinkExamLauncher
    {
        public static async Task run(string? reference)
        {
            if (string.IsNullOrWhiteSpace(reference)) return;
            // Only one exam may run at a time, and this check comes before any network call.
            if (Helpers.IsPageOpen<ExamPage>())
            {
                MessageBox.Show("There's an ongoing exam, you need to complete it before starting a new one");
                return;
            }

            try
            {
                GenericResponse<ExamLaunchConfiguration> response = await NetworkClient.get<GenericResponse<ExamLaunchConfiguration>>(KStrings.urlExamLaunch(reference!));
                if (!response.isSuccessful || response.data == null)
                {
                    MessageBox.Show(string.IsNullOrEmpty(response.message) ? "Unable to retrieve this exam. Please try again." : response.message, "Open Exam");
                    return;
                }

                ExamLaunchConfiguration launch = response.data;
                Package? activePackage = ContentSyncService.getInstance().getActivePackage(PackageService.getInstance().all());
                List<int>? allowedContentIds = activePackage?.exam_contents?.Select((ec) => ec.id).ToList();
                // When the active package lists exam contents, the launch's exam_content_id must
                // be among them; for example, ids [3, 7] reject 5. The check falls back to the
                // active exam content id only when there is no package or its list is null, so an
                // empty list rejects every exam.
                if (!(allowedContentIds?.Contains(launch.exam_content_id) ?? launch.exam_content_id == ContentSyncService.getInstance().getActiveExamContentId()))
                {
                    MessageBox.Show("This exam is not available in this app.", "Open Exam");
                    return;
                }

                FileReader fileReader = new FileReader(ExamSession.getModeFromActiveProduct());
                List<EventCourse>? eventCourses = resolveLocalCourses(fileReader, launch.courses);
                // Null means resolveLocalCourses has already shown its own message, so this
                // returns without showing another.
                if (eventCourses == null)
                {
                    return;
                }

                if (eventCourses.Count == 0)
                {
                    MessageBox.Show("This exam has no valid subjects.", "Open Exam");
                    return;
                }

                // Event and Challenge launches are flagged as event games for the session. Every
                // other type, including unknown ones, is not.
                string examType = mapExamType(launch.exam_type);
                bool isEventGame = examType == "Event" || examType == "Challenge";
                // course_session.course is non-null here because resolveLocalCourses assigns it
                // before adding each entry.
                string courseCodes = string.Join(", ", eventCourses.Select((ec) => ec.course_session.course.course_code));
                bool confirmed = DalveRix.Views.Dialogs.ConfirmDialog.show("Open Exam", $"Open exam: {courseCodes}\nDuration: {launch.duration_minutes} minute(s)\n\nStart now?", "Start", "Cancel");
                if (!confirmed) return;

                UserProfile? userProfile = ActiveUserService.getInstance().getActiveProfile();
                Event eventModel = new Event
                {
                    id = launch.id,
                    title = "Deep-linked Exam",
                    duration = launch.duration_minutes,
                    shuffle = launch.shuffle,
                    exam_content_id = launch.exam_content_id,
                    event_courses = eventCourses,
                    show_result = true,
                };
                ExamSession examSession = new ExamSession(ExamSession.getModeFromActiveProduct(), isEventGame)
                {
                    username = userProfile?.name,
                    regNo = userProfile?.regNo,
                    eventCode = launch.id > 0 ? launch.id.ToString() : null,
                };

                StartExam.run(eventModel, examSession, fileReader, null, examType);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Open Exam");
            }
        }

        /// <summary>
        /// Matches each requested course to an installed Course and its CourseYear by id, and keeps
        /// the requested question count. The first missing course or session shows a message and
        /// returns null, dropping any entries already resolved. A null request list throws, and the
        /// caller's catch handles it.
        /// </summary>
        private static List<EventCourse>? resolveLocalCourses(FileReader fileReader, List<ExamLaunchCourse> requestedCourses)
        {
            List<Course> installedCourses = fileReader.getCourses();
            List<EventCourse> resolved = new List<EventCourse>();
            foreach (ExamLaunchCourse requested in requestedCourses)
            {
                Course? course = installedCourses.FirstOrDefault((c) => c.id == requested.course_id);
                CourseYear? courseYear = course == null ? null : fileReader.readCourseYearsFile(course.id.ToString()).FirstOrDefault((cy) => cy.id == requested.course_session_id);
                if (course == null || courseYear == null)
                {
                    MessageBox.Show("This exam needs content that is not installed on this device.", "Open Exam");
                    return null;
                }

                // Attaching the course here changes the CourseYear read from disk, and lets the
                // caller read course codes from each entry.
                courseYear.course = course;
                resolved.Add(new EventCourse
                {
                    course_session = courseYear,
                    num_of_questions = requested.number_of_questions,
                });
            }
            return resolved;
        }

        /// <summary>
        /// Turns the server's type string into the names passed to StartExam, ignoring case and
        /// surrounding spaces. For example, " Event-Mock " gives "Event", while null or any
        /// unlisted value gives "Normal".
        /// </summary>
        private static string mapExamType(string? examType)
        {
            switch ((examType ?? "normal").Trim().ToLowerInvariant())
            {
                case "event-mock": return "Event";
                case "challenge": return "Challenge";
                case "topic-practice": return "TopicPractice";
                case "external": return "External";
                default: return "Normal";
            }
        }
    }
}
