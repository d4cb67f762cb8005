// Stand-in for the Unity engine: WWW (real HTTP through HttpClient), WWWForm, AssetBundle and Ping.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		byte[] body;

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		// GET without postData, else POST (a form unless a Content-Type header says otherwise).
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
				request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			}
			foreach (var header in headers ?? new Dictionary<string, string>())
				if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
				{
					request.Content.Headers.Remove(header.Key);
					request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			Task.Run(() => Send(request));
		}

		async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (var response = await client.SendAsync(request, cancel.Token))
				{
					body = await response.Content.ReadAsByteArrayAsync();
					var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (var header in response.Headers.Concat(response.Content.Headers))
						headers[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
					headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					responseHeaders = headers;
					if (!response.IsSuccessStatusCode)
						error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (HttpRequestException e) when ((e.InnerException as SocketException)?.SocketErrorCode == SocketError.ConnectionRefused)
			{
				// As Android's network stack words it.
				error = "java.net.ConnectException: failed to connect to /" + request.RequestUri.Host + " (port " + request.RequestUri.Port
					+ "): connect failed: ECONNREFUSED (Connection refused)";
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			done = true;
		}

		public string url { get; }
		public bool isDone => done;
		/// <summary>
		/// Jumps from 0 to 1 when the request ends, unlike Unity, which also reports progress while
		/// a download is under way.
		/// </summary>
		public float progress => done ? 1 : 0;
		public string error { get; private set; }
		public string text => body == null ? "" : Encoding.UTF8.GetString(body);
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
		public AssetBundle assetBundle => null;
		public override bool keepWaiting => !done;

		// Never null, as in Unity: the picture is not decoded, a PNG only gives its size.
		public Texture2D texture
		{
			get
			{
				var texture = new Texture2D(8, 8);
				texture.LoadImage(body);
				return texture;
			}
		}

		/// <summary>
		/// The version is ignored and nothing is cached, so every call downloads again, unlike
		/// Unity, which keeps downloads in a versioned cache.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url, null, null);

		public void Dispose() => cancel.Cancel();
	}

	public class WWWForm
	{
		readonly List<string> fields = new List<string>();

		public void AddField(string fieldName, string value) => fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? ""));

		public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
		public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
	}

	// No bundle is ever downloaded (WWW.assetBundle is null), so a bundle holds nothing.
	public class AssetBundle : Object
	{
		public T[] LoadAllAssets<T>() where T : Object => new T[0];
		public T LoadAsset<T>(string name) where T : Object => null;
		public void Unload(bool unloadAllLoadedObjects) => isDestroyed = true;
	}

	// Sends nothing: answered at once, the network being the local one.
	public class Ping
	{
		public Ping(string address) { }
		public bool isDone => true;
	}
}
