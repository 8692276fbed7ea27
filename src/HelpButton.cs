/*
 * Shows the current level's instructions when help is clicked. It logs each request and disables
 * the button until the instruction coroutine finishes. On desktop it uses the desktop controller
 * if one is assigned. The start and end events bracket each run.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using GameCommon;
using System.Collections.Generic;

public class HelpButton : MonoBehaviour {
    public Button button;
    public InstructionController instructionController;
    public InstructionController desktopInstructionController;

    public int instructionStartNum;
    public int instructionMaxNum = -1;

    public UnityEvent onHelpStart;
    public UnityEvent onHelpEnd;

    private bool instructionsRunning;

    private SCAPI.MetricsLogger Log;
    private string levelId;

    public void Awake() {
        Log = SCAPI.GetLoggerForScene();
        levelId = LevelUtils.GetCurrentLevelId();
    }

    public void OnClick() {
        // This logs on every click, even while instructions are already showing.
        Log("help_requested", levelId);
        if (!instructionsRunning) {
            StartCoroutine(DoInstructions());
        }
    }

    private IEnumerator DoInstructions() {
        instructionsRunning = true;

        button.interactable = false;
        onHelpStart.Invoke();
        if (DeviceUtils.IsDesktopOS() && desktopInstructionController != null) {
            // A negative instructionMaxNum, such as the default of -1, passes null as the maximum.
            yield return StartCoroutine(desktopInstructionController.ShowInstructions(LevelUtils.GetCurrentLevelId(), instructionStartNum, instructionMaxNum < 0 ? (int?)null : instructionMaxNum, true));
        } else {
            yield return StartCoroutine(instructionController.ShowInstructions(LevelUtils.GetCurrentLevelId(), instructionStartNum, instructionMaxNum < 0 ? (int?)null : instructionMaxNum, true));
        }
        onHelpEnd.Invoke();
        button.interactable = true;

        // The flag is cleared only after the coroutine ends, so clicks made in between start
        // nothing new.
        instructionsRunning = false;
    }
}
