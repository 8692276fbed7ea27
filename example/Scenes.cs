/*
 * Builds every game scene in code and registers each builder with Host under its name, so that
 * loading a scene by name creates a fresh EventSystem and then runs that scene's builder. The
 * builders make named GameObjects through small helpers that attach components and return them,
 * then store the results in controller and dialog fields. Anything meant to start hidden is
 * deactivated only after its children and references are set up. Names comes from the same table
 * as the registrations, so a scene added to All is both loadable and accepted by Program's --scene
 * check.
 */
using System;
using System.Linq;
using GameCommon;
using GameCommon.Animations;
using GameCommon.Dialogs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The scenes of the game built in code, in place of Unity's scene files: each builder creates
/// the objects and sets the references (the inspector fields) that the scene's scripts use. Art
/// and sounds are blank placeholders, texts plain placeholders. Button names are unique within a
/// scene, so that `click NAME` finds them.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// The order here is the order of Names, which the usage message lists; each name is the key
	/// passed to Host.RegisterScene.
	/// </summary>
	static readonly (string name, Action build)[] All =
	{
		("StartScreen", StartScreen),
		("TitleScreen", TitleScreen),
		("PracticeLevel", PracticeLevel),
		("GameSummary", GameSummary),
		("BreakScreen", BreakScreen),
	};

	public static readonly string[] Names = All.Select(scene => scene.name).ToArray();

	/// <summary>Registers every scene; each starts with an EventSystem, then its builder's objects.</summary>
	public static void Register()
	{
		foreach (var (name, build) in All)
		{
			// The lambda captures build from the foreach, which gets a fresh variable per
			// iteration, so each registered scene runs its own builder rather than the last one.
			Host.RegisterScene(name, () =>
			{
				Obj("EventSystem").AddComponent<EventSystem>();
				build();
			});
		}
	}

	static void StartScreen()
	{
		var controller = Obj("StartScreen").AddComponent<StartScreenController>();

		// The language spinner: a viewport showing three labels cloned from an inactive template.
		var spinnerObject = Obj("Language");
		var viewport = Rect(Obj("Viewport", spinnerObject), 300, 100);
		var container = Rect(Obj("Options", viewport.gameObject), 300, 100);
		var template = Text("Option", spinnerObject, "");
		var spinner = spinnerObject.AddComponent<OptionSpinner>();
		spinner.viewport = viewport;
		spinner.optionContainer = container;
		spinner.optionTemplate = Rect(template.gameObject, 300, 100);
		// The template is deactivated after it is handed to the spinner, so as an inactive object
		// it is never listed by the console's snapshot.
		template.gameObject.SetActive(false);
		controller.languageSpinner = spinner;
		Button("PrevLanguage", null, "Previous language", spinner.PreviousOption);
		Button("NextLanguage", null, "Next language", spinner.NextOption);
		Button("Continue", null, "Continue", controller.ContinuePressed);
		controller.messageDialog = Message("SpecDialog", "SpecOK");

		// Kept across scenes by its own Start (DontDestroyOnLoad), so made only once.
		if (GameObject.Find("UnityDeeplinks") == null)
		{
			var links = Obj("UnityDeeplinks").AddComponent<UnityDeeplinks>();
			// The DeepLinkCredentials object is a child of UnityDeeplinks; deepLinkCredentials
			// keeps that GameObject and userCredentials the component on it.
			links.deepLinkCredentials = Obj("DeepLinkCredentials", links.gameObject);
			links.userCredentials = links.deepLinkCredentials.AddComponent<DeepLinkCredentials>();
		}
	}

	static void TitleScreen()
	{
		var root = Obj("TitleScreen");
		var animations = root.AddComponent<TitleScreenAnimations>();
		var c = root.AddComponent<TitleScreenController>();
		c.audioManager = Audio();
		c.rooftopSound = Clip("rooftop");
		c.officeSound = Clip("office");
		c.titleBGM = Clip("title_music");
		c.welcomeBGM = Clip("welcome_music");
		c.backgroundVolume = 0.5f;
		c.titleScreenMusicVolume = c.welcomeMusicVolume = 0.8f;
		c.audioFadeInSeconds = c.audioFadeOutSeconds = 1;

		var title = Obj("Title");
		// The logo starts white with alpha 0, and the console reports an image only while its
		// visible alpha exceeds 0.01, so it appears in the output only once its alpha is raised.
		c.logo = Image("Logo", title, "logo", new Color(1, 1, 1, 0));
		Button("Play", title, "Play", c.PlayPressed);
		Button("Credits", title, "Credits", c.CreditsPressed);
		Button("Quit", title, "Quit", c.QuitPressed);
		animations.titleGroup = title;
		animations.creditsDialog = Message("CreditsDialog", "CreditsOK");
		c.introDialog = Message("IntroDialog", "OK");

		// The login box; its own Awake wires its buttons.
		var boxObject = Obj("LoginBox");
		var box = boxObject.AddComponent<TitleScreenLoginBox>();
		box.controller = c;
		box.usernameInputField = Input("Username", boxObject, "Username");
		// One Pin field serves as both the login box's password field and the controller's
		// pinInputBox.
		box.passwordInputField = c.pinInputBox = Input("Pin", boxObject, "Pin (optional)");
		box.inputGraphicsHolder = Obj("Highlights", boxObject);
		// The highlights have no sprite and a clear colour, so their visible alpha is 0 and the
		// console does not report them until their colour changes.
		box.usernameHighlight = Image("UsernameHighlight", box.inputGraphicsHolder, null, Color.clear);
		box.passwordHighlight = Image("PinHighlight", box.inputGraphicsHolder, null, Color.clear);
		box.validationOverlay = Text("Validation", boxObject, "");
		box.waitText = Wrapper(Text("Wait", boxObject, "Please wait..."));
		// Both the text component and its wrapper are disabled; the snapshot skips disabled texts,
		// so Wait is not reported until it is enabled.
		box.waitText.GetComponent<TextMeshProUGUI>().enabled = box.waitText.enabled = false;
		box.errorMessageHolder = Text("Error", boxObject, "");
		box.desktopOkButton = Button("LoginOK", boxObject, "OK", null);
		box.okButton = Button("MobileOK", boxObject, "OK", null);
		// Exactly one of the two OK buttons is active, chosen by DeviceUtils.IsDesktopOS(), so the
		// one on screen is LoginOK on a desktop and MobileOK elsewhere.
		box.okButton.gameObject.SetActive(!DeviceUtils.IsDesktopOS());
		box.desktopOkButton.gameObject.SetActive(DeviceUtils.IsDesktopOS());
		// The Back button is shared by the box (returnToTileButton) and the controller
		// (loginReturnButton).
		box.returnToTileButton = c.loginReturnButton = Button("Back", boxObject, "Back", null);
		c.loginInputBox = box;
		animations.loginGroup = boxObject;
		boxObject.SetActive(false);

		c.resumeDialog = YesNo("ResumeDialog", "Resume", "Discard");
		c.loginErrorDialog = Message("ErrorDialog", "ErrorOK");
		c.plaque = Obj("Plaque");
		// The terms dialog is a child of Plaque, which is deactivated next, so the dialog stays
		// out of the active hierarchy even when it is activated itself, until Plaque is shown too.
		c.termsDialog = YesNo("TermsDialog", "Accept", "Decline", c.plaque);
		c.plaque.SetActive(false);
		c.termsText = c.termsDialog.messageText;
		c.termsButtons = new[] { c.termsDialog.yesButton.gameObject, c.termsDialog.noButton.gameObject };
		c.termsContent = new TextAsset("Terms and conditions (placeholder): your answers are recorded and sent to the assessment provider.");
		c.instructionDialog = Message("InstructionDialog", "InstructionsOK");
		c.honestyDialog = Message("HonestyDialog", "Agree");
		c.loadingIndicator = HiddenText("Loading", "Loading...");
		c.screenFade = Fade();
	}

	static void PracticeLevel()
	{
		var root = Obj("PracticeLevel");
		var animations = root.AddComponent<PromotionalLevelAnimations>();
		var c = root.AddComponent<PracticeLevelController>();
		c.audioManager = Audio();
		c.backgroundSound = Clip("level_background");
		c.clickSound = Clip("click");
		c.backgroundVolume = 0.5f;
		c.background = Image("Background", null, "office", Color.white);

		// Four brochures; child 0 is the glow, which is also the punch-colour overlay.
		var brochures = Obj("Brochures");
		// The brochures are laid out left to right at x = 300 + 400 * i and y 500, giving x 300,
		// 700, 1100 and 1500; the console names the indicator's place after whichever brochure is
		// nearest.
		c.brochures = new Button[4];
		for (int i = 0; i < 4; i++)
		{
			// A per-iteration copy of i: a for loop's variable is shared across iterations, so
			// capturing i directly would make every brochure call BrochureTapped(4).
			int number = i;
			var brochure = Button("Brochure" + i, brochures, null, () => c.BrochureTapped(number));
			// No label is passed, so the brochure has no Label child and Glow, added next, becomes
			// its child 0.
			brochure.gameObject.AddComponent<Image>();
			brochure.transform.position = new Vector3(300 + 400 * i, 500, 0);
			var glow = Image("Glow", brochure.gameObject, "glow", Color.clear);
			glow.gameObject.AddComponent<UIPunchColourAnim>();
			glow.gameObject.SetActive(false);
			c.brochures[i] = brochure;
		}

		// The indicator's own Image is the marker whose position the console maps to the nearest
		// brochure.
		var indicator = Obj("Indicator").AddComponent<BrochureIndicator>();
		indicator.gameObject.AddComponent<Image>();
		indicator.wrongSprite = Sprite("wrong");
		indicator.correctSprite = Sprite("correct");
		indicator.includeSprite = Sprite("include");
		indicator.correctSound = Clip("correct");
		indicator.wrongSound = Clip("wrong");
		indicator.clickSound = Clip("indicator_click");
		indicator.audioManager = c.audioManager;
		indicator.imageScale = 1;
		var sparkle = Image("Sparkle", indicator.gameObject, "sparkle", Color.clear);
		indicator.enterAnim = sparkle.gameObject.AddComponent<UIPunchColourAnim>();
		animations.indicator = indicator;

		// One repeat dialog is shared by all four instruction controllers built below.
		var repeat = YesNo("RepeatDialog", "RepeatYes", "RepeatNo");
		c.instructionController = Instructions<SCPromotionalDesktopInstructionActions>("Instructions", repeat, c, brochures);
		c.desktopInstructionController = Instructions<SCPromotionalDesktopInstructionActions>("DesktopInstructions", repeat, c, brochures);
		var helpButton = Button("Help", null, "Help", null);
		var help = helpButton.gameObject.AddComponent<HelpButton>();
		help.button = helpButton;
		helpButton.onClick.AddListener(help.OnClick);
		help.instructionController = Instructions<SCPromotionalHelpActions>("HelpInstructions", repeat, c, brochures);
		help.desktopInstructionController = Instructions<SCPromotionalDesktopHelpActions>("DesktopHelpInstructions", repeat, c, brochures);
		help.onHelpStart = new UnityEvent();
		help.onHelpStart.AddListener(c.HelpStarted);
		help.onHelpEnd = new UnityEvent();
		help.onHelpEnd.AddListener(c.HelpEnded);
		// Mute has no label, only an Image, and its MuteButton holds the two icon sprites.
		var mute = Button("Mute", null, null, null);
		var muteButton = mute.gameObject.AddComponent<MuteButton>();
		mute.gameObject.AddComponent<Image>();
		muteButton.muteIcon = Sprite("muted");
		muteButton.soundIcon = Sprite("sound");
		mute.onClick.AddListener(muteButton.OnClick);

		var summary = Obj("LevelSummary");
		// With the CanvasGroup at alpha 0, the console skips the summary and everything under it,
		// even after the object is activated, until the alpha rises above 0.01.
		summary.AddComponent<CanvasGroup>().alpha = 0;
		c.levelSummary = summary.AddComponent<LevelSummary>();
		Text("Title", summary, "Practice level complete");
		c.levelSummary.finishButton = Button("Finish", summary, "Finish", c.levelSummary.OnButtonPress);
		summary.SetActive(false);
		c.LevelErrorDialog = Message("ErrorDialog", "ErrorOK");
		// Unlike the loading indicators of the other scenes, this one is an active top-level text
		// from the start.
		c.loadingIndicator = Text("Loading", null, "Loading...").gameObject;
		c.screenFade = Fade();
	}

	static void GameSummary()
	{
		var c = Obj("GameSummary").AddComponent<GameSummaryController>();
		c.audioManager = Audio();
		c.officeSound = Clip("office");
		c.bgmSound = Clip("summary_music");
		c.backgroundVolume = 0.5f;
		c.savingIndicator = HiddenText("Saving", "Saving your results...");
		c.messageDialog = Message("ErrorDialog", "ErrorOK");
		c.thankYouDialog = Message("ThankYouDialog", "Continue", "Continue");
		// The dialog is inactive, so the search has to include inactive children; Message gives it
		// exactly one button, the one named Continue.
		c.continueButton = c.thankYouDialog.GetComponentInChildren<Button>(true).gameObject;
		c.continueButton.GetComponent<Button>().onClick.AddListener(c.ContinueButton);
		// The survey dialog is a plain object rather than a MessageDialog: a message text and a
		// Survey button, hidden until activated.
		c.SurveyDialog = Obj("SurveyDialog");
		Text("Message", c.SurveyDialog, "Please tell us about your experience in a short survey.");
		Button("Survey", c.SurveyDialog, "Take the survey", c.SurveyContinueButton);
		c.SurveyDialog.SetActive(false);
		c.screenFade = Fade();
	}

	static void BreakScreen()
	{
		var c = Obj("BreakScreen").AddComponent<BreakScreenController>();
		c.audioManager = Audio();
		c.backgroundLoop = Clip("break_loop");
		// Active from the start: the controller looks up its button before showing it.
		c.messageDialog = Message("BreakDialog", "Continue", "Continue");
		c.messageDialog.gameObject.SetActive(true);
		var titleButton = Button("TitleScreenButton", null, "Return to title screen", c.TitleScreenButtonPressed);
		// The title button is both transparent and inactive; the console reports it only once it
		// is active and its CanvasGroup alpha exceeds 0.01.
		titleButton.gameObject.AddComponent<CanvasGroup>().alpha = 0;
		titleButton.gameObject.SetActive(false);
		c.titleScreenButton = titleButton.gameObject;
		c.loadingIndicator = HiddenText("Loading", "Loading...");
		c.screenFade = Fade();
	}

	// ---- building blocks ----

	static GameObject Obj(string name, GameObject parent = null)
	{
		var go = new GameObject(name);
		if (parent != null)
		{
			// worldPositionStays false keeps the child's local position, rotation and scale as
			// they are instead of adjusting them to preserve its world placement.
			go.transform.SetParent(parent.transform, false);
		}
		return go;
	}

	static RectTransform Rect(GameObject go, float width, float height)
	{
		// The cast throws InvalidCastException when the object's transform is not a RectTransform.
		var rect = (RectTransform)go.transform;
		rect.sizeDelta = new Vector2(width, height);
		return rect;
	}

	static TextMeshProUGUI Text(string name, GameObject parent, string text)
	{
		var tmp = Obj(name, parent).AddComponent<TextMeshProUGUI>();
		tmp.text = text;
		// Every text made here gets a TextWrapper, which Wrapper and the dialog helpers rely on
		// finding.
		tmp.gameObject.AddComponent<TextWrapper>();
		return tmp;
	}

	/// <summary>A top-level text, inactive until shown (the loading and saving indicators).</summary>
	static GameObject HiddenText(string name, string text)
	{
		var go = Text(name, null, text).gameObject;
		go.SetActive(false);
		return go;
	}

	static TextWrapper Wrapper(TextMeshProUGUI text)
	{
		return text.GetComponent<TextWrapper>();
	}

	static Image Image(string name, GameObject parent, string sprite, Color colour)
	{
		var image = Obj(name, parent).AddComponent<Image>();
		// A null name leaves the image without a sprite, as for the highlights and the fade.
		image.sprite = sprite == null ? null : Sprite(sprite);
		image.color = colour;
		return image;
	}

	static Sprite Sprite(string name)
	{
		return UnityEngine.Sprite.Create(name);
	}

	static AudioClip Clip(string name)
	{
		return AudioClip.Create(name, 0.5f);
	}

	static Button Button(string name, GameObject parent, string label, UnityAction onClick)
	{
		var button = Obj(name, parent).AddComponent<Button>();
		// A null label adds no Label child, and a null onClick leaves the listener list empty for
		// the scene's own scripts to fill.
		if (label != null)
		{
			Text("Label", button.gameObject, label);
		}
		if (onClick != null)
		{
			button.onClick.AddListener(onClick);
		}
		return button;
	}

	static TMP_InputField Input(string name, GameObject parent, string placeholder)
	{
		var field = Obj(name, parent).AddComponent<TMP_InputField>();
		field.placeholder = Text("Placeholder", field.gameObject, placeholder);
		// The field's text child becomes its textComponent, which the console skips in favour of
		// reporting the field itself.
		field.textComponent = Text("Text", field.gameObject, "");
		return field;
	}

	/// <summary>Inactive until shown; the OK button is its only button.</summary>
	static MessageDialog Message(string name, string okName, string okLabel = "OK")
	{
		var dialog = Obj(name).AddComponent<MessageDialog>();
		dialog.messageText = Wrapper(Text("Message", dialog.gameObject, ""));
		// The OK button is not kept in a field; code needing it looks it up among the dialog's
		// children, as GameSummary does.
		Button(okName, dialog.gameObject, okLabel, null);
		dialog.gameObject.SetActive(false);
		return dialog;
	}

	static YesNoDialog YesNo(string name, string yesName, string noName, GameObject parent = null)
	{
		var dialog = Obj(name, parent).AddComponent<YesNoDialog>();
		dialog.messageText = Wrapper(Text("Message", dialog.gameObject, ""));
		dialog.yesButton = Button(yesName, dialog.gameObject, "Yes", null);
		dialog.noButton = Button(noName, dialog.gameObject, "No", null);
		dialog.gameObject.SetActive(false);
		return dialog;
	}

	static SimpleAudioManager Audio()
	{
		// Each call makes a new Audio object; PracticeLevel's indicator reuses the level's manager
		// rather than calling this again.
		return Obj("Audio").AddComponent<SimpleAudioManager>();
	}

	/// <summary>The full-screen cover, on top of everything, black and opaque until faded in.</summary>
	static ScreenFade Fade()
	{
		var fade = Image("Fade", null, null, Color.black);
		return fade.gameObject.AddComponent<ScreenFade>();
	}

	static InstructionController Instructions<T>(string name, YesNoDialog repeat, PracticeLevelController level, GameObject brochures) where T : InstructionActions
	{
		var go = Obj(name);
		var controller = go.AddComponent<InstructionController>();
		controller.repeatDialog = repeat;
		var actions = go.AddComponent<T>();
		// Only actions that are a SCPromotionalDesktopInstructionActions get the brochures, the
		// level's audio manager, a demo indicator wait of 0.5 and the press sound; other action
		// types get none of these.
		var demo = actions as SCPromotionalDesktopInstructionActions;
		if (demo != null)
		{
			demo.brochures = brochures;
			demo.audioManager = level.audioManager;
			demo.sequenceDemoIndicatorWait = 0.5f;
			demo.pressSound = Clip("press");
		}
		string[] texts =
		{
			"Welcome to the practice task. (Tap to continue.)",
			"Some brochures will light up one after another, in a sequence.",
			"When the sequence ends, tap the brochures in the same order.",
			"Each correct sequence is one brochure longer than the last.",
			"Take your time and do your best. Tap to begin.",
		};
		// Five boxes named Box1 to Box5 become children in order, each inactive, with its
		// InstructionBox pointing at that box's own TextWrapper.
		for (int i = 0; i < texts.Length; i++)
		{
			var text = Text("Box" + (i + 1), go, texts[i]);
			text.gameObject.AddComponent<InstructionBox>().text = Wrapper(text);
			text.gameObject.SetActive(false);
		}
		return controller;
	}
}
