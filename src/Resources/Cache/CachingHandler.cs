/*
 * HTTP handler that answers from CacheManager, keyed by a hash of the absolute URI, and merges
 * concurrent requests for the same hash. The first miss registers a list in the static WaitersMap
 * and runs LoadAndStore. Requests arriving while that list exists get a TaskCompletionSource in it
 * instead of sending. On success the body is stored, and every caller gets a response over its own
 * cache stream. On failure or cancellation all waiters get the same exception or cancellation.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Core.Cache;
using SYDENOR.Common.Logging;
using XLog;

namespace SYDENOR.Common.Resources.Cache
{
    public class CachingHandler : DelegatingHandler
    {
        private static readonly Logger Log = LogManager.Default.GetLogger("CachingHandler");

        private readonly CacheManager _cacheManager;
        private readonly bool _forceReload;
        /// <summary>
        /// Static, so merging spans all handler instances. A key is present only while a load for
        /// that hash is running, and the dictionary itself is the lock.
        /// </summary>
        private static readonly Dictionary<string, List<TaskCompletionSource<HttpResponseMessage>>> WaitersMap =
            new Dictionary<string, List<TaskCompletionSource<HttpResponseMessage>>>();

        public CachingHandler(CacheManager cacheManager, bool forceReload = false)
        {
            _cacheManager = cacheManager;
            _forceReload = forceReload;
        }

        /// <summary>
        /// The in-flight check runs before the cache lookup and again afterwards under the lock,
        /// because another request may register the hash between the two locks.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var hash = _cacheManager.CreateHash(request.RequestUri.AbsoluteUri);
            Log.Trace("Req {0} has {1} hash", request.RequestUri, hash);

            lock (WaitersMap)
            {
                List<TaskCompletionSource<HttpResponseMessage>> waiters;
                // Joins a running load instead of reading a partly written cache entry.
                if (WaitersMap.TryGetValue(hash, out waiters))
                {
                    var waiter = new TaskCompletionSource<HttpResponseMessage>();
                    waiters.Add(waiter);
                    return waiter.Task;
                }
            }
            // With forceReload the cache is never read, but LoadAndStore still writes the fresh
            // body.
            if (!_forceReload)
            {
                //is response cached
                var stream = _cacheManager.Open(hash);
                // A null stream counts as a miss and falls through to a network request.
                if (stream != null)
                {
                    return Task.FromResult(CreateHttpResponseFromStream(request, stream));
                }
            }
            //perform a regular request...

            lock (WaitersMap)
            {
                List<TaskCompletionSource<HttpResponseMessage>> waiters;
                // Only the request that adds the key sends; any other request that got this far
                // becomes a waiter.
                if (!WaitersMap.TryGetValue(hash, out waiters))
                {
                    waiters = new List<TaskCompletionSource<HttpResponseMessage>>();
                    WaitersMap[hash] = waiters;
                    //store in cache and return it
                    return LoadAndStore(hash, request, cancellationToken);
                }
                var waiter = new TaskCompletionSource<HttpResponseMessage>();
                waiters.Add(waiter);
                return waiter.Task;
            }
        }

        /// <summary>
        /// A cache hit gets a synthetic 200 OK over HTTP/1.1. ContentLength is read from
        /// stream.Length, so the stream must report its length.
        /// </summary>
        private static HttpResponseMessage CreateHttpResponseFromStream(HttpRequestMessage request, System.IO.Stream stream)
        {
            return new HttpResponseMessage
                   {
                       Content = new StreamContent(stream) { Headers = { ContentLength = stream.Length } },
                       ReasonPhrase = "OK",
                       RequestMessage = request,
                       StatusCode = HttpStatusCode.OK,
                       Version = new Version(1, 1),
                   };
        }

        /// <summary>
        /// Status, reason, version and request come from the network response, but the body comes
        /// from the cache stream and the original headers are not copied.
        /// </summary>
        private static HttpResponseMessage CreateHttpResponseFromStream(HttpResponseMessage response, System.IO.Stream stream)
        {
            return new HttpResponseMessage
                   {
                       Content = new StreamContent(stream) { Headers = { ContentLength = stream.Length } },
                       ReasonPhrase = response.ReasonPhrase,
                       RequestMessage = response.RequestMessage,
                       StatusCode = response.StatusCode,
                       Version = response.Version,
                   };
        }

        private async Task<HttpResponseMessage> LoadAndStore(
            string hash,
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            try
            {
                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                // A non-success status throws here, so nothing is stored and the waiters receive
                // that exception.
                response.EnsureSuccessStatusCode();

                // The body must be stored before any waiter or the caller opens the hash.
                await _cacheManager.Store(response.Content, hash);
                
                // Waiters are completed before the caller's own response is built.
                SetResultForWaitingTasks(hash, response);
                var cachedStream = _cacheManager.Open(hash);
                return CreateHttpResponseFromStream(response, cachedStream);
            }
            catch (OperationCanceledException)
            {
                // Handled separately so waiters end as canceled, not faulted.
                SetCanceledForWaitingTasks(hash);
                throw;
            }
            catch (Exception ex)
            {
                SetExceptionForWaitingTasks(hash, ex);
                throw;
            }
        }

        private void SetResultForWaitingTasks(string hash, HttpResponseMessage result)
        {
            var tasks = GetWaitingTaskCompletionSources(hash);
            if (tasks != null)
            {
                foreach (var waiter in tasks)
                {
                    // Each waiter opens its own stream so readers never share a position.
                    var cachedStream = _cacheManager.Open(hash);
                    waiter.SetResult(CreateHttpResponseFromStream(result, cachedStream));
                }
            }
        }

        private void SetExceptionForWaitingTasks(string hash, Exception exception)
        {
            var tasks = GetWaitingTaskCompletionSources(hash);
            if (tasks != null)
            {
                foreach (var waiter in tasks)
                {
                    waiter.SetException(exception);
                }
            }
        }

        private void SetCanceledForWaitingTasks(string hash)
        {
            var tasks = GetWaitingTaskCompletionSources(hash);
            if (tasks != null)
            {
                foreach (var waiter in tasks)
                {
                    waiter.SetCanceled();
                }
            }
        }

        /// <summary>
        /// Removing the key ends the merge, so later requests hit the cache or start a new load.
        /// Returns null when no list exists.
        /// </summary>
        private List<TaskCompletionSource<HttpResponseMessage>> GetWaitingTaskCompletionSources(string hash)
        {
            lock (WaitersMap)
            {
                List<TaskCompletionSource<HttpResponseMessage>> waiters;
                if (WaitersMap.TryGetValue(hash, out waiters))
                {
                    WaitersMap.Remove(hash);
                }

                return waiters;
            }
        }
    }
}
