/*
 * Shows a feedback marker at a given transform's position. Each public Show method picks a sprite
 * and a sound, and the private Show reactivates the object, resets its alpha and scale and moves
 * it there. Hide deactivates the marker and FadeOut fades its image.
 */
using GameCommon.Animations;
using UnityEngine;
using UnityEngine.UI;

public class BrochureIndicator : MonoBehaviour
{
	public Sprite wrongSprite;
	public Sprite correctSprite;
	public Sprite includeSprite;
	public AudioClip correctSound;
	public AudioClip wrongSound;
	public AudioClip clickSound;
	public GameCommon.SimpleAudioManager audioManager;
	public float fadeTime = 0.3f;
	[Range(0.5f, 1.5f)]
	public float imageScale;
	public AnimBase enterAnim;
	/// <summary>
	/// Cached in Awake from the first Image found on this object or its children, so Show must not
	/// run before Awake.
	/// </summary>
	private Image image;

	public void Awake()
	{
		image = GetComponentInChildren<Image>();
	}

	public void ShowWrong(Transform posTform)
	{
		Show(wrongSprite, posTform, false, false);
		audioManager.Play(wrongSound, 1f);
	}

	public void ShowCorrect(Transform posTform)
	{
		Show(correctSprite, posTform, false, false);
		audioManager.Play(correctSound, 1f);
	}

	public void ShowInclude(Transform posTform)
	{
		Show(includeSprite, posTform, true, true);
		audioManager.Play(clickSound, 1f);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void FadeOut()
	{
		if (image != null)
		{
			image.CrossFadeAlpha(0, fadeTime, false);
		}
	}

	private void Show(Sprite sprite, Transform posTform, bool nativeSize = false, bool animate = true)
	{
		gameObject.SetActive(true);
		image.sprite = sprite;
		if (nativeSize)
		{
			image.SetNativeSize();
		}
		if (animate)
		{
			StartCoroutine(enterAnim.Animate(true));
		}
		// Resets alpha instantly, so a marker that FadeOut has faded becomes visible again.
		image.CrossFadeAlpha(1, 0, false);
		image.transform.localScale = new Vector3(imageScale, imageScale, 0);
		transform.position = new Vector2(posTform.position.x, posTform.position.y);
	}
}
