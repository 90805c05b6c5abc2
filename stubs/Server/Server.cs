// Stands in for the game's web server, which NewsReader and CouponExchanger call at
// localhost:8081. A plain stand-in: /newssummary lists the files of a folder in the form the
// reader parses, signed as the reader checks it (Utils.sha256 of the summary, the game's name and the
// reader's input password as it stands in its code); /images answers each file's bytes; and
// /usecoupon always refuses (a coupon unlocks content, so its check stays in force).
// Start: dotnet run --project stubs/Server -- path/to/images
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class GameServer
{
	public const string mPrefix = "http://localhost:8081/";

	readonly string mFolder;
	readonly string mInputPassword;
	readonly HttpListener mListener = new HttpListener();
	readonly List<string> mRequests = new List<string>();

	/// <summary>Serves the files of _folder; the summary is signed with the reader's own input
	/// password unless another is given.</summary>
	public GameServer(string _folder, string _inputPassword = null)
	{
		mFolder = _folder;
		mInputPassword = _inputPassword ?? (string)typeof(NewsReader)
			.GetField("mInputPassword", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		mListener.Prefixes.Add(mPrefix);
	}

	/// <summary>Path and query of each request received, in order.</summary>
	public string[] Requests { get { lock (mRequests) return mRequests.ToArray(); } }

	public void Start()
	{
		mListener.Start();
		Task.Run(Serve);
	}

	public void Stop()
	{
		mListener.Close();
	}

	async Task Serve()
	{
		while (true)
		{
			HttpListenerContext context;
			try { context = await mListener.GetContextAsync(); }
			catch (Exception) { return; }
			lock (mRequests) mRequests.Add(context.Request.Url.PathAndQuery);
			try { Answer(context.Request, context.Response); }
			catch (Exception e) { context.Response.StatusCode = 500; Console.WriteLine(e.Message); }
			context.Response.Close();
		}
	}

	void Answer(HttpListenerRequest _request, HttpListenerResponse _response)
	{
		byte[] body;
		switch (_request.Url.AbsolutePath)
		{
		case "/newssummary":
			string summary = "1" + string.Concat(Images().Select(_id => _id + "|"));
			body = Encoding.UTF8.GetBytes(summary + "#" + Utils.sha256(summary + Core.mGameName + mInputPassword));
			break;
		case "/images":
			string id = _request.QueryString["image"];
			if (!Images().Contains(id)) { _response.StatusCode = 404; return; }
			body = File.ReadAllBytes(Path.Combine(mFolder, id));
			break;
		case "/usecoupon":
			// Refused: the reply does not start with '4', the mark of an accepted coupon.
			body = Encoding.UTF8.GetBytes("0");
			break;
		default:
			_response.StatusCode = 404;
			return;
		}
		_response.OutputStream.Write(body, 0, body.Length);
	}

	/// <summary>The ids of the news images: the names of the folder's files, in order.</summary>
	string[] Images()
	{
		return Directory.GetFiles(mFolder).Select(Path.GetFileName).OrderBy(_name => _name, StringComparer.Ordinal).ToArray();
	}

	static void Main(string[] _args)
	{
		if (_args.Length != 1 || !Directory.Exists(_args[0]))
		{
			Console.Error.WriteLine("usage: dotnet run --project stubs/Server -- path/to/images");
			Environment.Exit(2);
		}
		GameServer server = new GameServer(_args[0]);
		server.Start();
		Console.WriteLine("Serving " + Path.GetFullPath(_args[0]) + " at " + mPrefix + "; Ctrl+C stops.");
		Thread.Sleep(Timeout.Infinite);
	}
}
