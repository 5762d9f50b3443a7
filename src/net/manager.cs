/*
 * Sends HTTP requests to the configured game server and turns every outcome into JSON shaped like
 * api_resp, so callers check only its id. One static HttpClient is built at startup with a handler
 * that accepts a server certificate only when it chains to a CA file in StreamingAssets. A session
 * id, once set, travels as a SESSID cookie on each request. get<T> and post<T> call the string
 * methods and deserialize their result.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using net.models;
using UnityEngine;
using System.IO;
using Debug = UnityEngine.Debug;
using HttpMessageHandler = System.Net.Http.HttpMessageHandler;

namespace net 
{
	public static class manager
	{
		public static string server_protocol = "https";
		public static string server_ip = "127.0.0.1";
		public static int    server_port = 1337;

		private static X509Certificate2 ca_cert;
		private static System.Net.Http.HttpClient client;
		private static string sessid;

		private static System.Net.Http.HttpClient create_client(){
			var handler = new HttpClientHandler () {
				AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
				UseCookies = false,
				UseProxy = false,
				ServerCertificateCustomValidationCallback = validate_certificate
			};
			var http_client = new System.Net.Http.HttpClient (handler);
			// get<T> and post<T> pass no token, so a server that never answers ends the request
			// at this timeout, as cancelled.
			http_client.Timeout = TimeSpan.FromSeconds (30);
			return http_client;
		}
		private static bool validate_certificate(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors) {
			// The platform's errors argument is not consulted; acceptance depends only on the
			// chain built below.
			if (ca_cert == null || certificate == null) {
				return false;
			}
			try{
				using(var custom = new X509Chain())
				{
					// The CA goes into ExtraStore and unknown authorities are allowed, so a chain
					// ending at the CA can build without the CA being in the system store;
					// revocation is not checked.
					custom.ChainPolicy.ExtraStore.Add (ca_cert);
					custom.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
					custom.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
					if (!custom.Build (certificate)){ return false; }
					// Accepts only when the chain's last element, its root, has the CA's
					// thumbprint, so a chain ending at any other root is refused.
					return string.Equals(custom.ChainElements [custom.ChainElements.Count - 1].Certificate.Thumbprint, ca_cert.Thumbprint, StringComparison.OrdinalIgnoreCase);
				}
			}catch (Exception ex){
				Debug.LogError ("[TLS] validation exception: " + ex.Message);
				return false;
			}
		}
		private static void create_ca(){
			string cert_path = Path.Combine(Application.streamingAssetsPath, "ssl/ca.crt");
			ca_cert = new X509Certificate2 (load_bytes (cert_path));
		}
		private static byte[] load_bytes(string path) => File.ReadAllBytes(path);
		/// <summary>
		/// SubsystemRegistration runs before the first scene loads; disposing any earlier client
		/// and certificate first lets init run again without keeping the previous ones.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		private static void init() {
			client?.Dispose (); ca_cert?.Dispose ();
			create_ca (); client = create_client (); clear_sessid ();
		}

		public static void set_protocol(string p) => server_protocol = p;
		public static void set_ip(string s) => server_ip = s;
		public static void set_port(int p) => server_port = p;

		public static void set_sessid(string s) => sessid = s;
		public static void clear_sessid() => sessid = null;

		private static HttpRequestMessage prepare(HttpMethod method, string url, CancellationToken ct) {
			var request = new HttpRequestMessage(method, format_ip () + url);
			// Without a session id the request carries no cookie.
			if (!string.IsNullOrEmpty (sessid)) {
				request.Headers.Add ("Cookie", $"SESSID={sessid}");
			}
			return request;
		}
		public static async Task<string> get(string url, CancellationToken ct = default(CancellationToken)){
			try {
				Debug.Log (url);
				using var request = prepare (HttpMethod.Get, url, ct);
				using var resp = await client.SendAsync (request, HttpCompletionOption.ResponseContentRead, ct);
				var content = await resp.Content.ReadAsStringAsync ();
				// A non-success status becomes an error object whose id is the status code, e.g.
				// 404.
				if (resp.IsSuccessStatusCode) {
					return content;
				} else {
					Debug.LogError ($"http {(int)resp.StatusCode}: {content}");
					return error_json ((int)resp.StatusCode, content);
				}
			}catch (OperationCanceledException) {
				Debug.Log ("request cancelled");
				return error_json (-1, "cancelled");
			}catch (Exception ex) {
				Debug.LogError ($"request error: {ex}");
				return error_json (1, ex.Message);
			}
		}
		public static async Task<string> post(string url, object data, CancellationToken ct = default(CancellationToken)){
			try {
				Debug.Log (url);
				// A null body is sent as an empty JSON object.
				string request_str = (data == null) ? "{}" : JsonConvert.SerializeObject (data);
				using var request = prepare (HttpMethod.Post, url, ct);
				request.Content = new StringContent (request_str, Encoding.UTF8, "application/json");
				using var resp = await client.SendAsync (request, HttpCompletionOption.ResponseContentRead, ct);
				var content = await resp.Content.ReadAsStringAsync ();
				if (resp.IsSuccessStatusCode) {
					return content;
				} else {
					Debug.LogError ($"http {(int)resp.StatusCode}: {content}");
					return error_json ((int)resp.StatusCode, content);
				}
			}catch (OperationCanceledException) {
				Debug.Log ("request cancelled");
				return error_json (-1, "cancelled");
			}catch (Exception ex) {
				Debug.LogError ($"request error: {ex}");
				return error_json (1, ex.Message);
			}
		}

		public static async Task<api_resp<T>> get<T>(string url) {
			string response = await get (url);
			return parse<T> (response);
		}
		public static async Task<api_resp<T>> post<T>(string url, object data) {
			string response = await post (url, data);
			return parse<T> (response);
		}
		// An empty response body deserializes to null, so it becomes an error object too.
		private static api_resp<T> parse<T>(string response) {
			return JsonConvert.DeserializeObject<api_resp<T>> (response) ?? new api_resp<T> { id = -1, msg = "no response from server" };
		}

		private static string error_json(int id, string message) {
			return JsonConvert.SerializeObject(new api_resp<object> {
				id = id,
				msg = message,
				data = null
			});
		}
		private static string format_ip() {
			return $"{server_protocol}://{server_ip}:{server_port}";
		}
	}
}
