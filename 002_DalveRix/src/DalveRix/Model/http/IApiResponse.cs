/*
 * The success flag and message shared by API response envelopes.
 */
namespace DalveRix.Model.http
{
    public interface IApiResponse
    {
        bool isSuccessful { get; set; }
        string message { get; set; }
    }
}
