/*
 * Holds global settings shared across scenes: game identifiers and names, display colours, the
 * language menu list, per-platform minimum device specs, scene names and the level-to-scene map,
 * level timing and points constants, error codes and translatable UI strings. Most values are
 * fixed constants. The static constructor reads config.ini from the data directory to set the
 * proxy and debug API url, and IsDevEnvironment decides whether those config values apply and
 * whether ENVIRONMENT is dev or prod.
 */
using System.Collections.Generic;
using GameCommon;
using GameMetricsApi;
using UnityEngine;
using static GameCommon.I18n;

/// <summary>
/// A place to store some global settings.
/// </summary>
public static class GlobalConsts
{
	public const string VERSION_NUMBER = "1.30.3";

	public const string GAME_ID_PERSONALITY = "TRIALAPP";
	public const string GAME_ID_APTITUDE = "TRIALAPP_APTITUDE";

	public const string DESKTOP_DOWNLOAD_URL = "https://brimedex.com/downloads";

	public const string SENTRY_SDN = "https://<public-key>:<secret-key>@sentry.io/<project-id>";

	public const string GAME_NAME = "BrimeDex Trial App";

	// note Game_Name is for META data while IN_GAME_COMAPANY_NAME is a simpler name to tell users (youtube)
	public const string IN_GAME_COMPANY_NAME = "BrimeDex Trial App";

	/// <summary>
	/// Short name kept alongside IN_GAME_COMPANY_NAME; InstructionActions copies both into its
	/// fields on Awake.
	/// </summary>
	public const string IN_GAME_COMPANY_NAME_SHORT = "Trial App";

	/// <summary>
	/// Colours are parsed from hex once when the class initialises; this one and
	/// DARK_HIGHLIGHT_COLOUR use the same hex value, so they are the same colour.
	/// </summary>
	public static readonly Color TEXT_EMPHASIS_COLOUR = ColourUtils.HexToColour("3B32A5");

	public static readonly Color LIGHT_HIGHLIGHT_COLOUR = ColourUtils.HexToColour("C1C0FD");

	public static readonly Color NORMAL_HIGHLIGHT_COLOUR = ColourUtils.HexToColour("8A54E0");

	public static readonly Color DARK_HIGHLIGHT_COLOUR = ColourUtils.HexToColour("3B32A5");

	/// <summary>
	/// Fixed once when the class initialises: "dev" in the editor or a debug build, "prod"
	/// otherwise.
	/// </summary>
	public static readonly string ENVIRONMENT = IsDevEnvironment() ? "dev" : "prod";

	// http://www.lingoes.net/en/translator/langcode.htm
	// This should be a comprehensive list of supported langages to display on the
	// language selection menu on the start screen.
	public static readonly List<StringStringInspectorPair> LANGUAGES = new List<StringStringInspectorPair>
	{
		new StringStringInspectorPair("en_GB", _x("English")),
		new StringStringInspectorPair("de_DE", "Deutsch"),
		new StringStringInspectorPair("id_ID", "Bahasa Indonesia"),
		new StringStringInspectorPair("zh_CN", "简体中文"),
		new StringStringInspectorPair("es_ES", "Español"),
		new StringStringInspectorPair("th_TH", "ภาษาไทย"),
		new StringStringInspectorPair("ko_KR", "한국어"),
		new StringStringInspectorPair("fr_FR", "Français"),
		new StringStringInspectorPair("it_IT", "Italiano"),
		new StringStringInspectorPair("tr_TR", "Türkçe"),
		new StringStringInspectorPair("nl_NL", "Nederlands"),
		new StringStringInspectorPair("hu_HU", "Magyar"),
		new StringStringInspectorPair("cs_CZ", "Čeština"),
		new StringStringInspectorPair("pl_PL", "Polski"),
		new StringStringInspectorPair("bg_BG", "Български"),
		new StringStringInspectorPair("ru_RU", "Русский"),
		new StringStringInspectorPair("ro_RO", "Română"),
		new StringStringInspectorPair("cy_GB", "Cymraeg"),
		new StringStringInspectorPair("ar_EG", "العربية"),
		new StringStringInspectorPair("pt_BR", "Português do Brasil")
	};

