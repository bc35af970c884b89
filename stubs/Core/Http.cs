// Replacement for Core's HTTP helpers (Core cannot be had): client factory and a response record.
using System.Net.Http;

namespace Core.Http
{
    public class HttpClientFactory
    {
        /// <summary>One network handler shared by every handler chain; clients never dispose it.</summary>
        private static readonly HttpMessageHandler NetworkHandler = new HttpClientHandler();

        /// <summary>A new client on every call.</summary>
        public HttpClient Create()
        {
            return new HttpClient();
        }

        /// <summary>A new client whose requests pass through handler and then to the network.</summary>
        public HttpClient Create(DelegatingHandler handler)
        {
            handler.InnerHandler = NetworkHandler;
            return new HttpClient(handler, false);
        }
    }

    public class HttpRequest
    {
        public HttpRequest(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }

        public override string ToString()
        {
            return Uri;
        }
    }

    public class HttpResponse<T>
    {
        public HttpResponse(HttpRequest request, T content)
        {
            Request = request;
            Content = content;
        }

        public HttpRequest Request { get; }
        public T Content { get; }

        public override string ToString()
        {
            return $"{Request} -> {Content}";
        }
    }
}
