/*
 * Runs the title screen from the first fade-in through login to loading a game scene. Start caches
 * the animation component and both API instances, then starts TitleSequence, which repeats the
 * title animation, the audio crossfades and LoginSequence until termsAccepted is set.
 * LoginSequence first uploads any saved sessions, then takes a username from a deep link, a saved
 * login or typed input, validates it with the personality API and branches on the returned API
 * code. A code in okApiCodes creates the session, fills SessionInfo, saves the login and leads on
 * to terms, instructions and the scene load. Button handlers only set flags that the coroutines
 * and Update poll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;

using LitJson;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using GameMetricsApi;
using NGettext;
using GameCommon;
using GameCommon.Dialogs;

/// <summary>
/// Unity adds a TitleScreenAnimations when this component is added, so the GetComponent call in
/// Start always has a component to return.
/// </summary>
[RequireComponent(typeof(TitleScreenAnimations))]
public class TitleScreenController : MonoBehaviour
{
    #region Inspector fields
    [Header("Config")]
    public float audioTransitionTime = 0.5f;
    /// <summary>
    /// Passed to AudioUtils.FadeAudioIn at the start of TitleSequence.
    /// </summary>
    public float audioFadeInSeconds;
    /// <summary>
    /// Passed to AudioUtils.FadeAudioOut when AttemptToGoToAppropriateScene leaves the title
    /// screen.
    /// </summary>
    public float audioFadeOutSeconds;
    /// <summary>
    /// Pause length given to DisplaySuccess after a login is accepted.
    /// </summary>
    public float loginResumePauseSeconds = 1;

    [Header("Login references")]
    public MessageDialog loginErrorDialog;
    public YesNoDialog termsDialog;
    public YesNoDialog resumeDialog;
    public TitleScreenLoginBox loginInputBox;
    public TMP_InputField pinInputBox;
    public Button loginReturnButton;
    public MessageDialog introDialog;

    [Header("Terms references")]
    public GameObject plaque;
    public TextWrapper termsText;
    /// <summary>
    /// Each of these is deactivated once the terms are accepted.
    /// </summary>
    public GameObject[] termsButtons;
    public MessageDialog instructionDialog;
    public MessageDialog honestyDialog;
    /// <summary>
    /// The same text fills termsText in Start and is the body of the terms dialog in ShowTerms.
    /// </summary>
    public TextAsset termsContent;

    [Header("Other References")]
    public ScreenFade screenFade;
    public GameObject loadingIndicator;

    [Header("Sounds")]
    [Range(0, 1)]
    public float backgroundVolume;
    [Range(0, 1)]
    public float titleScreenMusicVolume;
    [Range(0, 1)]
    public float welcomeMusicVolume;
    public AudioClip rooftopSound;
    public AudioClip officeSound;
    public AudioClip titleBGM;
    public AudioClip welcomeBGM;
    public SimpleAudioManager audioManager;
    public Image logo;
    #endregion	

    #region Private members
    /// <summary>
    /// Membership in this list sends LoginSequence down the session-creation path; a code that no
    /// earlier branch catches and that is not listed here is shown as a verification error.
    /// </summary>
    private readonly List<int> okApiCodes = new List<int> { 1014, 1015, 1016, 1011 }; // 1011= "player does not exist", 1014= "new session", 1015= "restore zip". 1016="no new sessions"
    /// <summary>
    /// Key in the validate response whose value GetServerTime parses as the session start time.
    /// </summary>
    private const string SESSION_START_TIME_KEY = "server_time";

    /// <summary>
    /// apiPrs does the validation and session creation; apiApt only receives session meta, and its
    /// session key goes to the error reporter.
    /// </summary>
    private IAPI apiPrs;
    private IAPI apiApt;

    /// <summary>
    /// Set by PlayPressed and polled by TitleScreenSequence, which clears it once it has been seen.
    /// </summary>
    private bool playPressed = false;
    /// <summary>
    /// Set by CreditsPressed; cleared only after the credits finish, so presses made while credits
    /// show are dropped.
    /// </summary>
    private bool creditsPressed = false;
    private bool focusUsernameField = false; // To grab initial focus on start, set to true in Update until achieved
    /// <summary>
    /// Loop condition of TitleSequence; only ShowIntroAndStartIfTermsAccepted sets it.
    /// </summary>
    private bool termsAccepted = false;

    /// <summary>
    /// Both handles are replaced through the CrossFadeLoops callbacks, so a later crossfade starts
    /// from the clip that is playing now.
    /// </summary>
    private SimpleAudioManager.Handle ambientSoundHandle;
    private SimpleAudioManager.Handle bgmSoundHandle;

    private LevelType levelOrderSelected;

    private TitleScreenAnimations levelAnimations;
    /// <summary>
    /// Shared by the deep link, saved login and typed-input paths. Failure branches in
    /// LoginSequence set it to null so the next pass asks again; after a connection failure it is
    /// kept, so the retry reuses it with the fields locked.
    /// </summary>
    private string inputPlayerKey;

    /// <summary>
    /// Deep link state is written by ProcessDeepLink and cleared by CleanUpPlayerNotExisting.
    /// </summary>
    private string deepLinkPlayerKey;
    private GameObject deepLinkObject;
    private DeepLinkCredentials deepLinkCredentials;

    #endregion

    #region Unity methods
	/// <summary>
	/// The API instances are cached before TitleSequence starts, because LoginSequence uses them
	/// through apiPrs and apiApt.
	/// </summary>
	public void Start()
    {
        levelAnimations = GetComponent<TitleScreenAnimations>();

        // Unity objects test false when unassigned, so a scene without a terms text field skips
        // this step.
        if (termsText)
        {
            termsText.text = termsContent.text;
        }
        apiPrs = SCAPI.personalityInstance;
        apiApt = SCAPI.aptitudeInstance;

        StartCoroutine(TitleSequence());
    }

    /// <summary>
    /// Starts the ambient sound and music, fades the screen in, then loops the title screen and
    /// login. An exception thrown inside LoginSequence is caught through CoroutineUtils, logged and
    /// shown before the title screen is reloaded.
    /// </summary>
    IEnumerator TitleSequence()
    {
        //If there is a rooftop sound, start it playing
        if (rooftopSound != null)
        {
            ambientSoundHandle = audioManager.PlayFancy(rooftopSound, backgroundVolume, true);
        }

        if (titleBGM != null)
        {
            bgmSoundHandle = audioManager.PlayFancy(titleBGM, titleScreenMusicVolume, false);
        }

        //Start the fade into game, after a delay
        StartCoroutine(AudioUtils.FadeAudioIn(audioFadeInSeconds));
        yield return StartCoroutine(screenFade.FadeIn());
        
        while (!termsAccepted)
        {
            yield return StartCoroutine(TitleScreenSequence());
            if (officeSound != null)
            {
                // The lambda stores the new handle so ambientSoundHandle keeps pointing at the
                // clip that is playing.
                StartCoroutine(AudioUtils.CrossFadeLoops(ambientSoundHandle, officeSound, audioManager, audioTransitionTime, backgroundVolume, (SimpleAudioManager.Handle newHandle) => ambientSoundHandle = newHandle));
            }

            if (welcomeBGM != null)
            {
                StartCoroutine(AudioUtils.CrossFadeLoops(bgmSoundHandle, welcomeBGM, audioManager, audioTransitionTime, welcomeMusicVolume, (SimpleAudioManager.Handle newHandle) => bgmSoundHandle = newHandle));
            }

            Exception exceptionThrown = null;
            // CoroutineUtils.StartCoroutine hands any exception from LoginSequence to the callback
            // instead of letting it stop TitleSequence.
            yield return CoroutineUtils.StartCoroutine(this, LoginSequence(), (Exception exception) => exceptionThrown = exception);
            if (exceptionThrown != null)
            {
                string errorMessage;
                // The message names the support address only when SessionInfo holds one; otherwise
                // it points to the invitation.
                if (String.IsNullOrEmpty(SessionInfo.instance.supportEmail))
                {
                    errorMessage = I18n.FormatString(I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."), "U001");
                }
                else
                {
                    errorMessage = I18n.FormatString(I18n._("msg", "An error has occurred (code {0}). Please contact support on {1}."), "U001", SessionInfo.instance.supportEmail);
                }

                Debug.LogException(exceptionThrown);
                yield return StartCoroutine(ShowError(errorMessage));
                // Starts a reload of the title screen once the error has been dismissed.
                ReturnToTitleScreenPressed();

            }
        }

	}
	
	/// <summary>
	/// Focus is requested here rather than in LoginSequence, and the flag is cleared right away, so
	/// the request happens once per time LoginSequence sets it.
	/// </summary>
	public void Update()
	{
		if (focusUsernameField)
		{
			loginInputBox.usernameInputField.Select();
			loginInputBox.usernameInputField.ActivateInputField();
			focusUsernameField = false;
        }
    }
    #endregion

    #region Buttons pressed
    /// <summary>
    /// The handlers below only set flags; TitleScreenSequence does the work when it next polls
    /// them.
    /// </summary>
    public void CreditsPressed()
    {
        creditsPressed = true;
    }

    public void PlayPressed()
    {
        playPressed = true;
    }

    public void QuitPressed()
    {
        Application.Quit();
    }

    /// <summary>
    /// Also called by TitleSequence after an error has been shown.
    /// </summary>
    public void ReturnToTitleScreenPressed()
    {
        StartCoroutine(LevelUtils.ReturnToTitleScreen());
    }

    #endregion

    /// <summary>
    /// Plays the intro, starts the logo fade, then checks the play and credits flags once per frame
    /// until Play is pressed, and ends by running the login transition animation.
    /// </summary>
    private IEnumerator TitleScreenSequence()
    {
        //Start the opening animation
        levelAnimations.TitleIntroAnimation();
        yield return new WaitForSeconds(1.0f);

        StartCoroutine(FadeUtils.FadeOverTime(1, 2.5f, logo));

        while (!playPressed)
        {
            if (creditsPressed)
            {
                yield return StartCoroutine(levelAnimations.ShowCredits());
                creditsPressed = false;
            }
            yield return new WaitForEndOfFrame();
        }
        // Reset so the next time round the title loop waits for a fresh press.
        playPressed = false;

        //Start Login screens
        IEnumerator playAnim = levelAnimations.TitleScreenTransitionToLoginAnimation();
        // The transition is stepped by hand instead of started as a coroutine: the first MoveNext
        // runs it up to its first yield, the intro dialog shows in between, and the second
        // MoveNext resumes it. Yielding the bool result only waits a frame.
        yield return playAnim.MoveNext();
        yield return StartCoroutine(introDialog.DisplayMessage(string.Format("Welcome to {0}. \n \n This is a practice version of our behaviour-based psychometric assessment and can only be accessed with a username, which you should have received by email. \n \n Once you are ready, please press OK, and enter your username when prompted to start the practice assessment.", "BrimeDex Trial App")));
        yield return playAnim.MoveNext(); // Need the animation to play to completion before we leave this coroutine
    }

    /// <summary>
    /// Loops with no exit: every branch ends in continue, so each failure returns to the upload
    /// check and asks for credentials again. Only an exception leaves the loop, and TitleSequence
    /// handles it.
    /// </summary>
    IEnumerator LoginSequence()
    {
        while (true)
        {
            // Only one uploader is checked; when it has no saved sessions the upload step is
            // skipped.
            foreach (var sessionUploader in new[] { LevelUtils.PersonalitySessionUploader() })
            {
                if (sessionUploader.CountSavedSessions() == 0) continue;

                // Controls stay disabled until the saved sessions upload, so nobody can log in
                // over pending data.
                SetLoginInteractable(false);

                // Uploads repeat until one succeeds, with an error shown after each failure. The
                // login controls stay disabled the whole time, but for OK while an error shows, so
                // the player cannot get past a failing upload.
                do
                {
                    yield return StartCoroutine(sessionUploader.UploadSavedSessions());

                    // Don't do this if success, or if the failure is because there are no saved sessions left to upload
                    if (sessionUploader.uploadSuccessful != true)
                    {
                        yield return StartCoroutine(HandleSessionUploadError(sessionUploader));
                    }
                } while (sessionUploader.uploadSuccessful != true);

                SetLoginInteractable(true);
            }

            // Focus is only grabbed when both fields are empty, so text left after a failed
            // attempt is not overwritten by a fresh focus.
            focusUsernameField = loginInputBox.usernameInputField.text == string.Empty
                && loginInputBox.passwordInputField.text == string.Empty
                && DeviceUtils.IsDesktopOS(); // Only grab initial focus on desktop, as iOS puts focus too eagerly and annoys users

            // Null when no saved login is stored.
            var savedLogin = SCSavedLogin.Load(DeviceUtils.GetDataDirectory());
            var pin = (string)null;

            // Runs before the resume prompt, so a deep link with a different username deletes the
            // saved login and that prompt is skipped.
            ProcessDeepLink(ref savedLogin, ref pin);
            if (savedLogin != null)
            {
                // Iterators cannot take ref parameters, so the saved login and pin come back
                // through callbacks.
                yield return StartCoroutine(ProcessSavedLogin(savedLogin, (SCSavedLogin updatedSavedLogin) => savedLogin = updatedSavedLogin, pin, (string updatedPin) => pin = updatedPin));
            }
            // Reached when there was no saved login or it was discarded; a key already set by a
            // deep link or an earlier pass fills and locks the fields instead of prompting.
            if (savedLogin == null)
            {
                yield return StartCoroutine(WaitForInputOrPopulate(pin, (string updatedPin) => pin = updatedPin));
            }

            // Cleared before each attempt so data from an earlier response cannot leak into this
            // one.
            SessionInfo.instance.Clear();
            loginInputBox.waitText.enabled = true;

            // The routing prefix is set before the validate call; usernames that are not eight
            // characters long leave it as it was.
            ParseAndSetDynamicRoutingPrefix(inputPlayerKey);

            // Session meta is attached before validation, on both APIs.
            AddTimezoneMeta();

            // Responses for both APIs
            INetworkResponse responsePrs =
            apiPrs.ValidateSession(inputPlayerKey,
                GetInitialSessionKey(savedLogin, LevelType.PERSONALITY),
                pin,                          // Hash is optional
                new int[]{                    // Array of session preferences for the server
                        // We make a request id but don't provide a client id because the android API doesn't seem to save it
                        apiPrs.GenerateRequestId(), 0
                });
            while (!responsePrs.isFinished) yield return new WaitForSeconds(0.1f);

            // A status of zero or below means no HTTP response came back, so connectivity checks
            // start and the username is kept for the retry.
            if (responsePrs.httpStatusCode <= 0)
            {
                SCConnectivityChecker.instance.StartChecks();
                yield return StartCoroutine(loginInputBox.DisplayFailure(I18n._("msg", "Please check your internet connection or try again later.")));
                continue;
            }

            // Get API codes
            int? apiCodePrs = responsePrs.GetApiCode();

            // A response with no API code is logged with the full response and shown with a
            // formatted error code.
            if (apiCodePrs == null)
            {
                SCConnectivityChecker.instance.StartChecks();
                MetricsApiUtils.FormatAndLogError("Didn't get API code from both APIs", new Dictionary<string, INetworkResponse> { { "Prs", responsePrs } });
                yield return StartCoroutine(loginInputBox.DisplayFailure(

                    I18n.FormatString(I18n._("msg", "There was an error verifying your login details (code {0}). Please contact the support email address provided in your invitation."),
                        MetricsApiUtils.FormatErrorCode(responsePrs))
                    ));
                inputPlayerKey = null;
                continue;
            }

            // Clears the saved login and deep link credentials for this key so the next pass does
            // not send them again.
            if (apiCodePrs == 1011)
            {
                // Remove saved session
                CleanUpPlayerNotExisting(ref savedLogin);
                yield return StartCoroutine(loginInputBox.DisplayFailure(I18n._("msg", "Username not recognized")));
                inputPlayerKey = null;
                continue;
            }

            // Code 1021 asks for an update: the message depends on platform and on whether the
            // response has a download URL.
            if (apiCodePrs == 1021)
            {
                // Get the URL for app store download if provided
                string appDownloadUrl = null;
                if (JSONKeyStringExists(responsePrs.serverResponse, "app_download_url"))
                {
                    appDownloadUrl = (string)responsePrs.serverResponse["app_download_url"];
                }
                string errorMessage = DeviceUtils.IsDesktopOS() ?
                                I18n._("msg", "You are using an older version of the assessment and must update to the latest version. Press OK to be taken to our webpage where you can download the latest version.")
                                : I18n._("msg", "You are using an older version of the assessment and must update to the latest version. Press OK to be taken to the app store where you can download the latest version.");
                if (appDownloadUrl == null)
                {
                     // Without a URL there is nowhere to send the player, so a message pointing to
                     // the app store replaces the one that mentions pressing OK.
                     errorMessage = I18n._("msg", "You are using an older version of the assessment. Please download the latest version of the assessment from your device's app store.");
                }

                yield return StartCoroutine(loginInputBox.DisplayFailure(errorMessage));
                Application.OpenURL(appDownloadUrl); // null does nothing
                // On desktop the app quits after opening the page; elsewhere the loop asks for
                // login again.
                if (DeviceUtils.IsDesktopOS())
                    Application.Quit();
                continue;
            }

            // A saved login is deleted only when it belongs to the username that was just
            // rejected.
            if (apiCodePrs == 1016 ||
                apiCodePrs == 1011)
            {
                // player has completed the game
                // if username validated is the same as has completed the game, remove the cached saved login
                if (savedLogin != null && savedLogin.playerKey == inputPlayerKey)
                {
                    SCSavedLogin.Delete(DeviceUtils.GetDataDirectory());
                    savedLogin = null;
                }
                yield return StartCoroutine(loginInputBox.DisplayFailure(I18n._("msg", "You have already taken this assessment!")));
                inputPlayerKey = null;
                continue;
            }

            // Success path: the UI is hidden, the session is created and stored, and control moves
            // to the terms or straight to a scene.
            if (okApiCodes.Contains((int)apiCodePrs))
            {
                // Still on title screen, so don't hide UI unless login was actually successful
                loginInputBox.HideUI();

                // Save the API session keys so that future logs are persisted to the same session
                string sessionKeyPrs = String.Empty;

                string sessionKeyApt = String.Empty;

                // A missing or non-string session_key leaves an empty string for CreateSession.
                if (JSONKeyStringExists(responsePrs.serverResponse, "session_key"))
                {
                    sessionKeyPrs = (string)responsePrs.serverResponse["session_key"];
                }

                if (JSONKeyStringExists(responsePrs.serverResponse, "currency_symbol"))
                {
                    I18n.customCurrencySymbol = (string)responsePrs.serverResponse["currency_symbol"];
                }

                // Set the start time of the session (but this may be overridden later by the server-specified session start time)
                DateTime? prsStartTime = GetServerTime(responsePrs.serverResponse);
                // A null start time is still passed to CreateSession; only the log entry records
                // the fallback.
                if (prsStartTime == null)
                {
                    MetricsApiUtils.FormatAndLogError("Couldn't verify server time, falling back to device time", new Dictionary<string, INetworkResponse> { { "Prs", responsePrs } } );
                }

                apiPrs.CreateSession(
                    inputPlayerKey,
                    sessionKeyPrs,
                    pin,
                    DeviceUtils.GetDeviceInfo("1.30.3"),
                    prsStartTime
                );

                // The keys are read back from the API objects, so the saved login and error
                // reporter get the values CreateSession stored and not just what the response
                // held.
                sessionKeyPrs = apiPrs.sessionKey;
                sessionKeyApt = apiApt.sessionKey;

                SessionFiller.FillSessionInfo(responsePrs, (int)apiCodePrs, inputPlayerKey, sessionKeyPrs);             

                // When no valid level came back, the error is shown and the loop starts over
                // before the login is saved.
                if (SessionInfo.instance.hasNoLevels)
                {
                    yield return StartCoroutine(HandleNoLevelsError(responsePrs));
                    continue;
                }

                // A resumed session (1015) does not log another gamestart event.
                if (apiCodePrs != 1015)
                {
                    // Log gamestart event for analytics
                    SCAPI.LogBoth("gamestart");
                }

                // Valid player key and password so save them now
                SCSavedLogin.Save(DeviceUtils.GetDataDirectory(), inputPlayerKey, sessionKeyPrs, pin);

                // Both session keys go to the error reporter in one string, e.g. "abc" and "def"
                // become "abc|def".
                SCErrorReporter.instance.SetSessionInfo(inputPlayerKey,
                                                     sessionKeyPrs + "|" + sessionKeyApt);
                string startMessage = I18n._("msg", "Starting assessment...");

                if (apiCodePrs == 1015)
                {
                    startMessage = I18n._("msg", "Resuming assessment...");
                }

                yield return StartCoroutine(loginInputBox.DisplaySuccess(startMessage, loginResumePauseSeconds));

                // A session that has not started the game goes through terms, instructions and
                // honesty statement; one that has goes straight to its scene.
                if (!SessionInfo.instance.hasStartedGame)
                {
                    yield return StartCoroutine(ShowIntroAndStartIfTermsAccepted());
                }
                else
                {
                    yield return StartCoroutine(AttemptToGoToAppropriateScene());
                }
                continue;
            }
            else
            {
                MetricsApiUtils.FormatAndLogError("Error response from one or more APIs", new Dictionary<string, INetworkResponse> { { "Prs", responsePrs } });
                yield return StartCoroutine(loginInputBox.DisplayFailure(

                    I18n.FormatString(I18n._("msg", "There was an error verifying your username (Code {0}). \nPlease contact the support email address provided in your invitation."),
                        MetricsApiUtils.FormatErrorCode(responsePrs))
                    ));
                continue;
            }
        }
    }

    /// <summary>
    /// True only when the key exists and holds a JSON string, so the (string) casts at the callers
    /// only see string values.
    /// </summary>
    bool JSONKeyStringExists(JsonData data, string key)
    {
        if (data.Keys.Contains(key) && data[key].IsString) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns an empty string when there is no saved login or it belongs to another username, e.g.
    /// a saved "abc" against input "xyz". Level types other than the two handled throw.
    /// </summary>
    string GetInitialSessionKey(SCSavedLogin savedLogin, LevelType levelType)
    {
        if (savedLogin == null || savedLogin.playerKey != inputPlayerKey)
            return string.Empty;

        switch (levelType)
        {
            case LevelType.APTITUDE:
                return savedLogin.sessionKeyApt;
            case LevelType.PERSONALITY:
                return savedLogin.sessionKeyPrs;
            default:
                throw new ArgumentException("Level type is invalid");
        }
    }

    /// <summary>
    /// Clearing the deep link component's fields means the next ProcessDeepLink finds an empty key
    /// and leaves the input alone.
    /// </summary>
    void CleanUpPlayerNotExisting(ref SCSavedLogin savedLogin)
    {
        if (savedLogin != null && savedLogin.playerKey == inputPlayerKey)
        {
            SCSavedLogin.Delete(DeviceUtils.GetDataDirectory());
            savedLogin = null;
        }
        if (deepLinkObject != null)
        {
            deepLinkCredentials.playerKey = null;
            deepLinkCredentials.passwordHash = null;
            deepLinkObject = null;
        }
    }

    /// <summary>
    /// Sends the locale and the current UTC offset in hours to both APIs, e.g. an offset of +5:30
    /// gives "5.5".
    /// </summary>
    void AddTimezoneMeta()
    {
        var timeZone = TimeZone.CurrentTimeZone;

        // The offset is taken for the current moment, so daylight saving time in effect now is
        // included.
        var timeOffset = timeZone.GetUtcOffset(DateTime.Now).TotalHours;
        apiApt.AddSessionMeta(new Dictionary<string, string> { { "lang", I18n.currentLocale }, { "tz", timeOffset.ToString() } });
        apiPrs.AddSessionMeta(new Dictionary<string, string> { { "lang", I18n.currentLocale }, { "tz", timeOffset.ToString() } });
    }

    /// <summary>
    /// With a username already known, the fields are filled and locked; otherwise the player is
    /// prompted until a non-empty username is entered. The pin handed back is whatever the pin box
    /// holds, which may be empty.
    /// </summary>
    IEnumerator WaitForInputOrPopulate(string pin, Action<string> onPinChange)
    {
               // Cleared first so a pin from an earlier attempt is not sent with a new username.
               pinInputBox.text = string.Empty;

               if (!String.IsNullOrEmpty(inputPlayerKey))
                {
                    loginInputBox.usernameInputField.interactable = false;
                    loginInputBox.usernameInputField.text = inputPlayerKey;

                    pinInputBox.interactable = false;
                    pinInputBox.text = pin;
                }
                else
                {
                    loginInputBox.usernameInputField.interactable = true;
                    pinInputBox.interactable = true;
                    do
                    {
                        // Input is lowercased and trimmed, e.g. "  Abc " becomes "abc";
                        // whitespace-only input becomes empty and prompts again.
                        yield return StartCoroutine(loginInputBox.AwaitInput(I18n._("lbl", "Enter your username"), (string input) => inputPlayerKey = input.ToLower().Trim()));
                    } while (inputPlayerKey.Length == 0); //or given another chance to retype
                }
                onPinChange(pinInputBox.text);
    }

    /// <summary>
    /// The wait text shows exactly when the controls are disabled; the return button is only
    /// toggled on desktop.
    /// </summary>
    void SetLoginInteractable(bool enable)
    {
        loginInputBox.waitText.enabled = !enable;
        loginInputBox.usernameInputField.interactable = enable;
        loginInputBox.ToggleOkButtons(enable);
        pinInputBox.interactable = enable;
        if (DeviceUtils.IsDesktopOS())
            loginReturnButton.interactable = enable;
    }

    /// <summary>
    /// Resume takes the username and pin from the save; discard deletes the save file and nulls the
    /// login. Both callbacks fire either way, reporting possibly unchanged values.
    /// </summary>
    IEnumerator ProcessSavedLogin(SCSavedLogin savedLogin, Action<SCSavedLogin> onSavedLoginChange, string pin, Action<string> onPinChange)
    {
            bool resumeSave = false;
            // Get user response to resume options
            yield return StartCoroutine(resumeDialog.DisplayChoice(result => resumeSave = result, I18n.FormatString(I18n._("msg", "You have a saved assessment with username \"{0}\".\nWould you like to resume this assessment, or discard it?"), savedLogin.playerKey), I18n._("tsbtn", "Resume"), I18n._("tsbtn", "Discard")));

            if (resumeSave)
            {
                inputPlayerKey = savedLogin.playerKey;
                pin = savedLogin.pin;
            }
            else
            {
                // Remove saved session
                SCSavedLogin.Delete(DeviceUtils.GetDataDirectory());
                savedLogin = null;
            }

            onPinChange(pin);
            onSavedLoginChange(savedLogin);
    }

    /// <summary>
    /// Looks the object up by name on every pass. A deep link username that matches the saved login
    /// changes nothing, so the resume prompt still appears; a different one wins and deletes the
    /// save.
    /// </summary>
    void ProcessDeepLink(ref SCSavedLogin savedLogin, ref string pin)
    {
        deepLinkObject = GameObject.Find("DeepLinkCredentials");

        if (deepLinkObject == null)
        {
            return;
        }

        deepLinkCredentials = deepLinkObject.GetComponent<DeepLinkCredentials>();
        deepLinkPlayerKey = deepLinkCredentials.playerKey;
        if (!String.IsNullOrEmpty(deepLinkPlayerKey))
        {
            if (savedLogin == null)
            {
                inputPlayerKey = deepLinkPlayerKey;
                pin = deepLinkCredentials.passwordHash;
            }
            else if (savedLogin.playerKey != deepLinkPlayerKey)
            {
                inputPlayerKey = deepLinkPlayerKey;
                pin = deepLinkCredentials.passwordHash;
                SCSavedLogin.Delete(DeviceUtils.GetDataDirectory());
                savedLogin = null;
            }
        }
    }

    /// <summary>
    /// For an eight-character username, e.g. "ab123456", the first two characters "ab" become the
    /// routing prefix on both API instances.
    /// </summary>
    void ParseAndSetDynamicRoutingPrefix(string username)
    {
        if (username.Length != 8)
            return;
        
        var dynamicRoutingPrefix = username.Substring(0, 2);
        SCAPI.aptitudeInstance.SetRoutingPrefix(dynamicRoutingPrefix);
        SCAPI.personalityInstance.SetRoutingPrefix(dynamicRoutingPrefix);
    }

    /// <summary>
    /// Shows the terms after the intro animation; acceptance continues to instructions, honesty
    /// statement and scene, while declining deletes the save and reloads the title screen.
    /// </summary>
    IEnumerator ShowIntroAndStartIfTermsAccepted()
    {
        //Take the new session, and show plaque
        yield return StartCoroutine(levelAnimations.TermsAndConditionsIntroAnimation());

        bool? acceptTerms = null;
        yield return StartCoroutine(ShowTerms((bool choice) => acceptTerms = choice));
        // Waits in case DisplayChoice finishes before its callback has set a value, checking once
        // per physics step.
        while (acceptTerms == null)
        {
            yield return new WaitForFixedUpdate();
        }

        //If terms are accepted continue the game, otherwise return to title
        if ((bool)acceptTerms)
        {
            // Sets the flag that TitleSequence's loop checks.
            termsAccepted = true;
            //Hide plaque
            plaque.SetActive(false);
            foreach (GameObject termsButton in termsButtons)
            {
                termsButton.gameObject.SetActive(false);
            }

            //Show the instructions and then continue with the next scene
            yield return StartCoroutine(ShowInstructions());
            yield return StartCoroutine(ShowHonestyStatement());
            yield return StartCoroutine(AttemptToGoToAppropriateScene());
        }
        else
        {
            // Remove saved session if terms are declined
            SCSavedLogin.Delete(DeviceUtils.GetDataDirectory());
            //Fade out, and return to the title
            yield return StartCoroutine(screenFade.FadeOut());
            StartCoroutine(LevelUtils.ReturnToTitleScreen());
        }
    }

    IEnumerator ShowError(string errorMessage)
    {
        //Show error dialog
        yield return StartCoroutine(loginErrorDialog.DisplayMessage(errorMessage, null));
    }

    /// <summary>
    /// The dialog object is activated before its message is shown, since it may start inactive.
    /// </summary>
    IEnumerator ShowHonestyStatement()
    {
        honestyDialog.gameObject.SetActive(true);
        yield return StartCoroutine(honestyDialog.DisplayMessage(I18n._("msg", GlobalConsts.HONESTY_STATEMENT_TEXT), I18n._("hsbtn", "Agree")));
    }
   
    /// <summary>
    /// Logs show and dismiss events around the dialog. The plural form is picked from the level
    /// count, e.g. three levels select the plural text with 3 filled into the first placeholder and
    /// zeros into the others.
    /// </summary>
    IEnumerator ShowInstructions()
    {
        SCAPI.LogBoth("show_instruction");
        instructionDialog.gameObject.SetActive(true);
        if (DeviceUtils.IsDesktopOS())
        {
            var textToDisplay = I18n._n("msg", GlobalConsts.INSTRUCTIONS_TEXT[0], GlobalConsts.INSTRUCTIONS_TEXT[1], SessionInfo.instance.levels.Count);
            yield return StartCoroutine(instructionDialog.DisplayMessage(I18n.FormatString(textToDisplay, SessionInfo.instance.levels.Count, 0, 0 /* no breaks available */)));
        } else
        {
            var textToDisplay = I18n._n("msg", GlobalConsts.INSTRUCTIONS_TEXT[0], GlobalConsts.INSTRUCTIONS_TEXT[1], SessionInfo.instance.levels.Count);
            yield return StartCoroutine(instructionDialog.DisplayMessage(I18n.FormatString(textToDisplay, SessionInfo.instance.levels.Count, 0 /* no time for practise */, 0 /* no breaks available */)));
        }
        SCAPI.LogBoth("dismiss_instruction");
    }

    /// <summary>
    /// The choice goes straight to the caller's callback; the dismiss event is logged once the
    /// dialog finishes.
    /// </summary>
    IEnumerator ShowTerms(Action<bool> resultCallback)
    {
        SCAPI.LogBoth("show_terms_and_conditions");
        termsDialog.gameObject.SetActive(true);
        yield return StartCoroutine(termsDialog.DisplayChoice(resultCallback, termsContent.text));
        SCAPI.LogBoth("dismiss_terms_and_conditions");
    }
    
    /// <summary>
    /// Fades audio and screen out, then loads GameSummary when every level is done, else the scene
    /// of the level in progress, else the scene of the next level; both level cases map the level
    /// id through the personality scene table.
    /// </summary>
    IEnumerator AttemptToGoToAppropriateScene()
    {
        // Remove the title screen audio
        StartCoroutine(AudioUtils.FadeAudioOut(audioFadeOutSeconds));
        yield return StartCoroutine(screenFade.FadeOut());

        // GameSummary if all completed
        // LevelType[id of current game level]
        // Otherwise if not started then next game level
        loadingIndicator.SetActive(true);
        string sceneName;
        if (SessionInfo.instance.allLevelsCompleted)
        {
            sceneName = "GameSummary";
        }
        else if (SessionInfo.instance.levelInProgress != null)
        {
            var levelInfo = SessionInfo.instance.GetLevelInfo(SessionInfo.instance.levelInProgress.id);
            sceneName = GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE[levelInfo.id];
        }
        else
        {
            var levelInfo = SessionInfo.instance.GetLevelInfo(SessionInfo.instance.GetNextLevelId());
            sceneName = GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE[levelInfo.id];
        }

        yield return SceneManager.LoadSceneAsync(sceneName);
    }

    /// <summary>
    /// Null when the key is missing or its value is null; otherwise the value's string form goes to
    /// DateTime.Parse, which throws on text it cannot parse, and that exception would leave
    /// LoginSequence.
    /// </summary>
    DateTime? GetServerTime(IDictionary dictResponse)
    {
        if (dictResponse.Contains(SESSION_START_TIME_KEY) && dictResponse[SESSION_START_TIME_KEY] != null)
        {
            string serverTimestamp = dictResponse[SESSION_START_TIME_KEY].ToString();
            return System.DateTime.Parse(serverTimestamp);
        }

        return null;
    }

    /// <summary>
    /// Logs the response, then shows error code L001 with the support address when SessionInfo has
    /// one.
    /// </summary>
    IEnumerator HandleNoLevelsError(INetworkResponse responsePrs)
    {
        MetricsApiUtils.FormatAndLogError("Server specified levels but none was valid", new Dictionary<string, INetworkResponse> { { "Prs", responsePrs } });
        string error;
        if (String.IsNullOrEmpty(SessionInfo.instance.supportEmail))
        {
            error = I18n.FormatString(I18n._("msg", "Error resuming assessment (code L{0}). Please contact the support email address provided in your invitation."), "001");
        }
        else
        {
            error = I18n.FormatString(I18n._("msg", "Error resuming assessment (code L{0}). Please contact support on {1}"), "001", SessionInfo.instance.supportEmail);
        }
        yield return StartCoroutine(loginInputBox.DisplayFailure(error));
    }
    /// <summary>
    /// The OK buttons are enabled only while the message shows, because the upload loop keeps the
    /// login controls disabled; connectivity failures get their own message, other failures show
    /// the last response's error code.
    /// </summary>
    IEnumerator HandleSessionUploadError(SessionUploader sessionUploader)
    {
        string message = string.Empty;

        if (sessionUploader.uploadResult == SessionUploader.Result.ConnectivityError) {
            message = I18n._("msg", "Please check your internet connection");
        } else
        {
            message = I18n.FormatString(I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."), MetricsApiUtils.FormatErrorCode(sessionUploader.lastFailureResponse));
        }

        loginInputBox.ToggleOkButtons(true);
        yield return StartCoroutine(loginInputBox.DisplayFailure(message));
        loginInputBox.ToggleOkButtons(false);
    }
}
