/*
 * Download stages for content: queued, downloading, then downloaded.
 */
namespace MireLio.Util.Content
{
    public enum DownloadStatus
    {
        Queued,
        Downloading,
        Downloaded
    }
}
