using System;
using System.Net.Http;

namespace Portal.Tests
{
    /// <summary>
    /// The started site (../start.sh), at $PORTAL_URL or http://127.0.0.1:8080/.
    /// </summary>
    public static class Site
    {
        public static readonly Uri Root = new Uri(Environment.GetEnvironmentVariable("PORTAL_URL") ?? "http://127.0.0.1:8080/");

        public static HttpClient Client()
        {
            return new HttpClient { BaseAddress = Root };
        }
    }
}
