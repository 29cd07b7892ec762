using System.Net;
using System.Net.Http;

namespace RalviNix.Tests
{
    /// <summary>
    /// The site started by scripts/site.sh, fetched without following redirects.
    /// </summary>
    public static class Site
    {
        /// <summary>
        /// Any cookie is sent as a raw Cookie header on this one request.
        /// </summary>
        public static HttpResponseMessage Get(string path, string cookie = null)
        {
            var handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false };
            using (var client = new HttpClient(handler))
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:8080" + path);
                if (cookie != null)
                    request.Headers.Add("Cookie", cookie);
                HttpResponseMessage response = client.SendAsync(request).Result;
                // The body is buffered before the client is disposed at the end of the using
                // block, so Body can still read it afterwards.
                response.Content.LoadIntoBufferAsync().Wait();
                return response;
            }
        }

        /// <summary>
        /// Blocks until the buffered content has been read as a string.
        /// </summary>
        public static string Body(this HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }
    }
}
