// STAND-IN for the game's results and sign-in server, for development and tests only.
// It listens on http://localhost:5080/, the game's Development server (this machine only), and
// answers the routes WebTools uses:
//   POST /login    form alias, password        -> 200 with the auth code as plain text (a number >= 0);
//                                                 unknown alias or wrong password -> 401
//   GET  /ping                                 -> 200 "pong"
//   POST /results  form alias, authCode, json  -> valid alias, auth code and JSON object: stored as a
//                                                 file in the results folder, 200; bad credentials 401,
//                                                 missing or invalid JSON 400
// Forms are application/x-www-form-urlencoded, as the engine stand-in's WWWForm sends them.
// Accounts come from the command line; an account's auth code is derived from its alias and
// password, so it stays valid across restarts of the stand-in.
// Usage: dotnet run --project stubs/ResultsServer -- [--results DIR] alias:password ...
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

public class ResultsServer
{
	public const int DefaultPort = 5080;

	public int Port { get; }
	public string ResultsFolder { get; }
	public string Prefix => "http://localhost:" + Port + "/";

	readonly Dictionary<string, string> accounts;
	readonly HttpListener listener = new HttpListener();
	int fileCount;

	public ResultsServer(int port, string resultsFolder, IDictionary<string, string> accounts)
	{
		Port = port;
		ResultsFolder = Path.GetFullPath(resultsFolder);
		this.accounts = new Dictionary<string, string>(accounts ?? new Dictionary<string, string>());
		listener.Prefixes.Add(Prefix);
	}

	public void Start()
	{
		Directory.CreateDirectory(ResultsFolder);
		listener.Start();
		Task.Run(Serve);
	}

	public void Stop()
	{
		if (listener.IsListening) listener.Stop();
		listener.Close();
	}

	/// <summary>The auth code login answers for this account: a number of 0 or more.</summary>
	public static int AuthCode(string alias, string password)
	{
		byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(alias + "\n" + password));
		return BitConverter.ToInt32(hash, 0) & int.MaxValue;
	}

	async Task Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = await listener.GetContextAsync(); }
			catch (Exception) { return; }   // stopped
			try { Handle(context); }
			catch (Exception e) { Answer(context.Response, 500, e.Message); }
		}
	}

	void Handle(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		string route = request.Url.AbsolutePath.TrimEnd('/');
		Console.WriteLine("{0} {1}", request.HttpMethod, route);

		if (route == "/ping" && request.HttpMethod == "GET") { Answer(context.Response, 200, "pong"); return; }
		if (request.HttpMethod != "POST" || (route != "/login" && route != "/results"))
		{
			Answer(context.Response, 404, "No such route: " + request.HttpMethod + " " + route);
			return;
		}

		Dictionary<string, string> form = ReadForm(request);
		form.TryGetValue("alias", out string alias);
		bool known = alias != null && accounts.ContainsKey(alias);

		if (route == "/login")
		{
			if (!known || !form.TryGetValue("password", out string given) || given != accounts[alias])
			{
				Answer(context.Response, 401, "Unknown alias or wrong password");
				return;
			}
			Answer(context.Response, 200, AuthCode(alias, given).ToString());
			return;
		}

		// /results
		if (!known || !form.TryGetValue("authCode", out string code) || code != AuthCode(alias, accounts[alias]).ToString())
		{
			Answer(context.Response, 401, "Unknown alias or wrong auth code");
			return;
		}
		if (!form.TryGetValue("json", out string json) || !IsJsonObject(json))
		{
			Answer(context.Response, 400, "The results are not a JSON object");
			return;
		}
		string safeAlias = string.Concat(alias.Split(Path.GetInvalidFileNameChars()));
		string filename = string.Format("{0} {1:yyyyMMdd'-'HHmmss'-'fff} {2}.json",
			safeAlias, DateTime.UtcNow, Interlocked.Increment(ref fileCount));
		// Written aside and then moved, so a reader never finds a file half written.
		string path = Path.Combine(ResultsFolder, filename);
		File.WriteAllText(path + ".part", json);
		File.Move(path + ".part", path);
		Console.WriteLine("stored " + filename);
		Answer(context.Response, 200, "Stored " + filename);
	}

	static bool IsJsonObject(string json)
	{
		try
		{
			using (JsonDocument document = JsonDocument.Parse(json))
				return document.RootElement.ValueKind == JsonValueKind.Object;
		}
		catch (JsonException) { return false; }
	}

	static Dictionary<string, string> ReadForm(HttpListenerRequest request)
	{
		string body;
		using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
			body = reader.ReadToEnd();

		var form = new Dictionary<string, string>();
		foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			string[] nameValue = pair.Split('=', 2);
			form[WebUtility.UrlDecode(nameValue[0])] = nameValue.Length > 1 ? WebUtility.UrlDecode(nameValue[1]) : string.Empty;
		}
		return form;
	}

	static void Answer(HttpListenerResponse response, int status, string text)
	{
		try
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			response.StatusCode = status;
			response.ContentType = "text/plain; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}
		catch (Exception) { }   // the client went away
	}

	public static int Main(string[] args)
	{
		string results = "results";
		var accounts = new Dictionary<string, string>();
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--results" && i + 1 < args.Length) results = args[++i];
			else if (!args[i].StartsWith("--") && args[i].IndexOf(':') > 0)
			{
				string[] account = args[i].Split(':', 2);
				accounts[account[0]] = account[1];
			}
			else
			{
				Console.Error.WriteLine("Usage: ResultsServer [--results DIR] alias:password ...");
				return 2;
			}
		}

		var server = new ResultsServer(DefaultPort, results, accounts);
		server.Start();
		Console.WriteLine("Results server stand-in listening on {0} (localhost only), results in {1}, accounts: {2}",
			server.Prefix, server.ResultsFolder, accounts.Count == 0 ? "none" : string.Join(", ", accounts.Keys));
		Console.WriteLine("Press Ctrl+C to stop.");

		var done = new ManualResetEventSlim();
		Console.CancelKeyPress += (sender, e) => { e.Cancel = true; done.Set(); };
		done.Wait();

		server.Stop();
		return 0;
	}
}
