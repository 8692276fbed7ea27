/*
 * Base for instruction step behaviours: subclasses supply Setup, DoInstruction and CleanUp; Awake
 * caches the game names and the emphasis colour as hex for their text.
 */
using System.Collections;
using GameCommon;
using UnityEngine;

public abstract class InstructionActions : MonoBehaviour
{
	protected string companyName;
	protected string companyNameShort;
	protected string emphasisColour;

	public abstract void Setup();

	public abstract void DoInstruction(int x, InstructionBox instructionBox);

	public abstract void CleanUp();

	public void Awake()
	{
		companyName = GlobalConsts.IN_GAME_COMPANY_NAME;
		companyNameShort = GlobalConsts.IN_GAME_COMPANY_NAME_SHORT;
		emphasisColour = ColourUtils.ColourToHex(GlobalConsts.TEXT_EMPHASIS_COLOUR);
	}

	protected IEnumerator WaitForKeyboardKey(KeyCode key)
	{
		while (!Input.GetKeyDown(key))
		{
			yield return null;
		}

		// Polled each frame; on the first key press this lets the InstructionController on the
		// same object continue.
		GetComponent<InstructionController>().ContinueInstructions = true;
	}
}
