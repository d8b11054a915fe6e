// Stand-in for the BestHTTP add-on: HTTPRequest, HTTPResponse, HTTPMethods,
// OnRequestFinishedDelegate and the HTTPManager.Proxy setting, sending over HttpClient. The callback runs on the main thread, from the
// frame loop or from the request's own MoveNext when a coroutine waits on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace BestHTTP
{
	public enum HTTPMethods { Get, Post, Put }

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPProxy
	{
		public Uri Address { get; }

		public HTTPProxy(Uri address)
		{
			Address = address;
		}
	}

	public static class HTTPManager
	{
		// When set, requests go through this proxy; the engine host's reset clears it.
		public static HTTPProxy Proxy { get; set; }

		static HTTPManager()
		{
			UnityEngine.EngineHost.Resetting += () => Proxy = null;
		}
	}

	public class HTTPResponse
	{
		public int StatusCode { get; internal set; }
	}

	public class HTTPRequest : IEnumerator
	{
		static readonly HttpClient client = new HttpClient();

		readonly Uri uri;
		readonly HTTPMethods method;
		readonly OnRequestFinishedDelegate callback;
		readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
		List<(string field, byte[] content, string fileName, string mimeType)> binaryData;
		Task<HTTPResponse> task;
		bool finished;

		public byte[] RawData { get; set; }

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }

		public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
		{
			this.uri = uri;
			this.method = method;
			this.callback = callback;
		}

		public void SetHeader(string name, string value)
		{
			headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
			headers.Add(new KeyValuePair<string, string>(name, value));
		}

		// Any binary data turns the body into multipart/form-data, one part per call.
		public void AddBinaryData(string fieldName, byte[] content, string fileName, string mimeType)
		{
			if (binaryData == null) binaryData = new List<(string, byte[], string, string)>();
			binaryData.Add((fieldName, content, fileName, mimeType));
		}

		// Starts the request once; later calls (and a coroutine's MoveNext) do not send it again.
		public HTTPRequest Send()
		{
			if (task == null)
			{
				task = Run();
				AddonFrameLoop.Add(Poll);
			}
			return this;
		}

		async Task<HTTPResponse> Run()
		{
			try
			{
				var message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri);
				if (binaryData != null)
				{
					var form = new MultipartFormDataContent();
					foreach (var part in binaryData)
					{
						var content = new ByteArrayContent(part.content);
						content.Headers.ContentType = MediaTypeHeaderValue.Parse(part.mimeType);
						content.Headers.TryAddWithoutValidation("Content-Disposition",
							"form-data; name=\"" + part.field + "\"; filename=\"" + part.fileName + "\"");
						form.Add(content);
					}
					message.Content = form;
				}
				else if (RawData != null)
				{
					message.Content = new ByteArrayContent(RawData);
				}
				foreach (var h in headers)
				{
					if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
						message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
				using (HttpClient proxied = HTTPManager.Proxy == null ? null
					: new HttpClient(new HttpClientHandler { Proxy = new WebProxy(HTTPManager.Proxy.Address), UseProxy = true }))
				using (HttpResponseMessage response = await (proxied ?? client).SendAsync(message).ConfigureAwait(false))
					return new HTTPResponse { StatusCode = (int)response.StatusCode };
			}
			catch (Exception)
			{
				// A failed request (no connection, bad host) hands the callback a null response.
				return null;
			}
		}

		// Runs the callback once the request has finished; true while it is still waiting.
		bool Poll()
		{
			if (!finished && task.IsCompleted)
			{
				finished = true;
				callback?.Invoke(this, task.Result);
			}
			return !finished;
		}

		// As an enumerator (StartCoroutine(request)) it sends the request if not yet sent and ends
		// once the callback has run.
		public bool MoveNext()
		{
			Send();
			return Poll();
		}

		public object Current => null;

		public void Reset() { }
	}
}
