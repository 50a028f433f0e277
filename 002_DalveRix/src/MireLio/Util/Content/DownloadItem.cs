/*
 * Holds the live state of one subject in the download pipeline; the controller changes status and
 * zipStatus, and the view reads the flags derived from them.
 */
using MireLio.Model.Content;

namespace MireLio.Util.Content
{
    public class DownloadItem : ObservableObject
    {
        private DownloadStatus _status;
        private ZipStatus _zipStatus;
        private double _progress;
        private double _unzipProgress;

        public CourseStatus courseStatus { get; set; }
        public DownloadStatus status
        {
            get { return _status; }
            set => SetProperty(ref _status, value);
        }
        public ZipStatus zipStatus
        {
            get { return _zipStatus; }
            set => SetProperty(ref _zipStatus, value);
        }
        public double progress
        {
            get { return _progress; }
            set => SetProperty(ref _progress, value);
        }
        public double unzipProgress
        {
            get { return _unzipProgress; }
            set => SetProperty(ref _unzipProgress, value);
        }

        /// <summary>
        /// These flags are worked out from status and zipStatus on each read. The two enums change
        /// separately, so one item can be Downloaded and Unzipping at the same time.
        /// </summary>
        public bool isDownloading => status == DownloadStatus.Downloading;
        public bool isDownloaded => status == DownloadStatus.Downloaded;
        public bool isQueued => status == DownloadStatus.Queued;
        public bool isUnzipping => zipStatus == ZipStatus.Unzipping;
        public bool isUnzipped => zipStatus == ZipStatus.Unzipped;
    }
}
