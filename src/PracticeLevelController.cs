/*
 * Runs a memory level in which a sequence of brochures is lit one by one and the player must tap
 * them back in the same order. Start prepares the intro and launches GameSequence. GameSequence
 * runs the level start, the fade-in, desktop or touch instructions, one GamePart with no
 * distractors, and the level end. GamePart plays rounds and grows the sequence after each success
 * until it passes the maximum length or the number of failures in a row reaches the limit. Taps
 * reach the rounds through userResponse, which BrochureTapped sets only while allowInteraction is
 * on; an open help screen keeps interaction from being re-enabled.
 */
using GameCommon;
using GameCommon.Animations;
using GameCommon.Dialogs;
using GameCommon.PsychValueFactories;
using GameMetricsApi;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Controller for showing brochure sequences and checking for correct replication of those sequences by tapping brochures in the same order.
/// </summary>
[RequireComponent(typeof(IPromotionalLevelAnimations))]
public class PracticeLevelController : PersonalityGameLevel
{

    // keys for animations
    const int BROCHURE_COLOUR_NUM_TAP = 0;
    const int BROCHURE_COLOUR_NUM_CORRECT = 1;
    const int BROCHURE_COLOUR_NUM_INCORRECT = 2;

    public delegate List<PromotionalSequenceItem> SequenceFactory(int numRegularItems, int numDistractorItems, int maxConsecutiveDistractors, int numBrochures);
    /// <summary>
    /// Defaults to PromotionalSequenceFactory.Generate; any method with the same signature can be
    /// assigned to change how sequences are built.
    /// </summary>
    public SequenceFactory sequenceFactory = new PromotionalSequenceFactory(null).Generate;
	
    //the things that make this level & ui unique

    [Header("Psych Values")]
    public int maxConsecutiveFailures = 2;
	public int minSequenceLength = 3;
	public int maxSequenceLength = 7;
	public int sequenceIncrease = 1;
    /// <summary>
    /// Length of the extra window after a correct entry in which any further tap turns the round
    /// into a failure.
    /// </summary>
    public float endTimeoutSeconds = 1f;

    [Header("Object references")]
    [Tooltip("The move time of the animating boxes")]
    public Button[] brochures;
    public GameObject loadingIndicator;
    public InstructionController instructionController;
    public InstructionController desktopInstructionController;
    public ScreenFade screenFade;
    public Image background;

    [Header("Other Config")]
    public float preSequencePause = 2f;
    [Tooltip("Time to wait after the player has finihsed entering a sequence")]
    public float postAnswerPause = 2f;

    public float sequenceItemPause = 0.75f;
    /// <summary>
    /// Each shown item takes sequenceItemPause plus postSequenceItemPause, which is 1.05 s with the
    /// defaults, plus any indicator animation time.
    /// </summary>
    public float postSequenceItemPause = 0.3f;
    public Color brochureSequenceFadeColor = new Color(0.2f, 0.2f, 0.2f, 1f);

    [Header("Audio")]
    [Range(0f, 1f)]
    public float backgroundVolume = 0f;
    public AudioClip backgroundSound;
    public AudioClip clickSound;
    public SimpleAudioManager audioManager;

    private bool allowInteraction = false;
    private IAPI api;
    private int? userResponse = null;
    private bool helpShowing = false;

    private IPromotionalLevelAnimations levelAnimations;

    public override void Start()
    {
        base.Start();
        levelAnimations = GetComponent<IPromotionalLevelAnimations>();
        levelAnimations.SetupIntro();
        StartCoroutine(GameSequence());
    }

    /// <summary>
    /// Only the latest tap is kept in userResponse; each button's first child is taken to be its
    /// glow object.
    /// </summary>
    public void BrochureTapped(int number)
    {
        if (allowInteraction)
        {
            this.api.Log("button_select", levelId, number);

            this.userResponse = number;
            var findGlow = brochures[number].transform.GetChild(0).gameObject;
            findGlow.SetActive(true);
            var brochureAnim = brochures[number].GetComponentInChildren<UIPunchColourAnim>();
            StartCoroutine(brochureAnim.Animate(BROCHURE_COLOUR_NUM_TAP, BROCHURE_COLOUR_NUM_TAP));
        }
    }

