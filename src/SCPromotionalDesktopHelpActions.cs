/*
 * Fades the practice level at help instruction 1 and restores it at instruction 3; any other
 * instruction number does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class SCPromotionalDesktopHelpActions : InstructionActions 
{
	public override void Setup()
	{
	}


	public override void DoInstruction(int x, InstructionBox instructionBox)
	{
		// The controller is looked up again on every call instead of being cached.
		PracticeLevelController controller = FindObjectOfType<PracticeLevelController>();
		switch (x)
		{
			case 1:
				controller.FadeLevel();
				break;
			case 3:
				controller.UnFadeLevel();
				break;
		}
	}

	public override void CleanUp()
	{
	}
}
