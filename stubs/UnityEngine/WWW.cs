// Stand-in for the engine's WWW: file:// reads, jar:file://<zip>!/<entry> reads (DotNetZip), http(s)
// through HttpClient (fixed hosts mapped by EngineHost.HostMap to this machine), POST with a body and
// headers, WWW.LoadFromCacheOrDownload with a bundle cache. The I/O runs off the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Ionic.Zip;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		volatile bool done;
		volatile float progressValue;
		byte[] data;
		string err;
		readonly int bundleVersion = -1;

		public string url { get; }
		public bool isDone => done;
		public float progress => done ? 1f : progressValue;
		/// <summary>
		/// Upload progress jumps from 0 to 1 when the request completes in this stub, while Unity
		/// reports the fraction of the post data actually sent.
		/// </summary>
		public float uploadProgress => done ? 1f : 0f;
		public int bytesDownloaded => data?.Length ?? 0;
		public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
		public ThreadPriority threadPriority { get; set; }

		public WWW(string url) : this(url, null, (Dictionary<string, string>)null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData, System.Collections.Hashtable headers) : this(url, postData, headers?.Cast<System.Collections.DictionaryEntry>().ToDictionary(e => e.Key.ToString(), e => e.Value?.ToString())) { }
		public WWW(string url, byte[] postData) : this(url, postData, (Dictionary<string, string>)null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			EngineHost.OffMainThread(() => Fetch(postData, headers));
		}
		WWW(string url, int version)
		{
			this.url = url;
			bundleVersion = version;
			EngineHost.OffMainThread(() => FetchCached(version));
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url, version);
		/// <summary>
		/// The crc argument is ignored here, so the downloaded or cached bytes are never checked,
		/// whereas Unity fails the bundle load on a CRC mismatch.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) => new WWW(url, version);
		internal static string CachePath(string url, int version)
		{
			string key = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))).ToLowerInvariant();
			return Path.Combine(Caching.Folder, key + "_" + version);
		}
		public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");
		public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s ?? "");

		void FetchCached(int version)
		{
			string path = CachePath(url, version);
			if (File.Exists(path)) { data = File.ReadAllBytes(path); done = true; return; }
			Fetch(null, null);
			if (err == null && data != null)
			{
				Directory.CreateDirectory(Caching.Folder);
				File.WriteAllBytes(path, data);
			}
		}

		void Fetch(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (url.StartsWith("jar:file://", StringComparison.OrdinalIgnoreCase)) ReadZip();
				else if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) ReadFile(LocalPath(url));
				else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) ReadHttp(postData, headers);
				else if (url.StartsWith("/")) ReadFile(url);
				else err = "<url> malformed";
			}
			catch (Exception ex) { err = ex is HttpRequestException || ex is TaskCanceledException ? "Couldn't connect to host" : ex.Message; }
			finally { done = true; }
		}

		static string LocalPath(string fileUrl)
		{
			if (Uri.TryCreate(fileUrl, UriKind.Absolute, out Uri u) && u.IsFile) return u.LocalPath;
			return fileUrl.Substring("file://".Length);
		}

		void ReadFile(string path)
		{
			if (File.Exists(path)) data = File.ReadAllBytes(path);
			else err = "Couldn't open file " + path;
		}

		void ReadZip()
		{
			string rest = url.Substring("jar:file://".Length);
			int bang = rest.IndexOf('!');
			string zipPath = rest.Substring(0, bang), entry = rest.Substring(bang + 1).TrimStart('/');
			if (!File.Exists(zipPath)) { err = "Couldn't open file " + zipPath; return; }
			using (ZipFile zip = ZipFile.Read(zipPath))
			{
				ZipEntry e = zip[entry];
				if (e == null || e.IsDirectory) { err = "java.io.FileNotFoundException: " + entry; return; }
				using (var ms = new MemoryStream()) { e.Extract(ms); data = ms.ToArray(); }
			}
		}

		void ReadHttp(byte[] postData, Dictionary<string, string> headers)
		{
			string target = EngineHost.MapUrl(url);
			var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, target);
			if (postData != null) req.Content = new ByteArrayContent(postData);
			if (headers != null)
				foreach (var h in headers)
					if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
					{
						req.Content.Headers.Remove(h.Key);
						req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
			using (HttpResponseMessage resp = http.Send(req, HttpCompletionOption.ResponseHeadersRead))
			{
				foreach (var h in resp.Headers.Concat(resp.Content.Headers)) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
				long? length = resp.Content.Headers.ContentLength;
				using (Stream s = resp.Content.ReadAsStream())
				using (var ms = new MemoryStream())
				{
					var buf = new byte[8192];
					int n;
					while ((n = s.Read(buf, 0, buf.Length)) > 0)
					{
						ms.Write(buf, 0, n);
						if (length > 0) progressValue = Math.Min(0.99f, (float)ms.Length / length.Value);
					}
					data = ms.ToArray();
				}
				if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
			}
		}

		public string error => done ? err : null;
		public byte[] bytes => done && data != null ? data : Array.Empty<byte>();
		public string text
		{
			get
			{
				if (!done || data == null) return "";
				string s = Encoding.UTF8.GetString(data);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}
		public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImageOrPlaceholder(bytes); return t; } }
		/// <summary>
		/// This stub gives the same readable texture as texture, while Unity returns one whose
		/// pixels cannot be read back from script.
		/// </summary>
		public Texture2D textureNonReadable => texture;
		public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImageOrPlaceholder(bytes);
		/// <summary>
		/// These overloads ignore their arguments and the downloaded bytes, loading the clip again
		/// from url through AudioClip.FromFile, whereas Unity builds the clip from the downloaded
		/// data.
		/// </summary>
		public AudioClip GetAudioClip(bool threeD) => AudioClip.FromFile(url);
		public AudioClip GetAudioClip(bool threeD, bool stream) => AudioClip.FromFile(url);
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) => AudioClip.FromFile(url);
		public AudioClip audioClip => AudioClip.FromFile(url);
		public AssetBundle assetBundle
		{
			get
			{
				if (!done) Debug.LogError("You are trying to load data from a www stream which has not completed the download yet.\nYou need to yield the download or wait until isDone returns true.");
				return done && err == null ? new AssetBundle(url, bundleVersion, data) : null;
			}
		}
		/// <summary>
		/// The body is empty in this stub, so a running fetch is not aborted, while Unity's Dispose
		/// stops the download and frees its data.
		/// </summary>
		public void Dispose() { }
	}

	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
	public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

	public class WWWForm
	{
		readonly List<(string key, string value)> fields = new List<(string, string)>();
		public System.Collections.Hashtable headers { get; } = new System.Collections.Hashtable { { "Content-Type", "application/x-www-form-urlencoded" } };
		public void AddField(string field, string value) => fields.Add((field, value));
		public void AddField(string field, int value) => fields.Add((field, value.ToString()));
		public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.key) + "=" + Uri.EscapeDataString(f.value ?? ""))));
	}

	/// <summary>A downloaded bundle: holds its bytes; scenes in it are loaded by name as levels.</summary>
	public class AssetBundle : Object
	{
		public string Url { get; }
		public int Version { get; }
		public byte[] Bytes { get; }
		internal AssetBundle(string url, int version, byte[] bytes) { Url = url; Version = version; Bytes = bytes; name = Path.GetFileName(url); }
		public void Unload(bool unloadAllLoadedObjects) => destroyed = true;
		/// <summary>
		/// This is always null in this stub, whereas Unity returns the bundle's main asset.
		/// </summary>
		public Object mainAsset => null;
	}
}
