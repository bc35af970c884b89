/*
 * Keeps a locked rolling buffer of the most recent HTTP responses and joins them into one
 * CRLF-separated string on request. Null responses and requests whose URI contains an ignore-list
 * entry are never stored.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Http;

namespace SYDENOR.Common.Http
{
    public static class HttpResponseHolder
    {
        /// <summary>
        /// Capacity is a const, so it already holds its value when this initializer runs, even
        /// though it is declared below.
        /// </summary>
        private static readonly Queue<HttpResponse<string>> Responses = new Queue<HttpResponse<string>>(Capacity);

        private const int Capacity = 2;
        private static readonly string[] IgnoreList = new[] {"contests/get_contests_list.do"};

        public static void HoldResponse(HttpResponse<string> response)
        {
            if (response == null || (response.Request.Uri != null && IgnoreList.Any(s => response.Request.Uri.Contains(s))))
                return;

            lock (Responses)
            {
                // When the buffer is full, the oldest response is dropped first: with Capacity 2,
                // a third response evicts the first, leaving the second and third.
                if (Responses.Count == Capacity && Responses.Count > 0)
                    Responses.Dequeue();
                Responses.Enqueue(response);
            }
        }

        public static string GetLastResponses()
        {
            string result;

            lock (Responses)
            {
                // string.Join renders each response through its ToString.
                result = string.Join("\r\n", Responses);
            }

            return result;
        }
    }
}
