/*
 * Runs a tutorial that shows sequences of brochure choices, then replays them as button presses
 * ending in a correct or incorrect result. Setup must run before DoInstruction, because it creates
 * the sequence list and reads the level animations and fade colour from the
 * PracticeLevelController. Each instruction first resets all brochures and stops every coroutine,
 * then its case may start looping coroutines. Step 2 fills the shared sequence, step 3 replays it,
 * and step 7 clears it and refills it. CleanUp stops the coroutines and returns each brochure to
 * white with its overlay hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using GameCommon;
using GameCommon.Animations;
using System.Collections;
using System.Collections.Generic;

public class SCPromotionalDesktopInstructionActions : InstructionActions 
{
	/// <summary>
	/// The direct children of this object are the brochures, and a sequence item's brochure number
	/// is a child index into them. Each child needs an Image and an overlay child that carries
	/// UIPunchColourAnim.
	/// </summary>
	public GameObject brochures;
	
	public SimpleAudioManager audioManager;

	[Tooltip("How long each sequence indicator should be on screen when demoing a sequence to the player")]
	public float sequenceDemoIndicatorWait;
	
	public AudioClip pressSound;

	/// <summary>
	/// Shared between instructions: step 2 appends three items without clearing the list, step 3
	/// replays whatever it holds, and step 7 clears it before adding new items.
	/// </summary>
	protected List<PromotionalSequenceItem> sequence;

	protected IPromotionalLevelAnimations levelAnimations;

	protected Color brochureSequenceFadeColor;


	public override void Setup()
	{
		foreach (GameObject brochure in GetBrochureObjects())
		{
			GetBrochureImage(brochure).color = Color.white;
			GetBrochureOverlay(brochure).gameObject.SetActive(false);
		}

		sequence = new List<PromotionalSequenceItem>();

		// Both lookups use the first PracticeLevelController found, and the animations interface
		// comes from that same object.
		levelAnimations = FindObjectOfType<PracticeLevelController>().GetComponent<IPromotionalLevelAnimations>();
		brochureSequenceFadeColor = FindObjectOfType<PracticeLevelController>().brochureSequenceFadeColor;
	}

	public override void DoInstruction(int x, InstructionBox instructionBox)
	{
		// This runs for every instruction number, including numbers with no case, so each step
		// starts with no coroutines running, indicators hidden and brochures white.
		CommonInstructionSetup();

		PracticeLevelController controller = FindObjectOfType<PracticeLevelController>();
		switch (x)
		{
			case 1:
				instructionBox.FormatText(new string[]{companyNameShort});
				break;
			case 2:
				controller.FadeLevel();

				sequence.Add(new PromotionalSequenceItem(0, true));
				sequence.Add(new PromotionalSequenceItem(2, true));
				sequence.Add(new PromotionalSequenceItem(3, true));

				// showPresses is false, so this demo loops through the sequence with include
				// indicators until the next instruction stops it.
				StartCoroutine(ShowSequence(sequence, true, false));
				break;
			case 3:
				controller.UnFadeLevel();
				// repeat is true, so the press replay of the step 2 sequence keeps looping and
				// ends each pass with the correct result.
				StartCoroutine(ShowPresses(sequence, true, true));
				break;
			case 6:
				PromotionalSequenceItem item = new PromotionalSequenceItem(2, false);
				Transform brochureTransform = brochures.transform.GetChild(item.brochureNum).gameObject.transform;
				Image brochureImage = brochures.transform.GetChild(item.brochureNum).GetComponent<Image>();
				// Case 6 only tints brochure child 2 with the fade colour and shows no indicator.
				brochureImage.color = brochureSequenceFadeColor;
				break;
			case 7:
				instructionBox.FormatText(new []{emphasisColour});
				StartCoroutine(levelAnimations.HideIndicator());

				sequence.Clear();
				sequence.Add(new PromotionalSequenceItem(2, false));
				sequence.Add(new PromotionalSequenceItem(0, false));
				sequence.Add(new PromotionalSequenceItem(1, false));

				// The items have include set to false, so no include indicators appear, and each
				// loop replays the presses ending with the incorrect result.
				StartCoroutine(ShowSequence(sequence, false, true));
				break;
			case 8:
				instructionBox.FormatText(new []{emphasisColour});
				break;
		}
	}

	public override void CleanUp()
	{
		StopAllCoroutines();

		foreach (GameObject brochure in GetBrochureObjects())
		{
			GetBrochureImage(brochure).color = Color.white;
			GetBrochureOverlay(brochure).gameObject.SetActive(false);
		}
	
		// This is started after StopAllCoroutines, so the indicator hide is not cancelled by it.
		StartCoroutine(levelAnimations.HideIndicator());
	}

	private void CommonInstructionSetup()
	{
		// Stopping comes before the hide is started, so the new hide coroutine survives the stop.
		StopAllCoroutines();
		StartCoroutine(levelAnimations.HideActiveIndicator());

		for (int i = 0; i < brochures.transform.childCount; i++)
		{
			// Every brochure must have at least one child, or GetChild(0) throws.
			GameObject childObj = brochures.transform.GetChild(i).transform.GetChild(0).gameObject;
			childObj.SetActive(false);
		}
		// Only active objects are visited, so the Images on the first children just deactivated
		// keep their current colour.
		foreach (Image image in brochures.GetComponentsInChildren<Image>())
		{
			image.color = Color.white;
		}
	}
	
	/// <summary>
	/// Each item is tinted, given an include indicator if flagged, held for
	/// sequenceDemoIndicatorWait, then its indicator is hidden and it returns to white, followed by
	/// a 0.5s gap. For example, three items with a 1s wait take 3 × (1 + 0.5) + 0.5 = 5s per pass,
	/// plus the time the animations take.
	/// </summary>
	protected IEnumerator ShowSequence(List<PromotionalSequenceItem> sequence, bool isCorrect, bool showPresses)
	{
		while (true)
		{
			foreach (PromotionalSequenceItem item in sequence)
			{
				GameObject brochureObject = GetBrochureObject(item.brochureNum);
				Image brochureImage = GetBrochureImage(brochureObject);
				brochureImage.color = brochureSequenceFadeColor;
				Transform brochureTransform = brochureObject.transform;

				if (item.include)
				{
					yield return StartCoroutine(levelAnimations.ShowIncludeIndicator(item.brochureNum, brochureTransform));
				}
				
				yield return new WaitForSeconds(sequenceDemoIndicatorWait);
				yield return StartCoroutine(levelAnimations.HideActiveIndicator());
				brochureImage.color = Color.white;
				yield return new WaitForSeconds(0.5f);
			}

			yield return new WaitForSeconds(0.5f);
			if (showPresses)
			{
				// repeat is false here, so each pass of the outer loop plays the presses only
				// once.
				yield return StartCoroutine(ShowPresses(sequence, isCorrect, false));
			}
		}
	}

	/// <summary>
	/// The press sound is played and each brochure's overlay flashes in sequence order, waiting for
	/// each flash to finish. Then every overlay animates at once with the result, and the result
	/// indicator appears on the last brochure before it fades.
	/// </summary>
	protected IEnumerator ShowPresses(List<PromotionalSequenceItem> sequence, bool isCorrect, bool repeat)
	{
		do
		{
			foreach (PromotionalSequenceItem item in sequence)
			{
				// The sound is optional; an unassigned clip skips playback.
				if (pressSound)
				{
					audioManager.Play(pressSound);
				}
				UIPunchColourAnim overlay = GetBrochureOverlay(GetBrochureObject(item.brochureNum));
				overlay.gameObject.SetActive(true);
				yield return StartCoroutine(overlay.Animate(0, 0, true));
				overlay.gameObject.SetActive(false);
			}
			
			yield return new WaitForSeconds(0.5f);
			foreach (GameObject brochure in GetBrochureObjects())
			{
				UIPunchColourAnim overlay = GetBrochureOverlay(brochure);
				overlay.gameObject.SetActive(true);
				int num = isCorrect ? 1 : 2;
				// These animations are started without waiting, so all brochures animate together;
				// the argument is 1 for correct and 2 otherwise.
				StartCoroutine(overlay.Animate(num, num, true));
			}

			// The result indicator is anchored on the last item's brochure, so the sequence must
			// not be empty, or the index becomes -1 and this throws.
			int brochureNum = sequence[sequence.Count - 1].brochureNum;
			Transform brochureTransform = GetBrochureObject(brochureNum).transform;
			if (isCorrect)
			{
				yield return StartCoroutine(levelAnimations.ShowSequenceCorrect(brochureNum, brochureTransform));
			}
			else
			{
				yield return StartCoroutine(levelAnimations.ShowSequenceIncorrect(brochureNum, brochureTransform));
			}

			yield return new WaitForSeconds(1f);
			yield return StartCoroutine(levelAnimations.FadeActiveIndicator());
			yield return new WaitForSeconds(0.5f);
		} while (repeat);
	}
	
	private IEnumerable<GameObject> GetBrochureObjects()
	{
		foreach (Transform child in brochures.transform)
		{
			yield return child.gameObject;
		}
	}

	private GameObject GetBrochureObject(int index)
	{
		return brochures.transform.GetChild(index).gameObject;
	}

	private Image GetBrochureImage(GameObject brochureObject)
	{
		return brochureObject.GetComponent<Image>();
	}

	private UIPunchColourAnim GetBrochureOverlay(GameObject brochureObject)
	{
		// Passing true also finds the overlay while it is inactive, which it is between flashes.
		return brochureObject.GetComponentInChildren<UIPunchColourAnim>(true);
	}
}
