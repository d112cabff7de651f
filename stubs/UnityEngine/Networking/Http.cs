// Engine stand-in: the transport under WWW and UnityWebRequest. Real HTTP requests through HttpClient,
// honouring http_proxy (https_proxy for https, no_proxy and loopback go direct). Each request runs on a
// background task; the loop's frame start waits for the requests started before it and finishes them on
// the main thread, so a request is done one frame after it starts, whatever the wall-clock time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	/// What came back: a status, headers and body, or a network error.
	internal sealed class HttpResult
	{
		public long code;
		public string reason = "";
		public byte[] body = new byte[0];
		public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public string networkError;
	}

	internal static class Http
	{
		internal const int DefaultTimeoutSeconds = 30;

		sealed class Pending
		{
			public Task<HttpResult> task;
			public Action<HttpResult> done;
			public int timeoutSeconds;
		}

		sealed class EnvProxy : IWebProxy
		{
			readonly Uri http, https;
			readonly string[] bypass;
			public EnvProxy(Uri http, Uri https, string[] bypass) { this.http = http; this.https = https; this.bypass = bypass; }
			public ICredentials Credentials { get; set; }
			public Uri GetProxy(Uri destination) => destination.Scheme == "https" ? https : http;
			public bool IsBypassed(Uri destination)
			{
				if (GetProxy(destination) == null || destination.IsLoopback) return true;
				string host = destination.Host.ToLowerInvariant();
				foreach (string b in bypass)
				{
					if (b == "*") return true;
					string d = b.TrimStart('.');
					if (host == d || host.EndsWith("." + d)) return true;
				}
				return false;
			}
		}

		static readonly List<Pending> pending = new List<Pending>();
		static HttpClient client;
		static string clientKey;
		static bool hooked;

		static string Env(string name) => Environment.GetEnvironmentVariable(name) ?? Environment.GetEnvironmentVariable(name.ToUpperInvariant());

		static Uri ProxyUri(string value)
		{
			if (string.IsNullOrWhiteSpace(value)) return null;
			value = value.Trim();
			if (!value.Contains("://")) value = "http://" + value;
			return Uri.TryCreate(value, UriKind.Absolute, out Uri u) ? u : null;
		}

		/// A client for the proxy settings now in the environment (rebuilt when they change).
		static HttpClient Client()
		{
			string httpProxy = Env("http_proxy"), httpsProxy = Env("https_proxy"), noProxy = Env("no_proxy");
			string key = httpProxy + "|" + httpsProxy + "|" + noProxy;
			if (client != null && key == clientKey) return client;
			var handler = new HttpClientHandler { AllowAutoRedirect = true };
			Uri http = ProxyUri(httpProxy), https = ProxyUri(httpsProxy);
			if (http != null || https != null)
			{
				string[] bypass = (noProxy ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(s => s.Trim().ToLowerInvariant()).ToArray();
				handler.Proxy = new EnvProxy(http, https, bypass);
				handler.UseProxy = true;
			}
			else handler.UseProxy = false;
			client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
			clientKey = key;
			return client;
		}

		static void Hook()
		{
			if (hooked) return;
			hooked = true;
			Engine.frameStart += FinishPending;
			Engine.resetHooks += () => pending.Clear();
		}

		/// Starts a request on a background task; done runs on the main thread at a later frame start.
		internal static void Start(string method, string url, byte[] body, IDictionary<string, string> headers, int timeoutSeconds, Action<HttpResult> done)
		{
			Hook();
			HttpClient c = Client();
			int timeout = timeoutSeconds > 0 ? timeoutSeconds : DefaultTimeoutSeconds;
			var copy = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
			Task<HttpResult> task = Task.Run(() => Send(c, method, url, body, copy, timeout));
			pending.Add(new Pending { task = task, done = done, timeoutSeconds = timeout });
		}

		static async Task<HttpResult> Send(HttpClient c, string method, string url, byte[] body, Dictionary<string, string> headers, int timeout)
		{
			var result = new HttpResult();
			try
			{
				if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
				{
					result.networkError = "Cannot resolve destination host";
					return result;
				}
				using var request = new HttpRequestMessage(new HttpMethod(method), uri);
				if (body != null) request.Content = new ByteArrayContent(body);
				foreach (var h in headers)
				{
					if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
					{
						request.Content ??= new ByteArrayContent(new byte[0]);
						request.Content.Headers.Remove(h.Key);
						request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
					else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
				using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeout));
				using HttpResponseMessage response = await c.SendAsync(request, cts.Token).ConfigureAwait(false);
				result.code = (long)response.StatusCode;
				result.reason = response.ReasonPhrase ?? "";
				foreach (var h in response.Headers.Concat(response.Content.Headers))
					result.headers[h.Key] = string.Join(", ", h.Value);
				result.body = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
			}
			catch (OperationCanceledException) { result.networkError = "Request timeout"; }
			catch (HttpRequestException e) { result.networkError = e.InnerException is System.Net.Sockets.SocketException s && s.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound ? "Cannot resolve destination host" : "Cannot connect to destination host"; }
			catch (Exception e) { result.networkError = e.Message; }
			return result;
		}

		/// The frame-start hook: waits for the requests in flight and finishes them on the main thread.
		static void FinishPending()
		{
			if (pending.Count == 0) return;
			foreach (Pending p in pending.ToArray())
			{
				try { p.task.Wait(TimeSpan.FromSeconds(p.timeoutSeconds + 5)); } catch (AggregateException) { }
				if (!p.task.IsCompleted) continue;
				pending.Remove(p);
				HttpResult r = p.task.Status == TaskStatus.RanToCompletion ? p.task.Result : new HttpResult { networkError = "Unknown Error" };
				try { p.done(r); } catch (Exception e) { Engine.ReportException(e); }
			}
		}
	}
}
