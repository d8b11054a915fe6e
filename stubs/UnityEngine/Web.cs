// Stand-in for the Unity engine API: WWW, fetching http(s) and file URLs with HttpClient.
// The fetch runs at construction, so the request is done when the constructor returns.
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly byte[] _bytes = new byte[0];

		public WWW(string url)
		{
			this.url = url;
			try
			{
				var uri = new Uri(url);
				if (uri.IsFile)
					_bytes = File.ReadAllBytes(uri.LocalPath);
				else
				{
					using (var response = client.Send(new HttpRequestMessage(HttpMethod.Get, uri)))
					{
						_bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
						if (!response.IsSuccessStatusCode)
							error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		public string url { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return true; } }
		public override bool keepWaiting { get { return !isDone; } }
		public byte[] bytes { get { return _bytes; } }
		public string text { get { return Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF'); } }

		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(2, 2);
				t.LoadImage(_bytes);
				return t;
			}
		}

		public void LoadImageIntoTexture(Texture2D texture) { texture.LoadImage(_bytes); }

		public void Dispose() { }
	}
}
