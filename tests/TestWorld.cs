using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using GameMetricsApi;
using UnityEngine;
using Xunit;

[CollectionDefinition("Engine")]
public class EngineCollection { }

/// <summary>
/// The world the game's tests share, made before anything reads GlobalConsts (which reads config.ini
/// once) or SCAPI (which builds its API instances once): one data folder and one metrics server.
/// </summary>
public static class Shared
{
	public static readonly string DataDir = Path.Combine(Path.GetTempPath(), "gametests-" + Environment.ProcessId);
	public static readonly string PlayersFile = Path.Combine(DataDir, "players.json");
	public static MetricsServer Server, Serving;
	public static int Port;
	public static string Url => "http://127.0.0.1:" + Port + "/";

	[ModuleInitializer]
	internal static void Init()
	{
		Directory.CreateDirectory(DataDir);
		var players = Enumerable.Range(1, 20).Select(i => "{\"key\":\"p" + i + "\"}").Concat(new[] {
			"{\"key\":\"pin1\",\"pin\":\"1234\"}", "{\"key\":\"done\",\"retake\":false,\"completed\":true}", "{\"key\":\"odd\",\"reply_code\":1099}" });
		File.WriteAllText(PlayersFile, "{\"support_email\":\"help@example.com\",\"app_download_url\":\"http://127.0.0.1/download\","
			+ "\"levels\":[\"practice\"],\"players\":[" + string.Join(",", players) + "]}");
		Port = TestWorld.FreePort();
		Serve(Server = new MetricsServer(PlayersFile, null) { Log = null });
		// A proxy user without a url: HTTP_PROXY must stay null (a url would send the game's requests through it).
		File.WriteAllText(Path.Combine(DataDir, "config.ini"), "[debug]\napi_url = " + Url + "\n[proxy]\nusername = someone\n");
		Debug.isDebugBuild = true;
		Application.persistentDataPath = DataDir;
		RuntimeHelpers.RunClassConstructor(typeof(GlobalConsts).TypeHandle);
		AppDomain.CurrentDomain.ProcessExit += (s, e) => { Serve(null); try { Directory.Delete(DataDir, true); } catch (IOException) { } };
	}

	/// <summary>Puts server (null: none) on the shared port in place of the one serving there.</summary>
	public static void Serve(MetricsServer server)
	{
		if (server == Serving) return;
		Serving?.Stop();
		Serving = server;
		server?.Start(Port);
	}
}

/// <summary>A fresh engine world: data folder, persistentDataPath, and (on demand) a metrics server.</summary>
public sealed class TestWorld : IDisposable
{
	public readonly string DataDir = Path.Combine(Path.GetTempPath(), "libtests-" + Guid.NewGuid().ToString("N"));
	public MetricsServer Server;
	public int Port;
	public string Url => "http://127.0.0.1:" + Port + "/";

	public TestWorld()
	{
		Host.Reset();
		Directory.CreateDirectory(DataDir);
		Application.persistentDataPath = DataDir;
	}

	public TestWorld StartServer()
	{
		string players = Path.Combine(DataDir, "players.json");
		File.WriteAllText(players, "{\"support_email\":\"help@example.com\",\"levels\":[\"practice\"],\"players\":[{\"key\":\"alice\"}]}");
		Server = new MetricsServer(players, null) { Log = null };
		Port = FreePort();
		Server.Start(Port);
		return this;
	}

	public static int FreePort()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	/// <summary>Runs routine on owner until it ends, stepping frames in real time (replies come from threads).</summary>
	public static void RunToEnd(MonoBehaviour owner, IEnumerator routine)
	{
		bool done = false;
		owner.StartCoroutine(Then(routine, () => done = true));
		Assert.True(Pump(() => done), "coroutine did not finish");
	}

	/// <summary>Frames (Host.Frame unless frame is given) until condition holds or seconds of real time pass.</summary>
	public static bool Pump(Func<bool> condition, double seconds = 20, Action frame = null)
	{
		frame ??= Host.Frame;
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!condition())
		{
			if (clock.Elapsed.TotalSeconds > seconds) return false;
			frame();
			Thread.Sleep(1); // replies arrive on other threads
		}
		return true;
	}

	/// <summary>Waits (running no frames) for the reply, which comes on another thread.</summary>
	public static INetworkResponse Wait(INetworkResponse response)
	{
		Assert.True(SpinWait.SpinUntil(() => response.isFinished, 10000));
		return response;
	}

	static IEnumerator Then(IEnumerator routine, Action after)
	{
		yield return routine;
		after();
	}

	public static void LoadScene(string name, Action build)
	{
		Host.RegisterScene(name, build);
		UnityEngine.SceneManagement.SceneManager.LoadScene(name);
	}

	/// <summary>A GNU .mo catalog; a key "ctx\u0004id" has a context, "one\0many" is a plural.</summary>
	public static void WriteMo(string path, IDictionary<string, string> entries)
	{
		var all = new SortedDictionary<string, string>(StringComparer.Ordinal)
			{ { "", "Content-Type: text/plain; charset=UTF-8\nPlural-Forms: nplurals=2; plural=(n != 1);\n" } };
		foreach (var e in entries) all[e.Key] = e.Value;
		var ids = all.Keys.Select(Encoding.UTF8.GetBytes).ToList();
		var strs = all.Values.Select(Encoding.UTF8.GetBytes).ToList();
		int n = all.Count, offset = 28 + 16 * n;
		var w = new BinaryWriter(File.Create(path));
		foreach (int v in new[] { unchecked((int)0x950412de), 0, n, 28, 28 + 8 * n, 0, offset }) w.Write(v);
		foreach (var list in new[] { ids, strs })
			foreach (var b in list) { w.Write(b.Length); w.Write(offset); offset += b.Length + 1; }
		foreach (var list in new[] { ids, strs })
			foreach (var b in list) { w.Write(b); w.Write((byte)0); }
		w.Dispose();
	}

	public void Dispose()
	{
		Server?.Stop();
		Host.Reset();
		Application.persistentDataPath = Shared.DataDir;
		try { Directory.Delete(DataDir, true); } catch (IOException) { }
	}
}

/// <summary>A behaviour to run coroutines on.</summary>
public class Runner : MonoBehaviour { }