	/// <summary>
	/// One entry per platform; requirements left out keep their DeviceRequirements defaults, so
	/// Android sets only a minimum screen width of 1280, while the three desktop platforms also
	/// need 1280x720, 1.9 GB RAM and a 0.9 GHz CPU.
	/// </summary>
	public static readonly List<StartScreenController.PlatformRequirements> MIN_SPECS = new List<StartScreenController.PlatformRequirements>
	{
		new StartScreenController.PlatformRequirements
		{
			platform = DeviceUtils.Platform.Android,
			requirements = new DeviceRequirements { minScreenWidth = 1280 }
		},
		new StartScreenController.PlatformRequirements
		{
			platform = DeviceUtils.Platform.IOs,
			requirements = new DeviceRequirements { minScreenWidth  = 1136, minOsVerAaBbCc = 090000 }
		},
		new StartScreenController.PlatformRequirements
		{
			platform = DeviceUtils.Platform.Linux,
			requirements = new DeviceRequirements { minScreenWidth  = 1280, minScreenHeight = 720, minSysRamGb = 1.9f, minCpuSpeedGhz = 0.9f }
		},
		new StartScreenController.PlatformRequirements
		{
			platform = DeviceUtils.Platform.Windows,
			requirements = new DeviceRequirements { minScreenWidth  = 1280, minScreenHeight = 720, minSysRamGb = 1.9f, minCpuSpeedGhz = 0.9f, minOsVerAaBbCc = 060100 }
		},
		new StartScreenController.PlatformRequirements
		{
			platform = DeviceUtils.Platform.OsX,
			requirements = new DeviceRequirements { minScreenWidth  = 1280, minScreenHeight = 720, minSysRamGb = 1.9f, minCpuSpeedGhz = 0.9f, minOsVerAaBbCc = 100900 }
		}
	};

	#region Common Scene Strings

	/// <summary>
	/// Scene names passed to SceneManager.LoadSceneAsync; GameSummaryController loads the same
	/// "TitleScreen" name as a literal.
	/// </summary>
	public const string SCENE_TITLE_SCREEN = "TitleScreen";
	public const string SCENE_GAME_SUMMARY = "GameSummary";
	public const string SCENE_LEVEL_SUMMARY = "LevelSummary";
	public const string SCENE_BREAK_SCREEN = "BreakScreen";

	// Level ids for default game levels
	public const string LEVEL_PRACTICE = "practice";

	#endregion

	// Default personality level order
	public static readonly string[] DEFAULT_PERSONALITY_LEVEL_ORDER = new string[]
	{
		LEVEL_PRACTICE
	};

	/// <summary>
	/// BreakScreenController looks up the next level id here to get its scene, so each level id it
	/// can return needs an entry; "practice" maps to "PracticeLevel".
	/// </summary>
	public static readonly BiDictionary<string, string> PERSONALITY_LEVEL_ID_TO_SCENE = new BiDictionary<string, string>
	{
		{ LEVEL_PRACTICE, "PracticeLevel" }
	};

	public const float DEFAULT_APTITUDE_LEVEL_SECONDS = 600;

	#region Level time
	public const int GAME_OVERHEAD_MINS = 5;
	public const int APTITUDE_LEVEL_OVERHEAD_MINS = 1;
	#endregion Level time

	public const LevelType LEVELS_TO_PLAY_FIRST = LevelType.APTITUDE;

	public const int MAXIMUM_POINTS_PER_LEVEL = 1000;
	public const int MINIMUM_POINTS_PER_LEVEL = 500;

	public const string ERROR_CODE_FACE_LOAD_FAILURE = "100";
	public const string ERROR_CODE_DOWNLOADING_NUMERICAL_IMAGES = "101";
	public const string ERROR_CODE_LOADING_NUMERICAL_IMAGES = "102";

