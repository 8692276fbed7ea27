/*
 * Turns off UIButton's automatic pointer visuals; ShowPressDown and ShowPressUp can still be
 * called directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIRadioButton : UIButton
{
	public override void OnPointerDown(PointerEventData eventData){}
	public override void OnPointerUp(PointerEventData eventData){}
}
