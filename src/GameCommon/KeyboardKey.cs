/*
 * Mirrors a physical key on screen. Update watches one KeyCode and calls AnimateButton on press
 * and on release, which swaps the sprite and either recolours the child text or shifts it down.
 * StartDemo drives the same animation without input, toggling it until StopDemo clears the shared
 * showingDemo flag.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon
{
	[RequireComponent(typeof(Image))]
	public class KeyboardKey : MonoBehaviour
	{
		public KeyCode key;
		public Sprite normalSprite;
		public Sprite pressedSprite;
		public Color textNormalColour = Color.clear;
		public Color textPressedColour = Color.clear;
		public bool Disabled;

		private TextWrapper textObject;
		private Vector3 textNormalPosition;
		private Vector3 textPressedPosition;
		private bool dimText;
		private bool showingDemo;

		public void Awake()
		{
			// Find the text object
			this.textObject = this.transform.GetComponentInChildren<TextWrapper>();
			if (this.textObject != null)
			{
				// Setting either colour switches the key into recolour mode, and the text
				// positions are then left unset and not used.
				if (textNormalColour != Color.clear || textPressedColour != Color.clear)
				{
					this.dimText = true;
				}
				else
				{
					// Store initial position of the text
					this.textNormalPosition = this.textObject.transform.localPosition;

					// The pressed text sits 20 units lower than the normal text.
					this.textPressedPosition = new Vector3(
						this.textNormalPosition.x,
						this.textNormalPosition.y - 20f,
						this.textNormalPosition.z);
				}
			}
		}

		public void Update()
		{
			// Don't even check keys if it's disabled
			if (Disabled)
			{
				return;
			}

			// Check if key is down
			if (Input.GetKeyDown(key))
			{
				this.AnimateButton(true);
			}

			// Check if key was released
			if (Input.GetKeyUp(key))
			{
				this.AnimateButton(false);
			}
		}

		public void AnimateButton(bool pressDown)
		{
			// On press, both branches return early and keep the pressed sprite; only the release
			// path falls through to restore the normal sprite.
			if (this.dimText)
			{
				if (pressDown)
				{
					GetComponent<Image>().sprite = pressedSprite;
					this.textObject.color = textPressedColour;
					return;
				}
				else
				{
					this.textObject.color = textNormalColour;
				}
			}
			else
			{
				// Swap sprites and text position
				if (pressDown)
				{
					GetComponent<Image>().sprite = pressedSprite;
					if (this.textObject != null)
						this.textObject.transform.localPosition = textPressedPosition;
					return;
				}
				else if (this.textObject != null)
				{
					this.textObject.transform.localPosition = textNormalPosition;
				}
			}

			// Set sprite
			GetComponent<Image>().sprite = normalSprite;
		}

		public IEnumerator StartDemo(float? pressTime = 0.4f)
		{
			showingDemo = true;
			// A null pressTime holds the key down once and the coroutine ends, so StopDemo is what
			// releases it.
			if(pressTime == null)
			{
				AnimateButton(true);
			}
			else
			{
				bool pressed = false;
				while (showingDemo)
				{
					GetComponent<Image>().sprite = pressed ? pressedSprite : normalSprite;
					AnimateButton(pressed);
					pressed = !pressed;

					// With the default 0.4 the key alternates every 0.4 seconds, so a full
					// press-and-release cycle takes 0.8 seconds; the loop checks showingDemo only
					// between waits.
					yield return new WaitForSeconds((float)pressTime);
				}
			}
		}

		public void StopDemo()
		{
			showingDemo = false;
			AnimateButton(false);
		}
	}
}
