/*
 * Extraction stages for content: none yet, unzipping, then unzipped.
 */
namespace MireLio.Util.Content
{
    public enum ZipStatus
    {
        None,
        Unzipping,
        Unzipped
    }
}
