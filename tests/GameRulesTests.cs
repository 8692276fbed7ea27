using System;
using System.IO;
using System.Linq;
using GameCommon.PsychValueFactories;
using GameMetricsApi;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Engine")]
public class GameRulesTests
{
	static readonly string DataDir = Shared.DataDir;

	public GameRulesTests()
	{
		// xUnit makes a new instance for each test, so this runs before every test.
		Application.persistentDataPath = DataDir;
	}

	/// <summary>
	/// A finished, successful reply with status 200 whose body is the given JSON; GetApiCode reads
	/// its api_code field.
	/// </summary>
	class Reply : INetworkResponse
	{
		public Reply(string json) { serverResponse = JsonMapper.ToObject(json); }
		public bool isFinished => true;
		public bool ok => true;
		public JsonData serverResponse { get; }
		public int httpStatusCode => 200;
		public int? GetApiCode() => (int)serverResponse["api_code"];
	}

	static SessionInfo Fill(string json)
	{
		// The result is read back from the static SessionInfo.instance, so every call works on
		// shared state rather than a fresh object.
		SessionFiller.FillSessionInfo(new Reply(json), 1015, "alice", "k1");
		return SessionInfo.instance;
	}

	/// <summary>
	/// bool.ToString gives True or False, so ToLower turns them into JSON literals.
	/// </summary>
	static string Level(string id, bool completed, bool inProgress) =>
		$"{{\"id\":\"{id}\",\"type\":\"personality\",\"completed\":{completed.ToString().ToLower()},\"in_progress\":{inProgress.ToString().ToLower()}}}";

	[Fact]
	public void SessionInfoFollowsTheValidationReply()
	{
		// Only the practice entry is expected to survive the fill, the unknown id being dropped;
		// since practice is in progress it is both the level in progress and the next level.
		var info = Fill("{\"api_code\":1015,\"support_email\":\"help@x\",\"survey_url\":\"http://s\",\"levels\":["
			+ Level("practice", false, true) + "," + Level("unknown", false, false) + "]}");
		Assert.Equal(new[] { "practice" }, info.levels.Select(l => l.id));
		Assert.Equal("help@x", info.supportEmail);
		Assert.Equal("http://s", info.surveyUrl);
		Assert.True(info.hasStartedGame);
		Assert.Equal("practice", info.levelInProgress.id);
		Assert.Equal("practice", info.GetNextLevelId());
		Assert.False(info.allLevelsCompleted);
		Assert.True(info.hasPersonalityLevels);
		Assert.False(info.hasAptitudeLevels);

		// Completing the only kept level leaves no next level and none in progress.
		info.RecordLevelCompleted("practice");
		Assert.True(info.allLevelsCompleted);
		Assert.Null(info.GetNextLevelId());
		Assert.Null(info.levelInProgress);
		Assert.Equal(1, info.numCompletedLevels);

		// A reply whose only level is dropped counts as having no levels.
		Assert.True(Fill("{\"api_code\":1014,\"levels\":[" + Level("unknown", false, false) + "]}").hasNoLevels);

		// With no levels array at all, the default personality order is used, which is not the
		// same as having no levels.
		info = Fill("{\"api_code\":1014}");
		Assert.Equal(GlobalConsts.DEFAULT_PERSONALITY_LEVEL_ORDER, info.levels.Select(l => l.id));
		Assert.False(info.hasStartedGame);
		Assert.False(info.hasNoLevels);
		Assert.Null(info.supportEmail);
	}

