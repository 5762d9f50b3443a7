/*
 * Declares the JSON reply wrapper and the login request body exchanged with the server.
 */
using Newtonsoft.Json;

namespace net.models
{
    public class api_resp<T>
    {
        /// <summary>
        /// The server's "err" field; callers treat 0 as success.
        /// </summary>
        [JsonProperty("err")]
        public int id;

        [JsonProperty("msg")]
        public string msg;

        [JsonProperty("data")]
        public T data;
    }

	public class login_req
	{
		[JsonProperty("email")]
		public string email;

		[JsonProperty("password")]
		public string password;
	}
}
