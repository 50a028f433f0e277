/*
 * The server's reply envelope: success flag and message, the payment fields (reference, the
 * checkout redirect_url and the activation_code of a confirmed payment), the server's time and the
 * announcements list that the announcements endpoint fills.
 */
using System.Collections.Generic;
using MireLio.Model;

namespace DalveRix.Model.http
{
    public class BaseResponse : IApiResponse
    {
        public BaseResponse()
        {
        }

        public BaseResponse(bool isSuccessful, string message)
        {
            this.isSuccessful = isSuccessful;
            this.message = message;
        }

        public bool isSuccessful { get; set; }
        public string message { get; set; }
        public string reference { get; set; }
        public string redirect_url { get; set; }
        public string activation_code { get; set; }
        public string time { get; set; }
        public List<Announcement> announcements { get; set; }

        public override string ToString()
        {
            return "isSuccessful = " + isSuccessful + ", message = " + message;
        }
    }

    /// <summary>
    /// A reply whose payload is typed.
    /// </summary>
    public class GenericResponse<T> : BaseResponse
    {
        public T data { get; set; }
    }
}
