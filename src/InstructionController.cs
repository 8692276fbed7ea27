/*
 * Steps through this object's children as instruction boxes, showing one at a time and waiting for
 * a tap before hiding it. ShowInstructions is a coroutine that runs the whole flow. It enables
 * tapping and lets an optional InstructionActions component on the same object set up, act on each
 * step and clean up. It logs each show and dismissal to the metrics API chosen in Awake. Update
 * and the ContinueInstructions property both set the continueInstructions flag that the coroutine
 * polls, and after the last box a yes/no dialog can rerun the whole sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameCommon;
using GameCommon.Dialogs;
using GameCommon.Animations;
using GameMetricsApi;

/// <summary>
/// Controller for showing instruction boxes one after another, each dismissed by a screen tap, with an optional offer to repeat them.
/// </summary>
public class InstructionController : MonoBehaviour
{

	//the things that make this level & ui unique
	public YesNoDialog repeatDialog;

	private InstructionActions instructionActions;
    private bool allowScreenTap = false;
    private bool continueInstructions = false;
    private bool? repeatInstructions = null;
    private IAPI api;

    private int? _maxNum = null;

    public int? MaxNum
    {
        get { return _maxNum; }
        set
        {
            // Accepts only a non-null value no larger than the child count; null or anything above
            // childCount throws IndexOutOfRangeException.
            if (value != null && value <= this.transform.childCount)
                _maxNum = value;
            else
                throw new IndexOutOfRangeException();
        }
    }

    public bool ContinueInstructions
    {
        get { return continueInstructions; }
        set { continueInstructions = value; }
    }

    public bool AllowScreenTap
    {
        get { return allowScreenTap; }
        set { allowScreenTap = value; }
    }

    public void Awake()
    {
        // Personality levels log through the personality instance; every other level type uses the
        // aptitude instance.
        api = LevelUtils.GetCurrentLevelType() == LevelType.PERSONALITY ? SCAPI.personalityInstance : SCAPI.aptitudeInstance;
        instructionActions = GetComponent<InstructionActions>();
        if (instructionActions == null)
            return; //if this component is null we just use the default implementation of instructions.
    }

    public void Update()
    {
        // A tap only counts while allowScreenTap is set; it raises the flag that the
        // ShowInstructions wait loop polls.
        if (allowScreenTap
            && Input.GetMouseButtonDown(0))
        {
                continueInstructions = true;
        }
    }

    /// <summary>
    /// Show instructions coroutine
    /// </summary>
    /// <param name="maxnum">The number of instructions we wish to show. Pass NULL to show all children quents</param>
    public IEnumerator ShowInstructions(string levelId, int startNum = 0, int? maxnum = null, bool offerRepeat = true)
    {
        // Assigns the field directly, so the MaxNum setter's range check is not applied to maxnum.
        _maxNum = maxnum;

        allowScreenTap = true;
        continueInstructions = false;
        if (instructionActions != null)
            instructionActions.Setup();
        // Example: maxnum 5 with eight children and startNum 0 shows children 0 to 4, logged as
        // instructions 1 to 5; null shows every child.
        var numToShow = _maxNum != null ? (int)_maxNum : this.transform.childCount;

        for (int i = startNum; i < numToShow; i++)
        {
            this.api.Log("show_instruction", levelId, i + 1);
            var instructionBox = this.transform.GetChild(i).GetComponent<InstructionBox>();
            if (instructionBox != null)
                instructionBox.gameObject.SetActive(true);

            if (instructionActions != null)
                instructionActions.DoInstruction(i + 1, instructionBox);
            
            // Clears any tap registered before this box appeared, so an earlier tap cannot dismiss
            // it at once.
            continueInstructions = false;

            while (!continueInstructions)
            {
                yield return new WaitForFixedUpdate();
            }
            continueInstructions = false;

            if (instructionBox != null)
                instructionBox.gameObject.SetActive(false);

            this.api.Log("dismiss_instruction", levelId);
        }

        if (instructionActions != null)
            instructionActions.CleanUp();

        if (offerRepeat)
        {
            // Tapping is turned off before the dialog so taps on the dialog do not set
            // continueInstructions.
            allowScreenTap = false;
            yield return new WaitForFixedUpdate();

            this.api.Log("show_repeat_instructions", levelId);

            yield return StartCoroutine(repeatDialog.DisplayChoice((choice) => { repeatInstructions = choice; }, 
                I18n._("msg", "Would you like to read the instructions again?"))); //  i18n:context("msg")

            if (repeatInstructions != null && !(bool) repeatInstructions)
                this.api.Log("repeat_instructions_no", levelId);

            // The answer is reset before rerunning so the next pass starts undecided; the rerun
            // keeps offerRepeat at its default of true, so the offer returns after every repeat.
            if (repeatInstructions != null && (bool)repeatInstructions)
            {
                this.api.Log("repeat_instructions_yes", levelId);
                repeatInstructions = null;
                yield return StartCoroutine(ShowInstructions(levelId, startNum, maxnum));
            }
        }
    }
}
