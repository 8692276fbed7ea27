/*
 * Tests shared library code. `I18nTests` writes gettext .mo catalogs under a temporary resources
 * root and checks contexts, plurals, right-to-left shaping, formatting and the translation of
 * marked strings when a scene loads. `WidgetTests` builds the option spinner and keyboard keys
 * inside loaded scenes and drives them with input and game time. `NetworkTests` starts a test
 * server for each test and runs the item buffer and session uploader as coroutines on a runner
 * object. Callbacks in those tests record errors and title returns for the asserts. Each class
 * owns a TestWorld and disposes it afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GameCommon;
using GameCommon.Aptitude;
using GameCommon.Dialogs;
using GameMetricsApi;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace LibraryTests;

public class Labelled : MonoBehaviour
{
	/// <summary>
	/// A marked string with text after the closing parenthesis; the scene test expects it to take
	/// the "lbl" context translation of "Hello".
	/// </summary>
	public string label = "_(Hello)lbl";
	/// <summary>
	/// Unmarked, so a scene load must leave it as written.
	/// </summary>
	public string plain = "Save";
	/// <summary>
	/// A marked string inside a list, so translation has to reach collection elements as well as
	/// plain fields.
	/// </summary>
	public List<string> list = new List<string> { "_(Save)" };
}

[Collection("Engine")]
public class I18nTests : IDisposable
{
	readonly TestWorld world = new TestWorld();
	/// <summary>
	/// Saved so Dispose can point resources back at the original root.
	/// </summary>
	readonly string oldRoot = Resources.rootPath;

	public I18nTests()
	{
		string root = Path.Combine(world.DataDir, "Resources");
		Catalog(root, "de_DE", new Dictionary<string, string> {
			{ "Save", "Speichern" }, { "lbl\u0004Hello", "Hallo" }, { "{0} item\0{0} items", "{0} Ding\0{0} Dinge" } });
		Catalog(root, "ar_EG", new Dictionary<string, string> { { "Hello <b>{0}</b>", "مرحبا <b>{0}</b>" } });
		Resources.rootPath = root;
	}

	static void Catalog(string root, string locale, Dictionary<string, string> entries)
	{
		// Catalogs are looked up under i18n/<locale>/LC_MESSAGES with the domain name as the file
		// name.
		string dir = Path.Combine(root, "i18n", locale, "LC_MESSAGES");
		Directory.CreateDirectory(dir);
		TestWorld.WriteMo(Path.Combine(dir, "skyrisecity.mo"), entries);
	}

	public void Dispose()
	{
		I18n.ChangeLocale("en_GB");
		Resources.rootPath = oldRoot;
		world.Dispose();
	}

	[Fact]
	public void CatalogLocaleTranslatesWithContextAndPlural()
	{
		I18n.ChangeLocale("de_DE");
		Assert.Equal("Speichern", I18n._("Save"));
		Assert.Equal("Hallo", I18n._("lbl", "Hello"));
		// A message with no entry in the catalog comes back untranslated.
		Assert.Equal("Hello", I18n._("Hello"));
		// The plural form follows the count: 1 gives the singular entry and 3 the plural one.
		Assert.Equal("{0} Ding", I18n._n("{0} item", "{0} items", 1));
		Assert.Equal("{0} Dinge", I18n._n("{0} item", "{0} items", 3));

		// No catalog: the previous locale stays.
		Assert.ThrowsAny<Exception>(() => I18n.ChangeLocale("fr_FR"));
		Assert.Equal("de_DE", I18n.currentLocale);
		Assert.Equal("Speichern", I18n._("Save"));

		I18n.ChangeLocale("en_GB");
		Assert.Equal("Save", I18n._("Save"));
	}

	[Fact]
	public void RightToLeftTextIsShapedAndReversedAndThaiAdjusted()
	{
		// The Thai adjustment applies under the default en_GB locale as well, before any locale
		// change.
		Assert.Equal("\u0E01\uF70A", I18n._("\u0E01\u0E48"));

		I18n.ChangeLocale("ar_EG");
		// مرحبا shaped (initial, final, initial, medial, final) and reversed; tag and placeholder kept.
		Assert.Equal("<b>{0}</b> \uFE8E\uFE92\uFEA3\uFEAE\uFEE3", I18n._("Hello <b>{0}</b>"));
		// Passing true returns the catalog text without shaping or reversal.
		Assert.Equal("مرحبا <b>{0}</b>", I18n._("Hello <b>{0}</b>", true));
		Assert.Equal(I18n._("Hello <b>{0}</b>"), I18n.TranslateMarkedString("Hello <b>{0}</b>"));
	}

	[Fact]
	public void FormatStringFollowsRightToLeftRules()
	{
		var culture = CultureInfo.CurrentCulture;
		// Fixes the decimal separator so the formatted numbers are the same on any machine.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		try
		{
			I18n.ChangeLocale("ar_EG");
			// Under ar_EG the expected strings show numbers and argument order rearranged for
			// right-to-left display, while a string argument is kept as written. A leading true
			// turns this off, giving "3/10".
			Assert.Equal("21:50", I18n.FormatString("{0:d2}:{1:d2}", 5, 12));
			Assert.Equal("01/3", I18n.FormatString("{0}/{1}", 3, 10));
			Assert.Equal("05.1 deadbeef 21", I18n.FormatString("{0} {1} {2}", 1.5f, "deadbeef", 12));
			Assert.Equal("3/10", I18n.FormatString("{0}/{1}", true, 3, 10));
			I18n.ChangeLocale("en_GB");
			Assert.Equal("05:12", I18n.FormatString("{0:d2}:{1:d2}", 5, 12));
		}
		finally { CultureInfo.CurrentCulture = culture; }
	}

	[Fact]
	public void MarkedSceneStringsAreTranslatedWhenASceneLoads()
	{
		// Initialises the domain and locale before the scene exists, so translation happens as the
		// scene loads.
		I18n.Initialise("skyrisecity", "de_DE");
		TestWorld.LoadScene("I18nScene", () =>
		{
			var go = new GameObject("label");
			go.AddComponent<Labelled>();
			go.AddComponent<TextMeshProUGUI>().text = "_(Save)";
			var hidden = new GameObject("hidden");
			hidden.AddComponent<Labelled>();
			hidden.SetActive(false);
		});
		// A tenth of a second lets the scene finish loading and its strings be translated.
		Host.Run(0.1f);

		var labelled = GameObject.Find("label").GetComponent<Labelled>();
		Assert.Equal(("Hallo", "Save", "Speichern"), (labelled.label, labelled.plain, labelled.list[0]));
		Assert.Equal("Speichern", labelled.GetComponent<TextMeshProUGUI>().text);
		var hidden = SceneManager.GetActiveScene().GetRootGameObjects().Single(g => g.name == "hidden");
		// The inactive object is found through the scene's root objects, since GameObject.Find
		// skips inactive objects, and it is translated too.
		Assert.Equal("Hallo", hidden.GetComponent<Labelled>().label);
	}
}

[Collection("Engine")]
public class WidgetTests : IDisposable
{
	readonly TestWorld world = new TestWorld();

	public void Dispose() { world.Dispose(); }

	static RectTransform Rect(string name, GameObject parent, float height)
	{
		// Every rect is 100 wide; only the height varies, so the spinner's viewport and option
		// sizes set how many options fit.
		var rect = new GameObject(name).AddComponent<RectTransform>();
		rect.SetParent(parent.transform);
		rect.sizeDelta = new Vector2(100, height);
		return rect;
	}

	[Fact]
	public void SpinnerShowsOptionsAroundTheSelectionAndWraps()
	{
		OptionSpinner spinner = null;
		TestWorld.LoadScene("SpinnerScene", () =>
		{
			var root = new GameObject("spinner");
			var template = Rect("template", root, 100);
			template.gameObject.AddComponent<TextMeshProUGUI>();
			template.gameObject.AddComponent<TextWrapper>();
			template.gameObject.SetActive(false);
			spinner = root.AddComponent<OptionSpinner>();
			spinner.optionContainer = Rect("container", root, 100);
			spinner.optionTemplate = template;
			// The viewport is 300 high and each option 100, and the spinner's container shows five
			// labels with the selection in the middle.
			spinner.viewport = Rect("viewport", root, 300);
			foreach (var o in new[] { "A", "B", "C", "D", "عربي" })
				spinner.optionDefs.Add(new OptionSpinner.OptionDef { label = o, value = o.ToLowerInvariant() });
		});
		var labels = spinner.optionContainer.Cast<Transform>().Select(t => t.GetComponent<TextMeshProUGUI>()).ToArray();
		string Shown() => string.Join(" ", labels.Select(l => l.text));

		// The first option is selected and the rest wrap around it: two before, two after. Only
		// the Arabic label is marked right-to-left.
		Assert.Equal("D عربي A B C", Shown());
		Assert.Equal(new[] { false, true, false, false, false }, labels.Select(l => l.isRightToLeftText));

		// Going back from the first option wraps to the last. The labels move at once, but the
		// container starts offset and eases back to the centre within a second.
		spinner.PreviousOption();
		Assert.Equal("عربي", spinner.selectedValue);
		Assert.Equal("C D عربي A B", Shown());
		Assert.True(spinner.optionContainer.localPosition.y > 20); // 0.4 of an option, eased
		Host.Run(1);
		Assert.InRange(spinner.optionContainer.localPosition.y, -1f, 1f); // recentred
		Assert.Equal("عربي", spinner.selectedValue);

		spinner.NextOption();
		Assert.Equal("a", spinner.selectedValue);
		// Setting the value directly recentres the labels on it without easing.
		spinner.selectedValue = "c";
		Assert.Equal("A B C D عربي", Shown());
		// An unknown value throws ArgumentException and keeps the current selection.
		Assert.Throws<ArgumentException>(() => spinner.selectedValue = "zz");
		Assert.Equal("c", spinner.selectedValue);
	}

	[Fact]
	public void KeyboardKeyFollowsTheKeyAndTheDemo()
	{
		var normal = Sprite.Create("normal");
		var pressed = Sprite.Create("pressed");
		KeyboardKey Key(string name, KeyCode code, Color textPressed, bool withText = true)
		{
			var go = new GameObject(name);
			go.AddComponent<Image>().sprite = normal;
			var text = new GameObject(name + "Text");
			text.transform.SetParent(withText ? go.transform : null);
			text.AddComponent<TextMeshProUGUI>().color = Color.white;
			text.AddComponent<TextWrapper>();
			var key = go.AddComponent<KeyboardKey>();
			(key.key, key.normalSprite, key.pressedSprite) = (code, normal, pressed);
			(key.textNormalColour, key.textPressedColour) = (textPressed == Color.clear ? Color.clear : Color.white, textPressed);
			return key;
		}
		KeyboardKey moving = null, dimming = null, bare = null;
		TestWorld.LoadScene("KeyScene", () => { moving = Key("space", KeyCode.Space, Color.clear); dimming = Key("enter", KeyCode.Return, Color.red);
			// The tab key's text has no parent, so that key has no text child and only its sprite
			// is checked.
			bare = Key("tab", KeyCode.Tab, Color.clear, withText: false); });
		var movingText = moving.GetComponentInChildren<TextWrapper>();
		var dimmingText = dimming.GetComponentInChildren<TextWrapper>();
		bool Down(KeyboardKey k) => k.GetComponent<Image>().sprite == pressed;

		Host.KeyDown(KeyCode.Space);
		Host.KeyDown(KeyCode.Return);
		Host.KeyDown(KeyCode.Tab);
		Host.Frame();
		Assert.True(Down(moving) && Down(dimming) && Down(bare));
		Assert.Equal(-20f, movingText.transform.localPosition.y);
		Assert.Equal((Color.red, 0f), (dimmingText.color, dimmingText.transform.localPosition.y));

		Host.KeyUp(KeyCode.Space);
		Host.KeyUp(KeyCode.Return);
		Host.KeyUp(KeyCode.Tab);
		Host.Frame();
		Assert.False(Down(moving) || Down(dimming) || Down(bare));
		Assert.Equal(0f, movingText.transform.localPosition.y);
		Assert.Equal(Color.white, dimmingText.color);

		// With a 0.4 s step the demo starts released and toggles at each step, giving false, true,
		// false, true. After StopDemo the key ends released with its text back in place.
		moving.StartCoroutine(moving.StartDemo(0.4f));
		var states = new List<bool> { Down(moving) };
		for (int i = 0; i < 3; i++) { Host.Run(0.4f); states.Add(Down(moving)); }
		Assert.Equal(new[] { false, true, false, true }, states);
		moving.StopDemo();
		Host.Run(1);
		Assert.False(Down(moving));
		Assert.Equal(0f, movingText.transform.localPosition.y);
	}
}

[Collection("Engine")]
public class NetworkTests : IDisposable
{
	const string Level = "numeracy";
	/// <summary>
	/// Each test gets its own server, plus a runner whose coroutines play the buffer and uploader
	/// steps.
	/// </summary>
	readonly TestWorld world = new TestWorld().StartServer();
	readonly Runner runner = new GameObject("runner").AddComponent<Runner>();
	/// <summary>
	/// Messages passed to the buffer's error callback, and the count of calls to its title-return
	/// callback.
	/// </summary>
	readonly List<string> errors = new List<string>();
	int returns;

	public void Dispose() { world.Dispose(); }

	class Factory : IItemFactory<NumeracySequence, int>
	{
		/// <summary>
		/// An item with this id makes parsing throw, so a test can feed the buffer a bad item; 0
		/// rejects nothing the tests send.
		/// </summary>
		public int reject;
		public NumeracySequence FromResponseItem(AptitudeResponse.Item item)
		{
			if (item.id == reject) throw new ItemParseException("rejected");
			var values = item.data["values"];
			return new NumeracySequence { id = item.id, missingIndex = (int)item.data["missing_index"],
				values = Enumerable.Range(0, values.Count).Select(i => (int)values[i]).ToArray() };
		}
		public string AnswerToString(int answer) => answer.ToString();
		/// <summary>
		/// Text that is not an integer throws ItemParseException instead of returning a default.
		/// </summary>
		public int AnswerFromString(string text) => int.TryParse(text, out int a) ? a : throw new ItemParseException(text);
	}

	/// <summary>
	/// The buffer's callbacks return coroutines, so each action is wrapped as a routine that runs
	/// once and ends.
	/// </summary>
	static IEnumerator Do(Action action) { action(); yield break; }

	static IEnumerator Late(IEnumerator routine)
	{
		// Delays a routine by half a second of game time to stand for a slow network.
		yield return new WaitForSeconds(0.5f);
		yield return routine;
	}

	API NewApi(string sessionKey = null)
	{
		var api = new API("apt", "1.30.0", world.Url, null);
		// Validating with a null key starts a new session for the player, unless a session key is
		// passed in.
		api.CreateSession("alice", sessionKey ?? (string)TestWorld.Wait(api.ValidateSession("alice", null, null)).serverResponse["session_key"]);
		return api;
	}

	/// <summary>
	/// The starter decides how background sends run. The two numbers and the contact address are
	/// passed as they stand, and a wrong reply is rejected by the factory.
	/// </summary>
	ItemBuffer<NumeracySequence, int> Buffer(API api, Func<IEnumerator, YieldInstruction> starter, int reject = 0) =>
		new ItemBuffer<NumeracySequence, int>(api, Level, m => Do(() => errors.Add(m)), () => Do(() => returns++),
			starter, new Factory { reject = reject }, 0, 6, "help@example.com");

	static int Correct(NumeracySequence item) => item.values[item.missingIndex];

	static int[] ServerItems(API api, string action)
	{
		// Ids of the items the server lists for the action; after a level, "resume" lists only the
		// items still unanswered.
		var items = TestWorld.Wait(api.AptitudeRequest(action, Level)).serverResponse["items"];
		return Enumerable.Range(0, items.Count).Select(i => (int)items[i]["id"]).ToArray();
	}

	/// <summary>
	/// While answers are waiting to be sent they sit in this file; it exists after each Answer and
	/// is gone after End.
	/// </summary>
	string AnswersFile => Path.Combine(world.DataDir, ".answers");

	[Fact]
	public void ItemBufferPlaysEveryItemAndSendsEveryAnswer()
	{
		var api = NewApi();
		// A slow network: each send goes out late, so the player runs out of items and waits.
		var buffer = Buffer(api, routine => runner.StartCoroutine(Late(routine)));
		TestWorld.RunToEnd(runner, buffer.Begin());
		var seen = new List<int>();
		while (!buffer.itemsCompleted)
		{
			seen.Add(buffer.currentItem.id);
			buffer.Answer(Correct(buffer.currentItem));
			Assert.True(File.Exists(AnswersFile));
			TestWorld.RunToEnd(runner, buffer.Advance());
		}
		TestWorld.RunToEnd(runner, buffer.End());

		Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, seen);
		Assert.False(File.Exists(AnswersFile));
		Assert.Empty(ServerItems(api, "resume"));
		Assert.Empty(errors);
	}

	[Fact]
	public void ItemBufferSendsTheAnswersAfterASkippedItem()
	{
		var api = NewApi();
		var buffer = Buffer(api, runner.StartCoroutine);
		TestWorld.RunToEnd(runner, buffer.Begin());
		// Advancing without an answer skips the item, so the server still lists it as unanswered
		// at the end.
		TestWorld.RunToEnd(runner, buffer.Advance()); // item 1 skipped: nothing to send
		while (!buffer.itemsCompleted)
		{
			buffer.Answer(Correct(buffer.currentItem));
			TestWorld.RunToEnd(runner, buffer.Advance());
		}
		TestWorld.RunToEnd(runner, buffer.End());

		Assert.Equal(new[] { 1 }, ServerItems(api, "resume"));
		Assert.Empty(errors);
	}

	[Fact]
	public void ResumeReplaysSavedAnswersAndSkipsAnsweredItems()
	{
		var api = NewApi();
		// The game closes before any background send goes out.
		var first = Buffer(api, routine => null);
		TestWorld.RunToEnd(runner, first.Begin());
		// Three answers, but only two advances: the buffer stops on item 3 with its answer saved.
		for (int i = 0; i < 3; i++)
		{
			first.Answer(Correct(first.currentItem));
			if (i < 2) TestWorld.RunToEnd(runner, first.Advance());
		}

		var resumed = Buffer(api, runner.StartCoroutine);
		TestWorld.RunToEnd(runner, resumed.Resume());
		// Resume sends the saved answers for items 1 to 3 and continues at item 4, which has item
		// number 3.
		Assert.Equal((4, 3), (resumed.currentItem.id, resumed.itemNumber));
		Assert.Equal(new[] { 4, 5, 6 }, ServerItems(api, "resume"));
		Assert.Empty(errors);
	}

	[Fact]
	public void ItemBufferErrorsReachTheErrorShowerAndTitleReturner()
	{
		// An unknown session makes Begin fail. The runner's coroutines are stopped once the
		// title-return callback has run, and the one error carries code A1012 and the contact
		// address.
		runner.StartCoroutine(Buffer(NewApi("no-such-session"), runner.StartCoroutine).Begin());
		Assert.True(TestWorld.Pump(() => returns == 1));
		runner.StopAllCoroutines();
		Assert.Contains("A1012", Assert.Single(errors));
		Assert.Contains("help@example.com", errors[0]);

		// Rejecting item 2 gives an L004 error and a second title return.
		TestWorld.RunToEnd(runner, Buffer(NewApi(), runner.StartCoroutine, reject: 2).Begin());
		Assert.Equal(2, returns);
		Assert.Contains("L004", errors[1]);
	}

	[Fact]
	public void SessionIsUploadedOrKeptUntilTheServerIsBack()
	{
		var api = NewApi();
		string dir = Path.Combine(world.DataDir, "sessions");
		int offline = 0;
		var uploader = new SessionUploader(api, dir, null, () => offline++);
		Func<INetworkResponse> validate = () => TestWorld.Wait(new API("apt", "1.30.0", world.Url, null).ValidateSession("alice", null, null));

		// The first upload succeeds and leaves no saved sessions; validating again returns the
		// same session key.
		api.Log("start", "practice");
		TestWorld.RunToEnd(runner, uploader.UploadSession());
		Assert.Equal((true, SessionUploader.Result.Success, 0), (uploader.uploadSuccessful, uploader.uploadResult, uploader.CountSavedSessions()));
		var reply = validate();
		Assert.Equal((1015, api.sessionKey), (reply.GetApiCode(), (string)reply.serverResponse["session_key"]));

		// With the server stopped the upload is a connectivity error: the session is saved to the
		// folder and the offline callback runs once.
		world.Server.Stop();
		api.Log("end", "practice");
		TestWorld.RunToEnd(runner, uploader.UploadSession());
		Assert.Equal((false, SessionUploader.Result.ConnectivityError, 1, 1),
			(uploader.uploadSuccessful, uploader.uploadResult, uploader.CountSavedSessions(), offline));

		world.Server.Start(world.Port);
		// UploadSavedSessions sends the saved file once the server is back and empties the folder.
		TestWorld.RunToEnd(runner, uploader.UploadSavedSessions());
		Assert.Equal((true, SessionUploader.Result.Success, 0), (uploader.uploadSuccessful, uploader.uploadResult, uploader.CountSavedSessions()));
		Assert.Equal(1014, validate().GetApiCode()); // the practice level ended: a new session

		// An unknown session gets a server error. The session is still saved, but the offline
		// count stays at 1, so only connectivity failures call that callback.
		var unknown = new SessionUploader(NewApi("no-such-session"), Path.Combine(world.DataDir, "other"), null, () => offline++);
		TestWorld.RunToEnd(runner, unknown.UploadSession());
		Assert.Equal((false, SessionUploader.Result.ServerError, 1, 1),
			(unknown.uploadSuccessful, unknown.uploadResult, unknown.CountSavedSessions(), offline));
	}
}