    public void HelpStarted()
    {
        DisableInteraction();
        helpShowing = true;
    }

    public void HelpEnded()
    {
        // Clears helpShowing first because EnableInteraction does nothing while it is set.
        helpShowing = false;
        EnableInteraction();
    }

    public void FadeLevel()
    {
        background.CrossFadeAlpha(0.7f, 0.3f, false);
    }

    public void UnFadeLevel()
    {
        background.CrossFadeAlpha(1f, 0.3f, false);
    }

    IEnumerator GameSequence()
    {
        audioManager.PlayFancy(backgroundSound, backgroundVolume, loopSound: true);

        yield return StartCoroutine(DoLevelStart());

        // Assigned only after DoLevelStart completes; taps are ignored until interaction is
        // first enabled below.
        api = SCAPI.personalityInstance;
        loadingIndicator.SetActive(false);

        StartCoroutine(AudioUtils.FadeAudioIn(1f));

        yield return StartCoroutine(screenFade.FadeIn());

        DisableInteraction();
        // Both instruction paths show the first five boxes from index 0 and then offer a repeat.
        if (DeviceUtils.IsDesktopOS())
        {
            yield return StartCoroutine(desktopInstructionController.ShowInstructions(levelId, 0, maxnum: 5));
        }
        else
        {
            yield return StartCoroutine(instructionController.ShowInstructions(levelId, 0, maxnum: 5));
        }

        EnableInteraction();

        // Only one part is played, with zero distractors.
        yield return StartCoroutine(GamePart(0));

        yield return new WaitForSeconds(1);
        UnFadeLevel();
        yield return StartCoroutine(levelAnimations.FadeActiveIndicator());
        DisableInteraction();
        StartCoroutine(AudioUtils.FadeAudioOut(1f));

        // end game
        yield return StartCoroutine(DoLevelEnd(loadingIndicator, screenFade));
    }

