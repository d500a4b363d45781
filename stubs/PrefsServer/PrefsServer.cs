// A small working replacement of the preferences web server (DBPortal/SBPreferences.php) that SBPreferences talks to,
// written from what src/ sends and expects. It listens on 127.0.0.1 only and keeps the dictionaries in memory; any path answers:
//   ?Req=GET&Key=K          the text stored under K, or an empty body
//   ?Req=PUT&Key=K&CHK=C    with the form body data=D: stores D under K and replies "1" when C is the uppercase hex SHA1
//                           of K + D.Substring(10,30) + the shared secret, else stores nothing and replies a text ending in '0'
// Start: dotnet run --project stubs/PrefsServer -- PORT [SECRET]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

public class PrefsServer : IDisposable {
	private readonly HttpListener listener = new HttpListener();
	private readonly ConcurrentDictionary<string,string> dictionaries = new ConcurrentDictionary<string,string>();
	private readonly string secret;

	public PrefsServer(int port, string secret = "SECRET")
	{
		this.secret = secret;
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Serve();
	}

	private async void Serve()
	{
		while (listener.IsListening) {
			HttpListenerContext context;
			try {
				context = await listener.GetContextAsync();
			}
			catch (Exception) {	// stopped
				return;
			}
			byte[] reply = Encoding.UTF8.GetBytes(Answer(context.Request));
			context.Response.ContentType = "text/plain";
			context.Response.OutputStream.Write(reply);
			context.Response.Close();
		}
	}

	private string Answer(HttpListenerRequest request)
	{
		var query = HttpUtility.ParseQueryString(request.Url.Query);
		string key = query["Key"] ?? String.Empty;
		if (query["Req"] == "PUT") {
			string data = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd())["data"];
			if (data == null || data.Length < 40 || query["CHK"] != ChkSum(key + data.Substring(10,30))) {
				return "Checksum refused: 0";
			}
			dictionaries[key] = data;
			return "1";
		}
		return dictionaries.TryGetValue(key, out string stored) ? stored : String.Empty;
	}

	private string ChkSum(string text)
	{
		return Convert.ToHexString(SHA1.HashData(Encoding.ASCII.GetBytes(text + secret)));
	}

	public void Dispose()
	{
		listener.Close();
	}

	static public void Main(string[] args)
	{
		using (new PrefsServer(int.Parse(args[0]), args.Length > 1 ? args[1] : "SECRET")) {
			Console.WriteLine("Preferences server on http://127.0.0.1:" + args[0] + "/DBPortal/SBPreferences.php");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
