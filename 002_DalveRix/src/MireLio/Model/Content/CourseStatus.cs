/*
 * Sets a catalogue course's server version beside the version installed on this machine, and works
 * out from the two whether a download is due.
 */
using MireLio.Util.Content;

namespace MireLio.Model.Content
{
    // One course of an exam content in the package catalogue, with its local install state.
    public class CourseStatus
    {
        public int id { get; set; }
        public int exam_content_id { get; set; }
        public string course_code { get; set; }
        public string course_title { get; set; }
        public long file_size { get; set; }
        public int topics_count { get; set; }
        public int sessions_count { get; set; }
        public int version { get; set; }
        public int installed_version { get; set; }
        public bool downloaded { get; set; }
        public bool isArchived { get; set; }

        /// <summary>
        /// An installed_version of 0 counts as older than any positive version: version 3 over
        /// installed 2 gives true, and version 2 over installed 2 gives false.
        /// </summary>
        public bool needsUpgrade => version > installed_version;

        public string fileSizeDisplay => CourseContentDownloader.formatBytes(file_size);
    }
}
