/*
 * Adds no members of its own, so its clients come entirely from the base factory using the given
 * URI, timeout and API key.
 */
using System;
using System.Net.Http.Headers;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public class UnauthenticatedHttpClientFactory : HttpClientFactoryBase
    {
        public UnauthenticatedHttpClientFactory(string backendUri, TimeSpan timeout, string apiKey)
            : base(backendUri, timeout, apiKey) {}
    }
}
