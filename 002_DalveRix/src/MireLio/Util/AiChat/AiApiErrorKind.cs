/*
 * Categories for failed AI chat API calls, from authentication errors to malformed responses.
 */
namespace MireLio.Util.AiChat
{
    public enum AiApiErrorKind
    {
        Authentication,
        Permission,
        Validation,
        RateLimit,
        ProviderUnavailable,
        NotFound,
        Offline,
        Server,
        MalformedResponse
    }
}
