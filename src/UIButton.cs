/*
 * Switches a button's text colour, and its Image sprite when one is assigned, between pressed and
 * released looks on pointer down and up. The press-down look is skipped while the Button on the
 * same object is not interactable, but releasing always restores the up look. Subclasses can
 * override the pointer handlers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameCommon;

// Inherit from this base class to create a type-specific button class
public class UIButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler 
{
	public TextWrapper text;
	public Color upTextColour;
	public Color downTextColour;

	public Sprite downSprite;
	public Sprite upSprite;

	private Button componentButton;

	public void Awake()
	{
		componentButton = GetComponent<Button>();
	}

	public virtual void OnPointerDown(PointerEventData eventData)	
	{
		if (!componentButton.interactable)
		{
			return;
		}

		ShowPressDown();
	}

	public virtual void OnPointerUp(PointerEventData eventData)	
	{
		ShowPressUp();
	}

	public void ShowPressDown()
	{
		text.color = downTextColour;
		if (downSprite != null)
		{
			// The Image must be on the same GameObject, and it is looked up on every press.
			GetComponent<Image>().sprite = downSprite;
		}
	}

	public void ShowPressUp()
	{
		text.color = upTextColour;
		if (upSprite != null)
		{
			GetComponent<Image>().sprite = upSprite;
		}
	}
}
