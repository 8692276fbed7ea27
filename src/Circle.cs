using UnityEngine;
using UnityEngine.UI;

public class Circle : MonoBehaviour
{
	public Image innerRing;
	public Image outerRing;
	public Image levelSymbol;
	public Image completedSymbol;
	private float speedA = 0.08f;
	private float speedB = 0.1f;
	private byte state;
	public bool levelComplete;
	public Sprite currentLevelRing;

	// Use this for initialization
	void Start()
	{
		this.outerRing.color = new Color(1, 1, 1, 0);
		this.levelSymbol.fillAmount = 0;
		this.completedSymbol.color = new Color(1, 1, 1, 0);
		state = 0;
	}

	public void SetCurrentLevelRing()
	{
		this.outerRing.sprite = this.currentLevelRing;
	}

	public void SetLevelSprite(Sprite selectedSprite)
	{
		this.levelSymbol.sprite = selectedSprite;
	}

	/// <summary>
	/// Here 3 is the end state. State 5 has no case, so the switch does nothing and the rings stay
	/// as they are.
	/// </summary>
	void FixedUpdate()
	{
		// Exit if finished
		if (state == 3)
		{
			return;
		}

		switch (state)
		{
			case 0:    // State 0: Fade in outer circle
				// Alpha rises by 0.08 each fixed step from 0, so it passes 0.95 after 12 steps
				// (0.96).
				this.outerRing.color += new Color(1, 1, 1, speedA);
				if (this.outerRing.color.a > 0.95f)
				{
					this.outerRing.color = Color.white;
					if (levelComplete)
					{
						state = 1;
					}
					else
					{
						state = 5;
					}
				}
				break;
			case 1:    // State 1: fill up the level completed circle
				// Each step closes a tenth of the remaining gap. From empty, the gap drops below
				// 0.05 after 29 steps (0.9^29 ≈ 0.047).
				this.innerRing.fillAmount += (1 - this.innerRing.fillAmount) * speedB;
				if (this.innerRing.fillAmount > 0.95f)
				{
					this.innerRing.fillAmount = 1;
					state = 3;
				}
				levelSymbol.fillAmount = innerRing.fillAmount;
				break;
			case 2: // State 2: Fade in the level complete symbol
					// Note that currently this case never gets used.
				this.completedSymbol.color += new Color(1, 1, 1, 0.2f);
				if (this.completedSymbol.color.a > 0.95f)
				{
					this.completedSymbol.color = Color.white;
					state = 3;
				}
				break;
		}
	}
}
