// Engine stand-in: Unity's legacy WWW and WWWForm. WWW makes a real GET request through the stand-in's
// HTTP transport (HttpClient, honouring http_proxy) and is a CustomYieldInstruction that waits until done.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		readonly List<(string name, byte[] value, string fileName, string mimeType)> fields = new List<(string, byte[], string, string)>();
		readonly string boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N");

		/// <summary>
		/// This stub has no method that adds a file, so fileName is never set and data is always
		/// URL-encoded. Unity's WWWForm has AddBinaryData, which switches the form to multipart.
		/// </summary>
		bool multipart => fields.Any(f => f.fileName != null);

		public void AddField(string fieldName, string value) => fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));

		public Dictionary<string, string> headers => new Dictionary<string, string>
		{
			["Content-Type"] = multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded"
		};

		public byte[] data
		{
			get
			{
				if (!multipart)
					return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f =>
						Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.value)))));
				var stream = new MemoryStream();
				void Write(string s) { byte[] b = Encoding.UTF8.GetBytes(s); stream.Write(b, 0, b.Length); }
				foreach (var f in fields)
				{
					Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
					if (f.fileName != null) Write("; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mimeType);
					else Write("\r\nContent-Type: text/plain; charset=\"utf-8\"");
					Write("\r\n\r\n");
					stream.Write(f.value, 0, f.value.Length);
					Write("\r\n");
				}
				Write("--" + boundary + "--\r\n");
				return stream.ToArray();
			}
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		HttpResult response;
		bool done;

		public WWW(string url)
		{
			Http.Start("GET", url, null, null, 0, r => { if (!done) { response = r; done = true; } });
		}

		public bool isDone => done;
		/// <summary>
		/// Progress here is only 0 or 1. Unity's WWW reports fractional download progress while the
		/// response arrives.
		/// </summary>
		public float progress => done ? 1f : 0f;
		public override bool keepWaiting => !done;

		/// Null when the request succeeded (or is still running).
		public string error
		{
			get
			{
				if (!done || response == null) return null;
				if (response.networkError != null) return response.networkError;
				return response.code >= 400 ? response.code + " " + response.reason : null;
			}
		}

		public byte[] bytes => done && response != null ? response.body : new byte[0];
		public string text => Encoding.UTF8.GetString(bytes);

		public Dictionary<string, string> responseHeaders
		{
			get
			{
				var h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				if (!done || response == null || response.networkError != null) return h;
				h["STATUS"] = "HTTP/1.1 " + response.code + " " + response.reason;
				foreach (var kv in response.headers) h[kv.Key.ToUpperInvariant()] = kv.Value;
				return h;
			}
		}

		public Texture2D texture
		{
			get
			{
				var tex = new Texture2D(2, 2);
				if (bytes.Length > 0) tex.LoadImage(bytes);
				return tex;
			}
		}

		/// Abandons an unfinished request; its answer is dropped.
		public void Dispose()
		{
			if (!done) { done = true; response = new HttpResult { networkError = "Request aborted" }; }
		}
	}
}
