// Stand-in for the content server (the CDN the app downloads bundles, textures and movies from):
// serves the files under a folder over HTTP on 127.0.0.1, with an ETag per file content, HEAD,
// If-None-Match answered 304 when it matches, and 404 for a missing file. Each request is logged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;

public class ContentServer : IDisposable
{
	readonly HttpListener mListener = new HttpListener();
	readonly string mRoot;
	public readonly List<string> Requests = new List<string>();
	public Action<string> OnRequest;

	public ContentServer(string root, int port)
	{
		mRoot = Path.GetFullPath(root);
		mListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		mListener.Start();
		Task.Run(Serve);
	}

	async Task Serve()
	{
		while (mListener.IsListening) {
			HttpListenerContext ctx;
			try { ctx = await mListener.GetContextAsync(); }
			catch (Exception) { return; }
			_ = Task.Run(() => Handle(ctx));
		}
	}

	void Handle(HttpListenerContext ctx)
	{
		HttpListenerRequest req = ctx.Request;
		HttpListenerResponse resp = ctx.Response;
		string path = Path.GetFullPath(Path.Combine(mRoot, Uri.UnescapeDataString(req.Url.AbsolutePath).TrimStart('/')));
		try {
			if (!path.StartsWith(mRoot + Path.DirectorySeparatorChar) || !File.Exists(path)) {
				resp.StatusCode = 404;
			} else {
				byte[] data = File.ReadAllBytes(path);
				string etag = "\"" + Convert.ToHexString(SHA256.HashData(data)).Substring(0, 16).ToLowerInvariant() + "\"";
				resp.Headers["ETag"] = etag;
				if (req.Headers["If-None-Match"] == etag) {
					resp.StatusCode = 304;
				} else {
					resp.StatusCode = 200;
					resp.ContentLength64 = data.Length;
					if (req.HttpMethod != "HEAD") resp.OutputStream.Write(data, 0, data.Length);
				}
			}
		}
		finally {
			string line = req.HttpMethod + " " + req.Url.AbsolutePath + " " + resp.StatusCode;
			lock (Requests) Requests.Add(line);
			if (OnRequest != null) OnRequest(line);
			resp.Close();
		}
	}

	public void Dispose()
	{
		if (!mListener.IsListening) return;
		mListener.Stop();
		mListener.Close();
	}
}