	public const int MINIMUM_NUM_LEVELS_FOR_BREAK_SCREEN = 5;
	public const int MINIMUM_NUM_LEVELS_FOR_MID_CATEGORY_BREAK_SCREEN = 1; // this affects both instructions, and the aptitude/personality categories switches

	//shared language strings

	public static readonly string CREDITS_TEXT = _x("msg", "{0} (v{1})\n\nDeveloped by BrimeDex Ltd\ninfo@brimedex.com\n\nBuilt using Unity\nunity3d.com");

	/// <summary>
	/// GetPluralForms calls the delegate with 1 and 2; the delegate ignores n, so both array
	/// entries hold the same instructions text.
	/// </summary>
	public static readonly string[] INSTRUCTIONS_TEXT = GetPluralForms(delegate (long n)
	{
		return _x("msg", "• This is a practice version of a behaviour-based psychometric assessment, which aims to help you become familiar with this style of assessment.\n• No previous experience of this type of assessment is required, simply follow the instructions and do your best.\n• Find a quiet place free from distractions or interruptions, and set your device to ‘do not disturb’.\n• It will take between 10-15 minutes to complete, and you can retry as many times as you like by entering your username at the start.\n• Please make sure you are connected to the internet and have enough battery power remaining.\n");
	});

	public static readonly string HONESTY_STATEMENT_TEXT = _x("msg", "I understand and agree that this assessment should be taken alone and not in collusion with others.");

	public static readonly string LEVEL_ORDER_SELECTION_QUESTION = _x("This assessment consists of two parts: a personality assessment and a timed aptitude assessment\n\nWould you like to complete the timed aptitude assessment first?");

	public static readonly string WELCOME_MESSAGE_TEXT = _x("msg", "Welcome to {0}.\n\nPlease sign in over here to begin...");

	public static readonly string ENDING_GAME_TEXT = _x("msg", "You have successfully completed your set of challenges. We hope you enjoyed your time at {0}.");

	// Proxy to be used for all communications, read from config.ini on desktop or in development builds.
	// Null when no proxy url is configured.
	public static readonly ProxyInfo HTTP_PROXY;

	public static readonly string DEBUG_API_URL;

	/// <summary>
	/// Runs once before GlobalConsts is first used, after the field initialisers above, so
	/// ENVIRONMENT is already set; an exception here makes every later use of the class throw
	/// TypeInitializationException.
	/// </summary>
	static GlobalConsts()
	{
		var config = new IniConfig(System.IO.Path.Combine(DeviceUtils.GetDataDirectory(), "config.ini"));
		var proxyUrl = config.GetString("proxy", "url");
		// A proxy applies only on desktop or in dev builds, and only when a url is configured;
		// username and password come from the same section. A mobile release build gets null even
		// with a config file.
		HTTP_PROXY = DeviceUtils.IsDesktopOS() || IsDevEnvironment()
			? (proxyUrl == null ? null :
				new ProxyInfo(proxyUrl, config.GetString("proxy", "username"), config.GetString("proxy", "password")))
			: null;

		// Outside the editor and debug builds this is null whatever config.ini contains.
		DEBUG_API_URL = IsDevEnvironment() ? config.GetString("debug", "api_url") : null;
	}

	private static bool IsDevEnvironment()
	{
		// Shared test for ENVIRONMENT, HTTP_PROXY and DEBUG_API_URL.
		return Application.isEditor || Debug.isDebugBuild;
	}

	// Simplified version of GetPluralForms(), whose name is defined in I18n class.
	// This one is used by game data text which is not managed by NGetText dictionary, also used to separate some
	// text package. e.g. instructions text (HTML).
	private static string[] GetPluralForms(System.Func<long, string> translate)
	{
		// Index 0 holds the n = 1 form and index 1 the n = 2 form.
		return new[] {
			translate(1),
			translate(2)
		};
	}
}
