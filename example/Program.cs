using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The host: `Example [--data DIR] [--scene NAME]`. Builds the scenes, runs the frame loop in
/// real time (game time follows the clock), reads commands from standard input and prints what
/// changes on screen.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string data = "data", scene = "StartScreen";
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--data") data = args[i + 1];
			else if (args[i] == "--scene") scene = args[i + 1];
			else return Usage();
		}
		if (args.Length % 2 != 0 || Array.IndexOf(Scenes.Names, scene) < 0)
		{
			return Usage();
		}

		Application.persistentDataPath = Path.GetFullPath(data);
		Directory.CreateDirectory(Application.persistentDataPath);
		// A development build: GlobalConsts reads config.ini's [debug] api_url.
		UnityEngine.Debug.isDebugBuild = true;
		Scenes.Register();

		var console = new GameConsole();
		new Thread(() =>
		{
			string line;
			while ((line = System.Console.ReadLine()) != null)
			{
				console.Enqueue(line);
			}
			console.EndInput();
		}) { IsBackground = true }.Start();

		SceneManager.LoadScene(scene);
		console.RunUntilFinished(1);
		return 0;
	}

	static int Usage()
	{
		System.Console.Error.WriteLine("usage: Example [--data DIR] [--scene " + string.Join("|", Scenes.Names) + "]");
		System.Console.Error.WriteLine("commands (stdin): " + GameConsole.Commands);
		return 2;
	}
}
