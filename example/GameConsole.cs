using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using GameCommon.Dialogs;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays the game from text: commands in (Execute, or queued with Enqueue and applied by Step),
/// and after every frame one line per change of what is on screen, prefixed with the game time.
/// </summary>
public class GameConsole
{
	public const string Commands =
		"click NAME | type NAME TEXT | key KEYCODE | tap | deeplink URL | wait SECONDS | look | quit";

	readonly TextWriter output;
	readonly ConcurrentQueue<string> queue = new ConcurrentQueue<string>();
	readonly List<KeyCode> keysDown = new List<KeyCode>();
	Dictionary<string, string> shown = new Dictionary<string, string>();
	Dictionary<string, string> lastFrame = new Dictionary<string, string>();
	// Filled by Snapshot each frame, then swapped with lastFrame (no new dictionaries per frame).
	Dictionary<string, string> now = new Dictionary<string, string>();
	float holdUntil;
	int sceneHandle;
	volatile bool inputEnded;

	public GameConsole(TextWriter output = null)
	{
		this.output = output ?? System.Console.Out;
	}

	/// <summary>Set by `quit`.</summary>
	public bool quitRequested { get; private set; }

	/// <summary>True while a `wait` holds back the commands after it.</summary>
	public bool waiting { get { return Time.time < holdUntil; } }

	/// <summary>Quit asked for (by `quit` or the game), or the input ended and nothing is left to do.</summary>
	public bool finished
	{
		get { return quitRequested || Application.quitRequested || (inputEnded && queue.IsEmpty && !waiting); }
	}

	/// <summary>Queues a command line for Step (thread-safe).</summary>
	public void Enqueue(string commandLine)
	{
		queue.Enqueue(commandLine);
	}

	/// <summary>No more commands will be queued: finished once the queue and waits are done.</summary>
	public void EndInput()
	{
		inputEnded = true;
	}

	/// <summary>Applies the queued commands that no `wait` holds back, then runs one frame.</summary>
	public void Step()
	{
		string line;
		while (!waiting && !quitRequested && queue.TryDequeue(out line))
		{
			Execute(line);
		}
		Frame();
	}

	/// <summary>One frame of the engine, then the keys pressed by `key` are released and the screen is compared.</summary>
	public void Frame()
	{
		Host.Frame();
		foreach (var key in keysDown)
		{
			Host.KeyUp(key);
		}
		keysDown.Clear();
		Watch();
	}

	/// <summary>
	/// Steps until finished, game time running at speed times the wall clock (so that replies from
	/// the server arrive in step with the game); 0 runs as fast as possible.
	/// </summary>
	public void RunUntilFinished(double speed = 1)
	{
		var clock = Stopwatch.StartNew();
		long frames = 0;
		while (!finished)
		{
			Step();
			frames++;
			if (speed <= 0)
			{
				continue;
			}
			double ahead = frames * Host.FrameSeconds / speed - clock.Elapsed.TotalSeconds;
			if (ahead > 0)
			{
				Thread.Sleep(TimeSpan.FromSeconds(ahead));
			}
			else if (ahead < -0.5)
			{
				// Far behind (a slow frame): carry on from here rather than rush to catch up.
				clock.Restart();
				frames = 0;
			}
		}
	}