	[Fact]
	public void SavedLoginIsWrittenReadReplacedAndDeleted()
	{
		// A fresh folder per test keeps files from earlier runs out of the first Load.
		string dir = Path.Combine(DataDir, "login-" + Guid.NewGuid());
		Directory.CreateDirectory(dir);
		Assert.Null(SCSavedLogin.Load(dir));

		SCSavedLogin.Save(dir, "alice", "k1", "1234");
		var login = SCSavedLogin.Load(dir);
		Assert.Equal(("alice", "k1", "1234"), (login.playerKey, login.sessionKeyPrs, login.pin));

		// A second save replaces the first one entirely, a null pin included.
		SCSavedLogin.Save(dir, "bob", "k2", null);
		login = SCSavedLogin.Load(dir);
		Assert.Equal(("bob", "k2", null), (login.playerKey, login.sessionKeyPrs, login.pin));

		SCSavedLogin.Delete(dir);
		Assert.Null(SCSavedLogin.Load(dir));
		// Deleting a login that is already gone must not throw.
		SCSavedLogin.Delete(dir);

		// A file that is not JSON loads as null rather than throwing.
		File.WriteAllText(Path.Combine(dir, "savedlogin.json"), "not json");
		Assert.Null(SCSavedLogin.Load(dir));
	}

	[Fact]
	public void SequencesHoldTheAskedItemsWithShortDistractorRuns()
	{
		// A hundred seeds run the random arrangement through many different orders.
		for (int seed = 0; seed < 100; seed++)
		{
			// With arguments 5, 4, 2, 4 the sequence must hold 9 items, 5 of them included,
			// brochure numbers from 0 to 3 and no more than 2 excluded items in a row.
			var sequence = new PromotionalSequenceFactory(new System.Random(seed)).Generate(5, 4, 2, 4);
			Assert.Equal(9, sequence.Count);
			Assert.Equal(5, sequence.Count(item => item.include));
			Assert.All(sequence, item => Assert.InRange(item.brochureNum, 0, 3));
			int run = 0, longestRun = 0;
			foreach (var item in sequence)
			{
				// run counts excluded items since the last included one; include, skip, skip,
				// include gives runs 0, 1, 2, 0.
				run = item.include ? 0 : run + 1;
				longestRun = Math.Max(longestRun, run);
			}
			Assert.True(longestRun <= 2);
		}
		// A null random source is accepted, and with 0 as the second argument every item is
		// included.
		Assert.All(new PromotionalSequenceFactory(null).Generate(3, 0, 1, 4), item => Assert.True(item.include));
	}

	[Fact]
	public void EachSceneLogsToItsLevelsApi()
	{
		Host.Reset();
		Host.RegisterScene("PracticeLevel", () => { });
		Host.RegisterScene("TitleScreen", () => { });
		try
		{
			SceneManager.LoadScene("PracticeLevel");
			// In the practice scene the logger is a method bound to the personality API instance.
			Assert.Same(SCAPI.personalityInstance, SCAPI.GetLoggerForScene().Target);

			SceneManager.LoadScene("TitleScreen");
			// On the title screen the logger is the LogBoth method, checked by name only.
			Assert.Equal(nameof(SCAPI.LogBoth), SCAPI.GetLoggerForScene().Method.Name);
			// Resetting here clears this test's scenes before finally registers the shared ones
			// again.
			Host.Reset();
		}
		finally
		{
			Scenes.Register(); // the example's scenes again, for the tests that play them
		}
	}

	[Fact]
	public void ErrorReportsCarryTheSessionInfo()
	{
		Host.Reset();
		// Console output is captured because the report is checked as a printed line.
		var console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try
		{
			SCErrorReporter.instance.SetSessionInfo("alice", "k1|k2");
			// A plain log must not send a report; an error must send exactly one.
			int sent = ErrorReports.ErrorReportService.reportsSent;
			Debug.Log("all is well");
			Assert.Equal(sent, ErrorReports.ErrorReportService.reportsSent);

			Debug.LogError("it broke");
			Assert.Equal(sent + 1, ErrorReports.ErrorReportService.reportsSent);
		}
		finally
		{
			Console.SetOut(console);
			Host.Reset();
		}
		// Single fails when no line or more than one line starts with the report prefix, so
		// exactly one report must be printed.
		string report = output.ToString().Split('\n').Single(line => line.StartsWith("error report"));
		Assert.Contains("it broke", report);
		Assert.Contains("player_key=alice", report);
		Assert.Contains("session_keys=k1|k2", report);
		// The report must also name the build version and the environment constants.
		Assert.Contains("version=" + GlobalConsts.VERSION_NUMBER, report);
		Assert.Contains("environment=" + GlobalConsts.ENVIRONMENT, report);
	}
}
