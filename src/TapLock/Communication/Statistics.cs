/*
 * Sends fire-and-forget HTTP GET requests for usage statistics. The string overload turns its
 * argument into an absolute Uri. Requests are skipped when no network is available. The response
 * is closed unread, and any failure is swallowed.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace TapLock.Communication
{
	public class Statistics
	{
	    private const string USER_AGENT = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0; TapLock 1.0)";

	    private static bool IsNetworkAvailable
	    {
	        get { return NetworkInterface.GetIsNetworkAvailable(); }
	    }

		public static void FireAndForget(string url)
		{
			// An empty, relative or malformed string makes the Uri constructor throw, and nothing
			// here catches it.
			FireAndForget(new Uri(url, UriKind.Absolute));
		}

		public static void FireAndForget(Uri url)
		{
			// no network? forget about it
            if (!IsNetworkAvailable)
				return;

			var req = WebRequest.CreateHttp(url);
            req.UserAgent = USER_AGENT;
			// With redirects turned off, a redirect response ends the request instead of being
			// followed.
			req.AllowAutoRedirect = false;
			req.Method = "GET";

			// The request object rides along as the async state, so OnComplete can end it.
			req.BeginGetResponse(OnComplete, req);
		}

		private static void OnComplete(IAsyncResult ar)
		{
			var req = ar.AsyncState as HttpWebRequest;
			if (req == null)
				return;

			// EndGetResponse throws on network errors and error status codes; the empty catch
			// discards them.
			try { req.EndGetResponse(ar).Close(); } catch { ; }
		}
    }
}
