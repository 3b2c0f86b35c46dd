// Stand-in for the engine's web requests: file:// addresses read from disk.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public string url { get; private set; }
		public DownloadHandler downloadHandler { get; private set; }
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError => false;

		internal UnityWebRequest(string url, DownloadHandler downloadHandler)
		{
			this.url = url;
			this.downloadHandler = downloadHandler;
		}

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, new DownloadHandler());

		public AsyncOperation SendWebRequest()
		{
			// Reads the file before returning, so the operation is already done; the engine's
			// request completes in the background.
			try
			{
				string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
				error = downloadHandler.Receive(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path));
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			isNetworkError = error != null;
			return new AsyncOperation { isDone = true };
		}

		public void Dispose() { }
	}

	public class DownloadHandler
	{
		public byte[] data { get; private set; }
		public string text => data == null ? "" : Encoding.UTF8.GetString(data);

		/// Takes the received bytes; returns an error message, or null.
		internal virtual string Receive(byte[] bytes, string name)
		{
			data = bytes;
			return null;
		}
	}

	public class DownloadHandlerTexture : DownloadHandler
	{
		public Texture2D texture { get; private set; }

		internal override string Receive(byte[] bytes, string name)
		{
			base.Receive(bytes, name);
			var decoded = new Texture2D(2, 2) { name = name };
			if (!decoded.LoadImage(bytes))
				return "Failed to decode texture " + name;
			texture = decoded;
			return null;
		}

		public static Texture2D GetContent(UnityWebRequest request) => ((DownloadHandlerTexture)request.downloadHandler).texture;
	}

	public static class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, new DownloadHandlerTexture());
	}
}