	/// <summary>Applies one command (see Commands); `wait` only takes effect through Step.</summary>
	public void Execute(string commandLine)
	{
		string line = (commandLine ?? "").Trim();
		if (line.Length == 0 || line.StartsWith("#"))
		{
			return;
		}
		Print("> " + line);
		string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		string argument = parts.Length > 1 ? line.Substring(parts[0].Length).Trim() : "";
		switch (parts[0].ToLowerInvariant())
		{
			case "click":
				Click(argument);
				break;
			case "type":
				Type(parts.Length > 1 ? parts[1] : "", parts.Length > 2 ? parts[2] : "");
				break;
			case "key":
				KeyCode key;
				if (Enum.TryParse(argument, true, out key))
				{
					Host.KeyDown(key);
					keysDown.Add(key);
				}
				else
				{
					Print("  no such key: " + argument);
				}
				break;
			case "tap":
				Host.Tap(new Vector2(Screen.width / 2f, Screen.height / 2f));
				break;
			case "deeplink":
				var links = UnityEngine.Object.FindObjectOfType<UnityDeeplinks>();
				if (links == null)
				{
					Print("  no UnityDeeplinks object (it is made by the StartScreen)");
				}
				else
				{
					links.onDeeplink(argument);
				}
				break;
			case "wait":
				float seconds;
				if (float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
				{
					holdUntil = Time.time + seconds;
				}
				else
				{
					Print("  wait takes seconds, e.g. wait 1.5");
				}
				break;
			case "look":
				foreach (var item in shown)
				{
					Print("  " + item.Key + item.Value);
				}
				break;
			case "quit":
				quitRequested = true;
				break;
			default:
				Print("  unknown command; commands: " + Commands);
				break;
		}
	}

	void Click(string name)
	{
		var target = Find(name);
		var button = target == null ? null : target.GetComponent<Button>();
		if (button == null)
		{
			Print("  no button " + name + " on screen");
		}
		else if (!Host.Click(target))
		{
			Print("  " + name + " cannot be clicked now");
		}
	}

	/// <summary>Replaces the field's text by typing each character through its validation.</summary>
	void Type(string name, string text)
	{
		var target = Find(name);
		var field = target == null ? null : target.GetComponent<TMP_InputField>();
		if (field == null)
		{
			Print("  no input field " + name + " on screen");
			return;
		}
		if (!field.interactable)
		{
			Print("  " + name + " is locked");
			return;
		}
		field.text = "";
		field.TypeText(text);
	}

	/// <summary>The object of that name that is active, else any of that name.</summary>
	static GameObject Find(string name)
	{
		GameObject found = null;
		foreach (var go in Host.AllObjects)
		{
			if (go.name == name)
			{
				if (go.activeInHierarchy)
				{
					return go;
				}
				found = found ?? go;
			}
		}
		return found;
	}

	void Print(string text)
	{
		output.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0:0.00}] {1}", Time.time, text));
	}

	/// <summary>
	/// Compares what is on screen with the previous frame and prints the changes. Images and the
	/// indicator are printed once they stay the same for a frame, so fades print their end only.
	/// </summary>
	public void Watch()
	{
		Snapshot(now);
		int scene = SceneManager.GetActiveScene().handle;
		if (scene != sceneHandle)
		{
			// A scene (re)loaded: what the old one showed is gone with it.
			sceneHandle = scene;
			Print("scene" + now["scene"]);
			shown.Clear();
			shown["scene"] = now["scene"];
			lastFrame.Clear();
		}
		foreach (var key in shown.Keys.Where(k => !now.ContainsKey(k) && !(Settles(k) && lastFrame.ContainsKey(k))).ToList())
		{
			Print("hidden " + key);
			shown.Remove(key);
		}
		foreach (var item in now)
		{
			string old, previous;
			if (shown.TryGetValue(item.Key, out old) && old == item.Value)
			{
				continue;
			}
			if (Settles(item.Key) && (!lastFrame.TryGetValue(item.Key, out previous) || previous != item.Value))
			{
				continue;
			}
			shown[item.Key] = item.Value;
			Print(item.Key + item.Value);
		}
		var previousFrame = lastFrame;
		lastFrame = now;
		now = previousFrame;
	}

	static bool Settles(string key)
	{
		return key.StartsWith("image ") || key == "indicator";
	}

	/// <summary>Fills items (cleared first) with what is visible now: key (kind and object) to its shown value.</summary>
	static void Snapshot(Dictionary<string, string> items)
	{
		items.Clear();
		items["scene"] = " " + SceneManager.GetActiveScene().name;
		var brochures = new List<Button>();
		BrochureIndicator indicator = null;
		foreach (var go in Host.AllObjects)
		{
			if (!go.activeInHierarchy)
			{
				continue;
			}
			var indicatorHere = go.GetComponent<BrochureIndicator>();
			if (indicatorHere != null)
			{
				indicator = indicatorHere;
			}
			var button = go.GetComponent<Button>();
			var text = go.GetComponent<TextMeshProUGUI>();
			var image = go.GetComponent<Image>();
			var field = go.GetComponent<TMP_InputField>();
			var spinner = go.GetComponent<OptionSpinner>();
			if (button == null && text == null && image == null && field == null && spinner == null)
			{
				continue;
			}
			// Hidden by a transparent CanvasGroup above; spinner labels and indicator parts are summed up elsewhere.
			// An input field's own text is shown as the field; a button's label as the button.
			var parent = go.transform.parent;
			var parentField = parent == null ? null : parent.GetComponent<TMP_InputField>();
			bool skip = parentField != null && parentField.textComponent == text;
			bool labelOfButton = parent != null && parent.GetComponent<Button>() != null;
			for (var t = go.transform; t != null && !skip; t = t.parent)
			{
				var group = t.GetComponent<CanvasGroup>();
				skip = (group != null && group.alpha <= 0.01f)
					|| (t != go.transform && (t.GetComponent<OptionSpinner>() != null || t.GetComponent<BrochureIndicator>() != null));
			}
			if (skip)
			{
				continue;
			}
			if (button != null)
			{
				if (button.name.StartsWith("Brochure"))
				{
					brochures.Add(button);
				}
				var label = go.GetComponentInChildren<TextMeshProUGUI>();
				string value = label == null || !label.enabled || label.text == go.name ? "" : " " + Quote(label.text);
				if (image != null)
				{
					value += Describe(image, false);
				}
				value += button.enabled && button.interactable ? " interactable" : " not interactable";
				Add(items, "button " + go.name, value);
			}
			else if (field != null)
			{
				Add(items, "input " + go.name, ": " + Quote(field.text) + (field.interactable ? "" : " (locked)"));
			}
			else if (spinner != null)
			{
				int index = spinner.selectedIndex;
				string value = index < spinner.optionDefs.Count ? spinner.optionDefs[index].label : "";
				Add(items, "spinner " + go.name, ": " + value);
			}
			else if (text != null)
			{
				if (text.enabled && !labelOfButton && !string.IsNullOrEmpty(text.text))
				{
					Add(items, "text " + Path(go), ": " + Quote(text.text));
				}
			}
			else if (image != null && indicatorHere == null && image.enabled && VisibleAlpha(image) > 0.01f)
			{
				Add(items, "image " + Path(go), ":" + Describe(image, true));
			}
		}
		var marker = indicator == null ? null : indicator.GetComponent<Image>();
		if (marker != null && VisibleAlpha(marker) > 0.01f)
		{
			var position = indicator.transform.position;
			var nearest = brochures.OrderBy(b => (b.transform.position - position).sqrMagnitude).FirstOrDefault();
			var sprite = marker.sprite;
			items["indicator"] = " at " + (nearest == null ? "?" : nearest.name) + (sprite == null ? "" : " (" + sprite.name + ")");
		}
	}

	/// <summary>The alpha drawn: CrossFadeAlpha fades the renderer's alpha, apart from the colour.</summary>
	static float VisibleAlpha(Image image)
	{
		return image.color.a * image.canvasRenderer.GetAlpha();
	}

	static void Add(Dictionary<string, string> items, string key, string value)
	{
		string unique = key;
		for (int n = 2; items.ContainsKey(unique); n++)
		{
			unique = key + " #" + n;
		}
		items[unique] = value;
	}

	static string Describe(Image image, bool always)
	{
		string value = image.sprite == null ? "" : " " + image.sprite.name;
		Color colour = image.color;
		colour.a = VisibleAlpha(image);
		Color32 c = colour;
		if (always || c.r != 255 || c.g != 255 || c.b != 255 || c.a != 255)
		{
			value += string.Format(" #{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
		}
		return value;
	}

	static string Path(GameObject go)
	{
		string path = go.name;
		for (var t = go.transform.parent; t != null; t = t.parent)
		{
			path = t.name + "/" + path;
		}
		return path;
	}

	static string Quote(string text)
	{
		return "\"" + text.Replace("\r", "").Replace("\n", "\\n") + "\"";
	}
}
