using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using UnityEngine;
using Xunit;

/// <summary>News and coupons through Core's Update against the server stand-in on localhost:8081.</summary>
public class ServerTests : GameTest
{
	readonly string mImages = Path.Combine(Path.GetTempPath(), "news-" + Guid.NewGuid().ToString("N"));
	GameServer mServer;

	public ServerTests()
	{
		Directory.CreateDirectory(mImages);
		// Unity makes the saved-data folder before the game starts.
		Directory.CreateDirectory(Application.persistentDataPath);
		Core.Create();
	}

	public override void Dispose()
	{
		if (mServer != null) mServer.Stop();
		Directory.Delete(mImages, true);
		base.Dispose();
	}

	void Serve(string _folder, string _inputPassword = null)
	{
		mServer = new GameServer(_folder, _inputPassword);
		mServer.Start();
	}

	void Image(string _name, params byte[] _bytes)
	{
		File.WriteAllBytes(Path.Combine(mImages, _name), _bytes);
	}

	/// <summary>Runs frames, with a short sleep for the network, until _done or a bounded count, then a few more.</summary>
	static void RunUntil(Func<bool> _done)
	{
		for (int i = 0; i < 300 && !_done(); ++i)
		{
			Engine.Frame(1 / 60f);
			Thread.Sleep(10);
		}
		Engine.Frames(5);
	}

	int DownloadNews()
	{
		int calls = 0;
		Core.Instance().NewsReader.DownloadNews(() => ++calls);
		RunUntil(() => calls > 0);
		return calls;
	}

	static NameValueCollection Query(string _request)
	{
		return HttpUtility.ParseQueryString(_request.Substring(_request.IndexOf('?')));
	}

	static string Saved(string _id) { return Path.Combine(Application.persistentDataPath, _id); }

	[Fact]
	public void EachNewsImageIsKeptUnderItsIdOnlyNewOnesAreFetchedAndDroppedOnesAreDeleted()
	{
		Image("a.png", 0x89, (byte)'P', (byte)'N', (byte)'G', 1);
		Image("b.png", 0x89, (byte)'P', (byte)'N', (byte)'G', 2, 2);
		Serve(mImages);

		Assert.Equal(1, DownloadNews());
		string[] requests = mServer.Requests;
		Assert.Equal(3, requests.Length);
		Assert.StartsWith("/newssummary?", requests[0]);
		Assert.Equal("a.png", Query(requests[1])["image"]);
		Assert.Equal("b.png", Query(requests[2])["image"]);
		Assert.Equal(File.ReadAllBytes(Path.Combine(mImages, "a.png")), File.ReadAllBytes(Saved("a.png")));
		Assert.Equal(File.ReadAllBytes(Path.Combine(mImages, "b.png")), File.ReadAllBytes(Saved("b.png")));

		// The server drops a and adds c: only c is fetched, a's file goes and b's stays.
		File.Delete(Path.Combine(mImages, "a.png"));
		Image("c.png", 3);
		Assert.Equal(1, DownloadNews());
		Assert.Equal(new[] { "c.png" }, mServer.Requests.Skip(4).Select(_r => Query(_r)["image"]));
		Assert.False(File.Exists(Saved("a.png")));
		Assert.True(File.Exists(Saved("b.png")));
		Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(Saved("c.png")));

		// After a restart a fresh reader knows both kept pieces and fetches no image.
		Engine.Reset();
		Core.Create();
		Assert.Equal(1, DownloadNews());
		Assert.Equal(6, mServer.Requests.Length);
	}

	public enum Case { BadHash, ServerError, NoServer, NoImages }

	[Theory]
	[InlineData(Case.BadHash)]
	[InlineData(Case.ServerError)]
	[InlineData(Case.NoServer)]
	[InlineData(Case.NoImages)]
	public void ADownloadWithNothingToFetchEndsWithTheDelegateAndSavesNothing(Case _case)
	{
		if (_case != Case.NoImages) Image("a.png", 1);
		// The server fails when its folder is gone.
		if (_case != Case.NoServer) Serve(_case == Case.ServerError ? mImages + "-gone" : mImages, _case == Case.BadHash ? "another password" : null);

		Assert.Equal(1, DownloadNews());
		Assert.False(File.Exists(Saved("a.png")));
		if (mServer != null) Assert.Single(mServer.Requests);
	}

	[Fact]
	public void ACouponIsSentSignedAndRefused()
	{
		Serve(mImages);
		StringWriter log = new StringWriter();
		TextWriter stdout = Console.Out;
		bool exchanged = false;
		Console.SetOut(log);
		try
		{
			Core.Instance().CouponExchanger.ExchangeCoupon("C0UP0N", _effects => exchanged = true);
			RunUntil(() => log.ToString().Contains("cupon invalido"));
		}
		finally { Console.SetOut(stdout); }

		Assert.False(exchanged);
		// Refused once: the request is cleared, so later frames log nothing more.
		Assert.Equal("cupon invalido" + Environment.NewLine, log.ToString());
		NameValueCollection query = Query(Assert.Single(mServer.Requests));
		Assert.Equal("C0UP0N", query["c"]);
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, query["m"]);
		Assert.Equal(Utils.GetPlatformID().ToString(), query["p"]);
		Assert.Equal(Core.mGameName, query["g"]);
		string password = (string)typeof(CouponExchanger).GetField("mOutputPassword", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Assert.Equal(Utils.sha256(Core.mGameName + "C0UP0N" + password), query["k"]);
	}
}