    IEnumerator GamePart(int numDistractors)
    {
        api.Log("new_part", levelId, numDistractors);
		int sequenceLength = minSequenceLength;
		int consecutiveFailures = 0;

		int numTaps = 0;
		int numCorrect = 0;

        DisableInteraction();

        // With the defaults (lengths 3 to 7, step 1, limit of two failures) a flawless run plays
        // five rounds of lengths 3 to 7, and two misses in a row end the part early.
        while (sequenceLength <= maxSequenceLength && consecutiveFailures < maxConsecutiveFailures) {
			api.Log("new_sequence", levelId, sequenceLength);

			// generate a sequence of brochure indices
			List<PromotionalSequenceItem> sequence = sequenceFactory(sequenceLength, numDistractors, Mathf.Max(1, numDistractors - 1), brochures.Length);

            yield return StartCoroutine(levelAnimations.FadeActiveIndicator());

            // show the sequence
            FadeLevel();
            yield return new WaitForSeconds(preSequencePause);
			foreach (PromotionalSequenceItem item in sequence) {

                var brochuceImage = brochures[item.brochureNum].GetComponent<Image>();
                // Every item's brochure is tinted while it is presented, but only items with
                // include set get the glow indicator and a button_glow log.
                brochuceImage.color = brochureSequenceFadeColor;

                Transform indPos = brochures[item.brochureNum].gameObject.transform;
                if (item.include)
                {
                    api.Log("button_glow", levelId, item.brochureNum);
                    yield return StartCoroutine(levelAnimations.ShowIncludeIndicator(item.brochureNum, indPos));
                }

                yield return new WaitForSeconds(sequenceItemPause);
                yield return StartCoroutine(levelAnimations.HideActiveIndicator());

                brochuceImage.color = Color.white;

                yield return new WaitForSeconds(postSequenceItemPause);
			}

            bool sequenceCorrect = true;

			// wait for the player to enter a sequence
			numTaps = 0;
			EnableInteraction();

            // fade stuff back in again
            UnFadeLevel();

            int count = 0;

			// Each tap is compared in order with the item's brochureNum, whether or not the item
			// was marked include; the first mismatch ends input for the round.
			foreach (PromotionalSequenceItem item in sequence) {
				userResponse = null;
				EnableInteraction();
				while (userResponse == null) {
					yield return new WaitForFixedUpdate();
				}
                numTaps++;
                DisableInteraction();

				if (userResponse != item.brochureNum) {
					sequenceCorrect = false;
					break;
				}

                if (count < sequence.Count)
                {
                    audioManager.Play(clickSound);
                }
                count++;
			}
			// Holds the last brochure tapped: the wrong one on a miss, otherwise the final correct
			// one unless an over-tap below replaces it.
			int? finalUserResponse = userResponse;

			// also wait for a timer if the player gets it right (so they dont get accidental over-taps)
			if (sequenceCorrect) {
				float finalWaitStartTime = Time.time;
				userResponse = null;
				EnableInteraction();
				while (userResponse == null && Time.time - finalWaitStartTime < endTimeoutSeconds) {
					yield return new WaitForFixedUpdate();
				}
				DisableInteraction();
				if (userResponse != null) {
					finalUserResponse = userResponse;
					numTaps++;
					sequenceCorrect = false;
				}
			}

            // The result animations play from the position of that last tapped brochure.
            var lastBrochurePos = brochures[(int)finalUserResponse].gameObject.transform;
            if (sequenceCorrect) {
				// great success
				api.Log("correct", levelId, numTaps);
				numCorrect++;
				consecutiveFailures = 0;
				// A success clears the failure run and lengthens the next sequence by
				// sequenceIncrease.
				sequenceLength += sequenceIncrease;
                // animate right

                for (int j = 0; j < brochures.Length; j++)
                {
                    var findGlow = brochures[j].transform.GetChild(0).gameObject;
                    findGlow.SetActive(true);
                    var brochureAnim = brochures[j].GetComponentInChildren<UIPunchColourAnim>();
                    StartCoroutine(brochureAnim.Animate(BROCHURE_COLOUR_NUM_CORRECT, BROCHURE_COLOUR_NUM_CORRECT));
                }

                yield return StartCoroutine(levelAnimations.ShowSequenceCorrect(finalUserResponse.Value, lastBrochurePos));
                
			} else {
				// oops
				api.Log("incorrect", levelId, numTaps);
				consecutiveFailures++;
				// animate wrong

                for (int j = 0; j < brochures.Length; j++)
                {
                    var findGlow = brochures[j].transform.GetChild(0).gameObject;
                    findGlow.SetActive(true);
                    var brochureAnim = brochures[j].GetComponentInChildren<UIPunchColourAnim>();
                    StartCoroutine(brochureAnim.Animate(BROCHURE_COLOUR_NUM_INCORRECT, BROCHURE_COLOUR_NUM_INCORRECT));
                }

                yield return StartCoroutine(levelAnimations.ShowSequenceIncorrect(finalUserResponse.Value, lastBrochurePos));
            }

            // Uses a fixed 2, not maxConsecutiveFailures. With the default of 2 the loop ends
            // instead; with a higher limit, two failures in a row still raise the length and
            // reset the count.
            if (consecutiveFailures == 2 && consecutiveFailures < maxConsecutiveFailures)
            {
                sequenceLength += sequenceIncrease;
				consecutiveFailures = 0;
			}
			yield return new WaitForSeconds(postAnswerPause);
		}
    }

    private void DisableInteraction()
    {
        allowInteraction = false;
        foreach (var b in this.brochures)
            b.interactable = false;
    }

    private void EnableInteraction()
    {
        // While help is showing this returns early, so the round's wait loops stall until
        // HelpEnded enables interaction.
        if (helpShowing) return;
        allowInteraction = true;
        foreach (var b in this.brochures)
        {
            // Sends each button a pointer-up so none is left in a pressed state before it becomes
            // interactable again.
            b.OnPointerUp(new PointerEventData(EventSystem.current));
            b.interactable = true;
        }
    }

    private void BoxMoveComplete(GameObject box)
    {
        // Destroys the object passed in, not this controller.
        Destroy(box);
    }
}
