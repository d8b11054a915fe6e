// Stand-in for the capture and sync utility server that S3Interface calls: it keeps the objects
// of its buckets as files under a folder and answers the calls S3Interface makes, on 127.0.0.1.
//   dotnet run --project stubs/S3Utility -- <folder> [port]      (port 8080 by default)
// Layout under the folder: captureData/<device>/production (the capture-data zip),
// bloxels-capture-results/<key> (captures and their metadata), bloxels-account-cloud/<key>
// (synced project files).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

public static class Program
{
	public static int Main(string[] args)
	{
		if (args.Length < 1) {
			Console.WriteLine("usage: dotnet run --project stubs/S3Utility -- <folder> [port]");
			return 1;
		}
		S3UtilityServer server = S3UtilityServer.Start(args[0], args.Length > 1 ? int.Parse(args[1]) : 8080);
		server.Log = Console.WriteLine;
		Console.WriteLine("serving " + Path.GetFullPath(args[0]) + " on " + server.Endpoint + " (Ctrl+C stops)");
		System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
		return 0;
	}
}

public class S3UtilityServer
{
	public const string CaptureBucket = "bloxels-capture-results";
	public const string AccountBucket = "bloxels-account-cloud";

	public string Folder { get; private set; }
	public int Port { get; private set; }
	/// <summary>http://localhost:port/, what S3Interface.S3UtilityEndpoint and bucketRoot take.</summary>
	public string Endpoint { get { return "http://localhost:" + Port + "/"; } }
	public Action<string> Log;

	HttpListener _listener;

	/// <summary>Port 0 takes a free loopback port.</summary>
	public static S3UtilityServer Start(string folder, int port)
	{
		if (port == 0) {
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		S3UtilityServer server = new S3UtilityServer { Folder = Path.GetFullPath(folder), Port = port, _listener = new HttpListener() };
		Directory.CreateDirectory(server.Folder);
		server._listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server._listener.Prefixes.Add("http://localhost:" + port + "/");
		server._listener.Start();
		Task.Run(server.Serve);
		return server;
	}

	public void Stop()
	{
		_listener.Close();
	}

	async Task Serve()
	{
		while (_listener.IsListening) {
			HttpListenerContext context;
			try {
				context = await _listener.GetContextAsync();
			} catch (Exception) {
				return;
			}
			HttpListenerRequest request = context.Request;
			string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
			int status;
			byte[] reply = null;
			try {
				byte[] body;
				using (MemoryStream buffer = new MemoryStream()) {
					request.InputStream.CopyTo(buffer);
					body = buffer.ToArray();
				}
				status = Answer(request.HttpMethod, path, request.ContentType, body, out reply);
			} catch (Exception e) {
				status = 500;
				reply = Encoding.UTF8.GetBytes(e.Message);
			}
			if (Log != null) Log(request.HttpMethod + " /" + path + " " + status);
			context.Response.StatusCode = status;
			if (reply != null) context.Response.OutputStream.Write(reply, 0, reply.Length);
			context.Response.Close();
		}
	}

	int Answer(string method, string path, string contentType, byte[] body, out byte[] reply)
	{
		reply = null;
		if (method == "GET" && path == "capture") {
			string bucket = Path.Combine(Folder, CaptureBucket);
			string[] files = Directory.Exists(bucket) ? Directory.GetFiles(bucket, "*", SearchOption.AllDirectories) : new string[0];
			var list = files.Select(f => new { Key = Path.GetRelativePath(bucket, f).Replace('\\', '/') }).OrderBy(k => k.Key, StringComparer.Ordinal);
			reply = JsonSerializer.SerializeToUtf8Bytes(list, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
			return 200;
		}
		if (method == "GET" && (path.StartsWith("captureData/") || path.StartsWith(CaptureBucket + "/"))) {
			string file = Path.Combine(Folder, path);
			if (!File.Exists(file)) return 404;
			reply = File.ReadAllBytes(file);
			return 200;
		}
		if (method == "POST" && (path == "capture/postImage" || path == "capture/postMeta"))
			return Store(CaptureBucket, contentType, body);
		if (method == "POST" && path.StartsWith("users/"))
			return Store(AccountBucket, contentType, body);
		if (method == "PUT" && path == "capture/renameImage") {
			string file = ObjectPath(CaptureBucket, KeyOf(body));
			if (!File.Exists(file)) return 404;
			File.Move(file, file + ".complete", true);
			return 200;
		}
		if (method == "PUT" && (path == "capture/remove" || path == "users/remove")) {
			string file = ObjectPath(path == "capture/remove" ? CaptureBucket : AccountBucket, KeyOf(body));
			if (!File.Exists(file)) return 404;
			File.Delete(file);
			return 200;
		}
		return 404;
	}

	/// <summary>A key given as a full object URL is taken relative to the bucket.</summary>
	string ObjectPath(string bucket, string key)
	{
		int at = key.IndexOf(bucket + "/");
		if (at >= 0) key = key.Substring(at + bucket.Length + 1);
		return Path.Combine(Folder, bucket, key);
	}

	static string KeyOf(byte[] body)
	{
		using (JsonDocument json = JsonDocument.Parse(body)) {
			return json.RootElement.GetProperty("key").GetString();
		}
	}

	/// <summary>Stores each part of a multipart form under its field name.</summary>
	int Store(string bucket, string contentType, byte[] body)
	{
		string boundary = contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"');
		byte[] marker = Encoding.ASCII.GetBytes("\r\n--" + boundary);
		byte[] data = new byte[] { 13, 10 }.Concat(body).ToArray();
		int at = data.AsSpan().IndexOf(marker);
		while (at >= 0) {
			int start = at + marker.Length + 2;
			int next = start >= data.Length ? -1 : data.AsSpan(start).IndexOf(marker);
			if (next < 0) break;
			next += start;
			int headerEnd = start + data.AsSpan(start).IndexOf("\r\n\r\n"u8);
			string headers = Encoding.UTF8.GetString(data, start, headerEnd - start);
			string name = Regex.Match(headers, "[\\s;]name=\"?([^\";\\r\\n]*)").Groups[1].Value;
			string file = ObjectPath(bucket, name);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			// Written beside the buckets first, so that an object appears whole.
			string part = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".part");
			File.WriteAllBytes(part, data[(headerEnd + 4)..next]);
			File.Move(part, file, true);
			at = next;
		}
		return 201;
	}
}
