/*
 * Buttons record their number through ButtonPressed, and WaitForButtonPress polls each physics
 * step until that number arrives, then runs the callback and clears the stored number.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class WaitForButton : MonoBehaviour 
{
	public int? buttonPressed = null;

	public void ButtonPressed(int buttonNum)
	{
		buttonPressed = buttonNum;
	}
	
	public IEnumerator WaitForButtonPress(int button, Action callback)
	{
		while (buttonPressed == null || buttonPressed != button)
		{
			yield return new WaitForFixedUpdate();
		}
		
		callback();
		buttonPressed = null;
	}
}
