using System;
using RestSharp;

namespace ElfControl.Extensions
{
    /// <summary>
    /// RestSharp clients with the timeout (ms) each call asks for, optionally bound to a base address.
    /// </summary>
    public static class RestClientFactory
    {
        public static RestClient GetBaseClient(int timeout = 10000, string baseUrl = null)
        {
            var options = baseUrl == null ? new RestClientOptions() : new RestClientOptions(baseUrl);
            options.Timeout = TimeSpan.FromMilliseconds(timeout);
            return new RestClient(options);
        }
    }
}
