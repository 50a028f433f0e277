/*
 * A static, process-wide slot that holds a pending deep-link reference string, or null.
 */
namespace MireLio.Util.DeepLink
{
    public static class DeepLinkState
    {
        public static string? pendingReference;
    }
}
