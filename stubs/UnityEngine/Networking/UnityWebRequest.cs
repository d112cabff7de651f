// Engine stand-in: UnityEngine.Networking's UnityWebRequest, its async operation and download handlers.
// Real HTTP through Http (HttpClient, honouring http_proxy); done one frame after SendWebRequest.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		internal byte[] bytes = new byte[0];
		public bool isDone { get; internal set; }
		public byte[] data => bytes;
		public string text => Encoding.UTF8.GetString(bytes);
		public void Dispose() { }
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler { }

	public sealed class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
		byte[] uploadData;
		UnityWebRequestAsyncOperation operation;

		public string url { get; set; }
		public string method { get; set; }
		public int timeout { get; set; }
		/// <summary>
		/// This stub stores chunkedTransfer and useHttpContinue but never passes them to
		/// Http.Start, so they do not change the request. In Unity, useHttpContinue controls the
		/// Expect: 100-continue header.
		/// </summary>
		public bool chunkedTransfer { get; set; }
		public bool useHttpContinue { get; set; } = true;
		public DownloadHandler downloadHandler { get; set; }
		public bool isDone { get; private set; }
		public Result result { get; private set; } = Result.InProgress;
		public long responseCode { get; private set; }
		public string error { get; private set; }

		internal UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public static UnityWebRequest Get(string uri) =>
			new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			var request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
			request.uploadData = formData.data;
			foreach (var h in formData.headers) request.requestHeaders[h.Key] = h.Value;
			return request;
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			// A second call here hands back the same operation without sending again. Unity throws
			// an InvalidOperationException when a request that was already sent is sent again.
			if (operation != null) return operation;
			operation = new UnityWebRequestAsyncOperation { webRequest = this };
			Http.Start(method, url, uploadData != null && uploadData.Length > 0 ? uploadData : null, requestHeaders, timeout, Finish);
			return operation;
		}

		void Finish(HttpResult r)
		{
			if (isDone) return;
			responseCode = r.code;
			if (r.networkError != null) { result = Result.ConnectionError; error = r.networkError; }
			else if (r.code >= 400) { result = Result.ProtocolError; error = "HTTP/1.1 " + r.code + " " + r.reason; }
			else result = Result.Success;
			if (downloadHandler != null) { downloadHandler.bytes = r.body; downloadHandler.isDone = true; }
			isDone = true;
			operation.Finish();
		}

		/// Frees the request; an unfinished one is abandoned and reads as aborted.
		public void Dispose()
		{
			if (operation != null && !isDone) { isDone = true; result = Result.ConnectionError; error = "Request aborted"; operation.Finish(); }
		}
	}
}
