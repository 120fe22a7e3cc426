using System;
using System.IO;
using System.Net;

namespace Telratro.Communication
{
    internal static class WebRequestExtensions
    {
        /// <summary>
        /// Get the request stream with an optional user-specified timeout
        /// </summary>
        /// <param name="request">the request</param>
        /// <param name="millisecondsTimeout">an optional timeout in milliseconds, null to use the default request timeout</param>
        /// <returns>the stream</returns>
        /// <remarks>
        /// To test this scenario, just wrap the stream in something using a BufferedStream, so that you can add a Sleep call after the HTTP request is sent, for example:
        /// using (var s = new BufferedStream(response.GetResponseStreamWithTimeout(requestTimeout)))
        /// {
        ///     Thread.Sleep(TimeSpan.FromMilliseconds(requestTimeout * 2));
        ///     s.Read(dummy, 0, dummy.Length))
        /// }
        /// </remarks>
        public static Stream GetRequestStreamWithTimeout(this WebRequest request, int? millisecondsTimeout = null)
        {
            // The blocking wait honours the timeout even when the underlying asynchronous call
            // would otherwise wait longer; null falls back to the request's own Timeout.
            return AsyncToSyncWithTimeout(request.BeginGetRequestStream, request.EndGetRequestStream, request.Abort, millisecondsTimeout ?? request.Timeout);
        }

        /// <summary>
        /// Get the response to the request with an optional user-specified timeout
        /// </summary>
        /// <param name="request">the request</param>
        /// <param name="millisecondsTimeout">an optional timeout in milliseconds, null to use the default request timeout</param>
        /// <returns>the response</returns>
        /// <remarks>
        /// To test this scenario, just wrap the stream in something using a BufferedStream, so that you can add a Sleep call after the HTTP response is received, for example:
        /// using (var s = new BufferedStream(request.GetResponseWithTimeout(requestTimeout).GetResponseStream()))
        /// {
        ///     Thread.Sleep(TimeSpan.FromMilliseconds(requestTimeout * 2));
        ///     s.Read(dummy, 0, dummy.Length))
        /// }
        /// </remarks>
        public static WebResponse GetResponseWithTimeout(this HttpWebRequest request, int? millisecondsTimeout = null)
        {
            // Only HttpWebRequest is accepted here, while the request-stream variant takes any
            // WebRequest.
            return AsyncToSyncWithTimeout(request.BeginGetResponse, request.EndGetResponse, request.Abort, millisecondsTimeout ?? request.Timeout);
        }

        /// <summary>
        /// Turns a Begin/End pair into a blocking call that gives up after millisecondsTimeout, and
        /// then aborts the request; -1 (Timeout.Infinite) waits forever.
        /// </summary>
        private static T AsyncToSyncWithTimeout<T>(Func<AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, T> end, Action abort, int millisecondsTimeout)
        {
            // No callback or state is passed; completion is observed only through the wait handle.
            IAsyncResult iar = begin(null, null);
            if (!iar.AsyncWaitHandle.WaitOne(millisecondsTimeout))
            {
                // Aborting ends the pending operation and closes its connection; End is still
                // called to release it, and what it gives (it came just in time) is disposed.
                abort();
                try
                {
                    (end(iar) as IDisposable)?.Dispose();
                }
                catch (WebException)
                {
                }
                // Status Timeout lets callers treat this like a timeout raised by the framework
                // itself.
                throw new WebException(new TimeoutException().Message, WebExceptionStatus.Timeout);
            }
            // End rethrows any failure of the asynchronous operation on the calling thread.
            return end(iar);
        }
    }
}
