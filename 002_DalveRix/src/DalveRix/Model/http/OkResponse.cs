/*
 * An API envelope whose JSON "ok" flag maps to isSuccessful, plus a message and typed data.
 */
using Newtonsoft.Json;

namespace DalveRix.Model.http
{
    public class OkResponse<T>:IApiResponse
    {

        [JsonProperty("ok")]
        public bool isSuccessful { get; set; }
        public string message { get; set; }
        public T data { get; set; }
    }
}
