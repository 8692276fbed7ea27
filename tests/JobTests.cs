/*
 * Plays the game's scenes end to end through a text console and unit-tests single components.
 * `Game` sends console commands and steps frames until an expected line appears in the captured
 * output. It keeps a cursor so each wait only matches text printed after the previous match,
 * command or scene load. `JobTests` clears saved sessions, prefs, the saved login, session info
 * and locale before each test, and restores the server and locale afterwards. Some tests prepare
 * server sessions directly through the metrics API before starting a scene. `ComponentTests`
 * builds components on bare game objects and checks them as frames and game time advance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameCommon;
using GameMetricsApi;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace GameJobs;

/// <summary>The game played through the example's console in real time; what it prints is read back in order.</summary>
sealed class Game
{
	/// <summary>
	/// Every line the console prints lands here; News and See slice the underlying StringBuilder
	/// from the `seen` offset rather than copying the whole text.
	/// </summary>
	readonly StringWriter output = new StringWriter();
	readonly GameConsole console;
	/// <summary>
	/// Offset into the output: text before it is treated as consumed. Do and Load move it to the
	/// current end, and See moves it just past the line it matched.
	/// </summary>
	int seen;

	public Game(string scene)
	{
		// The console writes into `output` before the first scene loads, so lines printed while
		// that scene starts are still there for the first See.
		console = new GameConsole(output);
		Load(scene);
	}

	/// <summary>What was printed since the last command or the last line seen.</summary>
	public string News => output.GetStringBuilder().ToString(seen, output.GetStringBuilder().Length - seen);

	public void Load(string scene)
	{
		// Moving the cursor first keeps lines left over from the previous scene from satisfying a
		// wait meant for the new one.
		seen = output.GetStringBuilder().Length;
		SceneManager.LoadScene(scene);
	}

	/// <summary>Runs commands; none of them may be refused (refusals print an indented line).</summary>
	public void Do(params string[] commands)
	{
		// The cursor is reset before the commands, so at the assertion News holds only what these
		// commands printed; a line containing the refusal marker fails the test at once.
		seen = output.GetStringBuilder().Length;
		foreach (var command in commands) console.Execute(command);
		Assert.DoesNotContain("]   ", News);
	}

	/// <summary>Frames until a line holding text is printed; returns what was printed up to the end of that line.</summary>
	public string See(string text, double seconds = 20)
	{
		string news = null;
		int at = -1;
		// The predicate runs once per pumped frame and stores the snapshot and match index it
		// used. The code below therefore works on exactly the text that matched, even if more is
		// printed afterwards.
		if (!TestWorld.Pump(() => (at = (news = News).IndexOf(text, StringComparison.Ordinal)) >= 0, seconds, console.Frame))
		{
			// On timeout the whole output is used, not just News, and only its last 4000
			// characters go into the failure message.
			string all = output.ToString();
			Assert.Fail("never printed: " + text + "\nlast printed:\n" + all.Substring(Math.Max(0, all.Length - 4000)));
		}
		// For example, with news "a\nbutton X\nc" and text "button X", at is 2 and the newline is
		// at 10, so end is 11. See then returns "a\nbutton X". If the matched line has no newline
		// yet, IndexOf gives -1, end becomes 0, the cursor stays put and an empty string is
		// returned.
		int end = news.IndexOf('\n', at) + 1;
		// `news` began at the old cursor, so adding `end` puts the cursor just after the matched
		// line.
		seen += end;
		// The result holds everything since the cursor, not just the matched line, so callers such
		// as Sequence can scan earlier lines too.
		return news.Substring(0, end).TrimEnd();
	}

	public void Run(float seconds)
	{
		float end = Time.time + seconds;
		// There is no time limit; only game time reaching `end` stops the pumping, so `seconds` is
		// measured in game time.
		TestWorld.Pump(() => Time.time >= end, double.PositiveInfinity, console.Frame);
	}

	/// <summary>From the title screen to the login box: Play, then OK on the welcome.</summary>
	public void ToLogin()
	{
		Do("click Play");
		See("text IntroDialog/Message: \"Welcome to BrimeDex Trial App.");
		Do("click OK");
	}

	public void SignIn(string player)
	{
		// Waiting for the placeholder makes sure the login box is on screen before anything is
		// typed into it.
		See("text LoginBox/Username/Placeholder: \"Enter your username\"");
		Do("type Username " + player, "click LoginOK");
	}

	/// <summary>The five instruction boxes, each dismissed by a tap, then the offer to read them again.</summary>
	public void Instructions(string holder)
	{
		// Boxes are awaited by name, Box1 to Box5 under the given holder, and each is dismissed
		// with a tap before the next one is expected.
		for (int box = 1; box <= 5; box++)
		{
			See("text " + holder + "/Box" + box + ":");
			Do("tap");
		}
		See("text RepeatDialog/Message: \"Would you like to read the instructions again?\"");
	}

	/// <summary>The brochures the next sequence lights up, read from the indicator, once they can be tapped.</summary>
	public int[] Sequence()
	{
		// The indicator lines come before the line saying Brochure0 is interactable, so the
		// returned text holds the whole sequence. Matches keep print order, and only a single
		// digit is read, so "indicator at Brochure2 (include)" yields 2.
		string shown = See("button Brochure0 interactable");
		return Regex.Matches(shown, @"indicator at Brochure(\d) \(include\)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
	}

	public void Tap(params int[] brochures)
	{
		foreach (int brochure in brochures)
		{
			Do("click Brochure" + brochure);
			// Each click is followed by a tenth of a second of game time, so the level sees
			// separate taps.
			Run(0.1f);
		}
	}
}

/// <summary>
/// Sharing the "Engine" collection makes xunit run these classes one at a time, since they share
/// one engine and data folder.
/// </summary>
[Collection("Engine")]
public class JobTests : IDisposable
{
	static readonly string Data = Shared.DataDir;

	// The example's scenes, once: the tests that register scenes of the same names put them back.
	static JobTests() => Scenes.Register();

	public JobTests()
	{
		// Points persistent data at the shared folder and deletes session files, the prefs file
		// and the saved login, so every test starts as a first run.
		Host.Reset();
		Application.persistentDataPath = Data;
		// The prefs path is appended whether or not it exists; File.Delete does not throw for a
		// missing file.
		foreach (var file in Directory.GetFiles(Data, "session_*.json").Append(Path.Combine(Data, "playerprefs")))
			File.Delete(file);
		SCSavedLogin.Delete(Data);
		SessionInfo.instance.Clear();
		I18n.ChangeLocale("en_GB");
	}

	public void Dispose()
	{
		Host.Reset();
		// Tests switch the server off or swap in another one, so the shared server is put back for
		// the next test.
		Shared.Serve(Shared.Server);
		I18n.ChangeLocale("en_GB");
	}

	/// <summary>
	/// A client separate from the game's own API instance, used to inspect or prepare server state
	/// directly.
	/// </summary>
	static API NewApi() => new API(GlobalConsts.GAME_ID_PERSONALITY, GlobalConsts.VERSION_NUMBER, Shared.Url, null);

	/// <summary>
	/// Returns the API code of a validation reply; the asserts that use it explain their expected
	/// codes in their own comments.
	/// </summary>
	static int? Validate(string player, string sessionKey) => TestWorld.Wait(NewApi().ValidateSession(player, sessionKey, null)).GetApiCode();

	/// <summary>A session whose practice level was started on another run: its saved file, or uploaded.</summary>
	static string StartedSession(string player, bool upload)
	{
		var api = NewApi();
		// Validating with an empty session key returns the key of a new session for the player.
		string key = (string)TestWorld.Wait(api.ValidateSession(player, "", null)).serverResponse["session_key"];
		api.CreateSession(player, key);
		api.Log("start", GlobalConsts.LEVEL_PRACTICE);
		// Without upload, the saved file stays in the data folder as a session file for the game
		// to find at its next sign-in.
		string file = api.SaveSession(Data);
		if (upload)
		{
			Assert.True(TestWorld.Wait(api.UploadSession(File.ReadAllText(file))).ok);
			// After a successful upload the file is deleted, so only the server holds the started
			// level.
			File.Delete(file);
		}
		return key;
	}

	/// <summary>What a successful sign-in leaves (the title screen's part), for tests that start later in the game.</summary>
	static string SignedIn(string player)
	{
		// Uses the game's own API instance, so the scene later finds this session already created.
		var reply = TestWorld.Wait(SCAPI.personalityInstance.ValidateSession(player, "", null));
		string key = (string)reply.serverResponse["session_key"];
		SCAPI.personalityInstance.CreateSession(player, key);
		SessionFiller.FillSessionInfo(reply, 1014, player, key);
		SCSavedLogin.Save(Data, player, key, null);
		return key;
	}

	static string[] SessionFiles() => Directory.GetFiles(Data, "session_*.json");

	[Fact]
	public void StartScreenSetsTheLanguageWarnsOfALowSpecAndOpensTheTitle()
	{
		// A low memory figure makes the start screen show the spec warning; the finally block
		// restores 8192 so other tests see the normal value.
		SystemInfo.systemMemorySize = 1024;
		try
		{
			var game = new Game("StartScreen");
			game.See("spinner Language: English");
			game.Do("click NextLanguage");
			game.See("spinner Language: Deutsch");
			game.Do("click Continue");
			game.See("text SpecDialog/Message:");
			// The locale has already changed when the spec dialog appears, so Continue applied the
			// spinner's choice before the warning.
			Assert.Equal("de_DE", I18n.currentLocale);
			game.Do("click SpecOK");
			game.See("scene TitleScreen");
		}
		finally
		{
			SystemInfo.systemMemorySize = 8192;
		}
	}

	[Fact]
	public void TitleScreenShowsCreditsThenTheWelcomeAndTheLoginBox()
	{
		var game = new Game("TitleScreen");
		game.See("image Title/Logo: logo #FFFFFFFF");
		game.Do("click Credits");
		game.See("text CreditsDialog/Message: \"BrimeDex Trial App (v1.30.3)");
		game.Do("click CreditsOK");
		game.See("hidden text CreditsDialog/Message");
		game.ToLogin();
		game.See("input Username: \"\"");
		game.See("button LoginOK \"OK\" interactable");
		game.See("text LoginBox/Username/Placeholder: \"Enter your username\"");
	}

	[Fact]
	public void TermsDeclinedForgetTheLoginAndAcceptedLeadToThePracticeLevel()
	{
		var game = new Game("TitleScreen");
		game.ToLogin();
		game.SignIn("p1");
		game.See("text LoginBox/Validation: \"Starting assessment...\"");
		game.See("text Plaque/TermsDialog/Message: \"Terms and conditions");
		// The login is saved as soon as sign-in starts, before the terms are answered. Declining
		// deletes it again, as the next assertion shows.
		Assert.Equal("p1", SCSavedLogin.Load(Data).playerKey);

		game.Do("click Decline");
		game.See("scene TitleScreen");
		Assert.Null(SCSavedLogin.Load(Data));

		game.ToLogin();
		game.SignIn("p1");
		game.See("text Plaque/TermsDialog/Message:");
		game.Do("click Accept");
		game.See("text InstructionDialog/Message: \"• This is a practice version");
		game.Do("click InstructionsOK");
		game.See("text HonestyDialog/Message: \"I understand and agree");
		game.Do("click Agree");
		game.See("scene PracticeLevel");
	}

	[Fact]
	public void SignInErrorsShowTheirMessageAndLetThePlayerTypeAgain()
	{
		var game = new Game("TitleScreen");
		game.ToLogin();
		game.SignIn("");
		// An empty name sends nothing; a full second passes without any wait message.
		game.Run(1);
		Assert.DoesNotContain("Please wait", game.News);

		// An unknown or finished player types again; the other is sent again as it is, until Back.
		foreach (var (player, message) in new[] { ("nobody", "Username not recognized"),
			("done", "You have already taken this assessment!"), ("odd", "There was an error verifying your username (Code A1099)") })
		{
			game.Do("type Username " + player, "click LoginOK");
			game.See("text LoginBox/Error: \"" + message);
			// The second LoginOK dismisses the error. For "nobody" and "done" the field comes back
			// empty and open; for "odd" it stays locked with the name, and the same error returns.
			game.Do("click LoginOK");
			if (player != "odd")
			{
				Assert.EndsWith("input Username: \"\"", game.See("input Username:"));
				continue;
			}
			game.See("input Username: \"" + player + "\" (locked)");
			game.See("text LoginBox/Error: \"" + message);
			game.Do("click Back");
			game.See("scene TitleScreen");
			game.ToLogin();
			game.See("input Username: \"\"");
		}
	}

	[Fact]
	public void SignInWithoutAReplyRetriesAndAnOutdatedVersionSendsToTheDownload()
	{
		var game = new Game("TitleScreen");
		game.ToLogin();
		// With no server the sign-in gets no reply at all and shows the connection error.
		Shared.Serve(null);
		game.SignIn("p2");
		game.See("text LoginBox/Error: \"Please check your internet connection or try again later.\"");

		// The replacement server reports "9.0", so the retry sent by LoginOK, with the name still
		// locked, gets the outdated-version answer.
		Shared.Serve(new MetricsServer(Shared.PlayersFile, "9.0") { Log = null });
		game.Do("click LoginOK");
		game.See("input Username: \"p2\" (locked)");
		game.See("text LoginBox/Error: \"You are using an older version of the assessment and must update");
		game.Do("click LoginOK");
		game.See("hidden text LoginBox/Error");
		// Confirming that message opens the download address and asks the application to quit.
		Assert.Equal("http://127.0.0.1/download", Application.lastOpenedUrl);
		Assert.True(Application.quitRequested);
	}

	[Fact]
	public void SavedLoginIsOfferedOnTheNextStartToResumeTheLevelOrDiscard()
	{
		// The level was started and uploaded in an earlier run and the login was saved, so the
		// title screen offers to resume it.
		string key = StartedSession("p3", upload: true);
		SCSavedLogin.Save(Data, "p3", key, null);
		var game = new Game("TitleScreen");
		game.ToLogin();
		game.See("text ResumeDialog/Message: \"You have a saved assessment with username \"p3\"");
		game.Do("click Resume");
		game.See("text LoginBox/Validation: \"Resuming assessment...\"");
		// Resuming skips the terms dialog, and the saved login keeps the same session key.
		Assert.DoesNotContain("TermsDialog", game.See("scene PracticeLevel"));
		Assert.Equal(key, SCSavedLogin.Load(Data).sessionKeyPrs);

		Host.Reset();
		game = new Game("TitleScreen");
		game.ToLogin();
		game.See("text ResumeDialog/Message:");
		// Discard deletes the saved login without a sign-in request: no wait message appears
		// within a second.
		game.Do("click Discard");
		game.Run(1);
		Assert.DoesNotContain("Please wait", game.News);
		Assert.Null(SCSavedLogin.Load(Data));
	}

	[Fact]
	public void DeepLinkFillsAndLocksTheLoginFields()
	{
		var game = new Game("StartScreen");
		game.See("button Continue");
		// The deep link is handled before Continue, and its user and pin later show as locked
		// login fields.
		game.Do("deeplink trialapp://login?user=pin1&encrypt=1234", "click Continue");
		game.See("scene TitleScreen");
		game.ToLogin();
		game.See("input Username: \"pin1\" (locked)");
		game.See("input Pin: \"1234\" (locked)");
		game.See("text LoginBox/Validation: \"Starting assessment...\"");
	}

	[Fact]
	public void SavedSessionsAreUploadedBeforeSignInAndRetriedAfterAFailure()
	{
		// Leaves an unuploaded session file and turns the server off. The game tries to upload
		// that file before sign-in, locking the empty name field and showing the connection error.
		StartedSession("p4", upload: false);
		Shared.Serve(null);
		var game = new Game("TitleScreen");
		game.ToLogin();
		game.See("input Username: \"\" (locked)");
		game.See("text LoginBox/Error: \"Please check your internet connection\"");
		Assert.Single(SessionFiles());

		Shared.Serve(Shared.Server);
		// With the server back, LoginOK retries the upload, which removes the file and opens the
		// field again.
		game.Do("click LoginOK");
		// The newline in the pattern requires the line to end right after the empty quotes, so a
		// "(locked)" line cannot match.
		game.See("input Username: \"\"\n"); // open for typing again
		Assert.Empty(SessionFiles());
		Assert.Equal(1015, Validate("p4", "")); // its level started
	}

	[Fact]
	public void PracticeLevelIsPlayedUploadedAndSummarised()
	{
		string key = SignedIn("p5");
		var exceptions = new List<string>();
		// Collects exceptions logged while the level runs; the test ends by requiring none.
		Application.logMessageReceived += (text, trace, type) => { if (type == LogType.Exception) exceptions.Add(text); };
		var game = new Game("PracticeLevel");
		game.Do("click Brochure0"); // while the level loads: ignored
		game.Instructions("DesktopInstructions");
		// RepeatYes shows all five boxes again before RepeatNo starts the level.
		game.Do("click RepeatYes");
		game.Instructions("DesktopInstructions");
		game.Do("click RepeatNo");

		var first = game.Sequence();
		Assert.Equal(3, first.Length);
		game.Tap(first);
		game.See("indicator at Brochure" + first[^1] + " (correct)");

		var second = game.Sequence();
		Assert.Equal(4, second.Length);
		// Adding one modulo 4 always picks a brochure other than the first one lit; for example,
		// if the sequence starts at 3, brochure 0 is tapped. The first tap is therefore wrong.
		game.Tap((second[0] + 1) % 4);
		game.See("(wrong)");

		var third = game.Sequence();
		Assert.Equal(4, third.Length);
		// The full sequence plus one extra tap of its first brochure ends this round as wrong.
		game.Tap(third.Append(third[0]).ToArray());
		game.See("(wrong)");

		game.See("text LevelSummary/Title:");
		game.See("button Finish interactable");
		game.Do("click Finish");
		game.See("scene GameSummary");
		Assert.True(SessionInfo.instance.lastSessionUploadSuccessful);
		// Finish uploads the session; the server's code for that key is checked against the value
		// the comment explains.
		Assert.Equal(1014, Validate("p5", key)); // that session is complete
		Assert.Empty(exceptions);
	}

	[Fact]
	public void HelpReplaysTheInstructionsAndMuteIsRememberedOnTheNextStart()
	{
		var game = new Game("PracticeLevel");
		game.Instructions("DesktopInstructions");
		game.Do("click RepeatNo");
		game.Do("click Help");
		// Help stays disabled while its own copy of the instructions is showing and comes back
		// once they are dismissed.
		game.See("button Help not interactable");
		game.Instructions("DesktopHelpInstructions");
		game.Do("click RepeatNo");
		game.See("button Help interactable");

		game.Do("click Mute");
		game.See("button Mute muted interactable");
		Assert.Equal(0f, AudioListener.volume);

		// A new game after a reset starts muted, so the mute choice outlived the first game.
		// Toggling again brings the volume back to 1.
		Host.Reset();
		game = new Game("PracticeLevel");
		game.See("button Mute muted interactable");
		Assert.Equal(0f, AudioListener.volume);
		game.Do("click Mute");
		game.See("button Mute sound interactable");
		Assert.Equal(1f, AudioListener.volume);
	}

	[Fact]
	public void GameSummaryRetriesTheUploadThenThanksAndReturnsToTheTitle()
	{
		SignedIn("p6");
		SessionInfo.instance.RecordLevelCompleted(GlobalConsts.LEVEL_PRACTICE);
		// With no server the summary's upload fails: an error dialog appears and the saved login
		// is kept for a later retry.
		Shared.Serve(null);
		var game = new Game("GameSummary");
		game.See("text ErrorDialog/Message: \"There was a problem sending your results. Please check your internet connection.\"");
		Assert.NotNull(SCSavedLogin.Load(Data));

		Shared.Serve(Shared.Server);
		// ErrorOK retries the upload against the restored server; on success the saved login and
		// session files are gone.
		game.Do("click ErrorOK");
		game.See("text ThankYouDialog/Message: \"You have completed the practice task.");
		Assert.Null(SCSavedLogin.Load(Data));
		Assert.Empty(SessionFiles());
		game.Do("click Continue");
		game.See("scene TitleScreen");
	}

	[Fact]
	public void BreakScreenGoesToTheNextLevelOrTheSummaryOrTheTitle()
	{
		// A session with one unfinished practice level: Continue leads to that level. Once the
		// level is recorded as complete, Continue leads to the summary instead.
		SessionInfo.instance.levels.Add(new LevelInfo { id = GlobalConsts.LEVEL_PRACTICE, type = LevelType.PERSONALITY });
		var game = new Game("BreakScreen");
		game.See("text BreakDialog/Message: \"We recommend that you now take a short break.");
		game.Do("click Continue");
		game.See("scene PracticeLevel");

		SessionInfo.instance.RecordLevelCompleted(GlobalConsts.LEVEL_PRACTICE);
		game.Load("BreakScreen");
		game.See("text BreakDialog/Message:");
		game.Do("click Continue");
		game.See("scene GameSummary");

		game.Load("BreakScreen");
		// A third load of the break screen checks its title-screen button, which leads back to the
		// title.
		game.See("button TitleScreenButton");
		game.Do("click TitleScreenButton");
		game.See("scene TitleScreen");
	}

	[Fact]
	public void DeepLinkForAnotherPlayerDuringALevelReturnsToTheStartScreen()
	{
		SignedIn("p7");
		var game = new Game("StartScreen");
		game.See("button Continue");
		game.Load("PracticeLevel");
		game.See("text DesktopInstructions/Box1:");
		// A deep link for a different player than the one signed in sends the game back to the
		// start screen, even mid-level.
		game.Do("deeplink trialapp://login?user=p8&encrypt=");
		game.See("scene StartScreen");
	}
}

[Collection("Engine")]
public class ComponentTests : IDisposable
{
	public ComponentTests() { Host.Reset(); }

	public void Dispose() { Host.Reset(); }

	static T Make<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

	[Fact]
	public void BirdSquawksWhenTappedAtMostOncePerCooldown()
	{
		// The clip lasts 0.5 s and the cooldown is 2 s. Two taps at once start one sound. At 1 s
		// the clip has ended and the cooldown still blocks a tap, so none play. At 2.1 s a tap is
		// accepted again.
		var audio = Make<SimpleAudioManager>("audio");
		var bird = Make<Bird>("bird");
		(bird.path, bird.flyTime, bird.animator) = (new[] { Vector3.zero, Vector3.one }, 1, bird.gameObject.AddComponent<Animator>());
		(bird.audioManager, bird.squawk, bird.squackCoodown) = (audio, AudioClip.Create("squawk", 0.5f), 2);
		int Squawking() => audio.GetComponentsInChildren<AudioSource>().Count(s => s.isPlaying);
		// One frame is stepped before the first tap, so the components have run their frame
		// start-up.
		Host.Frame();

		bird.OnClick();
		bird.OnClick();
		Assert.Equal(1, Squawking());
		Host.Run(1);
		bird.OnClick();
		Assert.Equal(0, Squawking());
		Host.Run(1.1f);
		bird.OnClick();
		Assert.Equal(1, Squawking());
	}

	[Fact]
	public void BlinkTimerFillsThenGoes()
	{
		var timer = Make<BlinkTimer>("timer");
		(timer.time, timer.fill) = (1, Make<Image>("fill"));
		// A 1 s timer is about half filled after 0.5 s. By 1.1 s the component has been destroyed,
		// and Unity's overloaded == then compares it equal to null.
		timer.StartCoroutine(timer.Run());
		Host.Run(0.5f);
		Assert.InRange(timer.fill.fillAmount, 0.45f, 0.55f);
		Host.Run(0.6f);
		Assert.True(timer == null);
	}

	[Fact]
	public void CircleShowsItsRingAndFillsOnlyWhenTheLevelIsComplete()
	{
		Circle Ring(bool complete)
		{
			var circle = Make<Circle>("circle");
			(circle.innerRing, circle.outerRing, circle.levelSymbol, circle.completedSymbol) = (Make<Image>("in"), Make<Image>("out"), Make<Image>("symbol"), Make<Image>("done"));
			// Both inner rings start empty. After a second only the completed circle has filled
			// its inner ring and symbol; both outer rings are white.
			circle.innerRing.fillAmount = 0;
			circle.levelComplete = complete;
			return circle;
		}
		var complete = Ring(true);
		var current = Ring(false);
		Host.Run(1);
		Assert.Equal((Color.white, 1f, 1f), (complete.outerRing.color, complete.innerRing.fillAmount, complete.levelSymbol.fillAmount));
		Assert.Equal((Color.white, 0f, 0f), (current.outerRing.color, current.innerRing.fillAmount, current.levelSymbol.fillAmount));
	}

	[Fact]
	public void ButtonsShowTheirPressUnlessRadioOrNotInteractable()
	{
		Sprite up = Sprite.Create("up"), down = Sprite.Create("down");
		T Button<T>(bool interactable) where T : UIButton
		{
			var go = new GameObject("button");
			go.AddComponent<Button>().interactable = interactable;
			go.AddComponent<Image>().sprite = up;
			var label = Make<TextMeshProUGUI>("label");
			label.transform.SetParent(go.transform);
			// The label starts blue, different from both configured colours, so an unchanged blue
			// shows that the button left its look alone.
			label.color = Color.blue;
			var button = go.AddComponent<T>();
			(button.text, button.upTextColour, button.downTextColour, button.upSprite, button.downSprite) = (label.gameObject.AddComponent<TextWrapper>(), Color.white, Color.red, up, down);
			return button;
		}
		(Color, Sprite) Look(UIButton b) => (b.text.color, b.GetComponent<Image>().sprite);

		var plain = Button<UIButton>(true);
		plain.OnPointerDown(null);
		Assert.Equal((Color.red, down), Look(plain));
		plain.OnPointerUp(null);
		Assert.Equal((Color.white, up), Look(plain));

		var locked = Button<UIButton>(false);
		// A press on a button that is not interactable changes neither the colour nor the sprite.
		locked.OnPointerDown(null);
		Assert.Equal((Color.blue, up), Look(locked));

		var radio = Button<UIRadioButton>(true);
		// Once the radio button has been clicked, a further press no longer shows the pressed
		// look.
		Assert.True(Host.Click(radio.gameObject));
		radio.OnPointerDown(null);
		Assert.Equal((Color.blue, up), Look(radio));
	}

	[Fact]
	public void WaitForButtonWaitsForItsOwnButton()
	{
		var wait = Make<WaitForButton>("wait");
		int calls = 0;
		wait.StartCoroutine(wait.WaitForButtonPress(2, () => calls++));
		// Pressing button 1 does not end a wait for button 2. Pressing 2 runs the callback once
		// and resets the stored press to null.
		wait.ButtonPressed(1);
		Host.Run(0.1f);
		Assert.Equal(0, calls);
		wait.ButtonPressed(2);
		Host.Run(0.1f);
		Assert.Equal((1, (int?)null), (calls, wait.buttonPressed));
	}

	[Fact]
	public void DebugPrintRaycastHitLogsEachGraphicUnderAClick()
	{
		var canvas = new GameObject("canvas");
		canvas.AddComponent<GraphicRaycaster>();
		canvas.AddComponent<EventSystem>();
		canvas.AddComponent<DebugPrintRaycastHit>();
		foreach (string name in new[] { "Back", "Front" })
			Make<Image>(name).transform.SetParent(canvas.transform);
		var logs = new List<string>();
		Application.logMessageReceived += (message, stack, type) => logs.Add(message);
		Host.Frame();

		Host.Tap(Vector2.zero);
		Host.Frame();
		Assert.Equal(new[] { "/////// Begin debug output ///////", "Hit Front", "Hit Back", "/////// End debug output ///////" }, logs);
	}

	[Fact]
	public void OppositeLevelTypes()
	{
		// Personality maps to aptitude, aptitude to achievement, and achievement back to aptitude.
		Assert.Equal(new[] { LevelType.APTITUDE, LevelType.ACHIEVEMENT, LevelType.APTITUDE },
			new[] { LevelType.PERSONALITY, LevelType.APTITUDE, LevelType.ACHIEVEMENT }.Select(t => t.Opposite()));
	}

	[Fact]
	public void ConfigIniOfTheDataFolderSetsTheServerAndNoProxyWithoutAUrl()
	{
		// The data folder's config sets the debug server URL to the shared test server and leaves
		// the proxy null.
		Assert.Equal(Shared.Url, GlobalConsts.DEBUG_API_URL);
		Assert.Null(GlobalConsts.HTTP_PROXY);
	}
}
