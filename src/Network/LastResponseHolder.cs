/*
 * Keeps the two most recent request/response records for debugging, dropping the oldest when a new
 * one arrives. HoldResponse skips any URI containing an IgnoreList entry and passes the rest to
 * Add, which trims and appends under _lock. GetLastResponses copies the queue under the same lock
 * and joins the records oldest first, each rendered by RequestObject.ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using SYDENOR.Common.Utils;

namespace SYDENOR.Common.Network
{
    /// <summary>
    /// Keeps a few of the latest responses that were yielded from RestClient.
    /// 
    /// This is useful for debugging purposes
    /// </summary>
    public static class LastResponseHolder
    {
        /// <summary>
        /// With two records held, a third Add removes the oldest first, so the queue never holds
        /// more than two.
        /// </summary>
        private const int Capacity = 2;
        /// <summary>
        /// Shared by every caller, so each read and write of the queue takes _lock.
        /// </summary>
        private static readonly Queue<RequestObject> _requests = new Queue<RequestObject>(Capacity);
        private static readonly object _lock = new object();

        /// <summary>
        /// A null uri matches no IgnoreList entry, so its record is still stored.
        /// </summary>
        public static void HoldResponse(string uri, IEnumerable<KeyValuePair<string, string>> formData,
            HttpStatusCode? statusCode, string message, string response, Exception ex = null)
        {


            // We should ignore the response from those urls

            if (IgnoreList.Any(s => uri != null && uri.Contains(s))) return;

            Add(new RequestObject
            {
                Uri = uri,
                FormData = formData,
                StatusCode = statusCode,
                Message = message,
                Response = response,
                Exception = ex
            });
        }

        /// <summary>
        /// Returns an empty string when nothing is held; otherwise records are separated by CRLF.
        /// </summary>
        public static string GetLastResponses()
        {
            Queue<RequestObject> requests;
            lock (_lock)
            {
                // The records are formatted outside the lock, so a slow ToString does not block
                // Add.
                requests = new Queue<RequestObject>(_requests);
            }
            return string.Join("\r\n", requests);
        }

        private static void Add(RequestObject request)
        {
            lock (_lock)
            {
                // For example, with A and B held, adding C dequeues A and leaves B then C.
                if (_requests.Count == Capacity)
                {
                    if (_requests.Count > 0) _requests.Dequeue();
                }
                _requests.Enqueue(request);
            }
        }

        private class RequestObject
        {
            public string Uri;
            public IEnumerable<KeyValuePair<string, string>> FormData;
            public HttpStatusCode? StatusCode;
            public string Message;
            public string Response;
            public Exception Exception;

            /// <summary>
            /// The Form line appears only when FormData has at least one pair; Message, Response
            /// and Exception lines appear only when set.
            /// </summary>
            public override string ToString()
            {
                var str = new StringBuilder();
                str.AppendFormat("Uri: {0}", Uri);
                str.AppendLine();
                if (FormData.Any())
                {
                    str.AppendFormat("Form: {0}", ObjectDumper.Dump(FormData));
                    str.AppendLine();
                }
                str.Append("Response ");
                // The status is written as its number, so HttpStatusCode.NotFound gives "(404)".
                if (StatusCode != null) str.AppendFormat("({0})", (int)StatusCode.Value);
                str.AppendLine(": ");
                if (!string.IsNullOrEmpty(Message)) str.AppendLine("Message: " + Message);
                if (!string.IsNullOrEmpty(Response)) str.AppendLine(Response);
                if (Exception != null) str.AppendLine("Exception --> " + Exception);
                return str.ToString();
            }
        }

        /// <summary>
        /// Entries are matched as substrings anywhere in the uri.
        /// </summary>
        private static readonly string[] IgnoreList = new[] {
            "contests/get_contests_list.do"
        };
    }
}
