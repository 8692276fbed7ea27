using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon.Animations {
/// <summary>
/// Punches the Graphic on this object to one colour of the list (0 tap, 1 correct, 2 incorrect),
/// then eases it over duration towards another: to clear by default, or onto that colour when
/// holdColour is set (the overlay stays lit until its owner hides it).
/// </summary>
public class UIPunchColourAnim : AnimBase {
    public Color[] colours = { Color.white, Color.green, Color.red };
    public float duration = 0.5f;

    public IEnumerator Animate(int fromColour, int toColour, bool holdColour = false) {
        var graphic = GetComponent<Graphic>();
        if (graphic == null) yield break;
        Color start = colours[fromColour];
        Color end = colours[toColour];
        if (!holdColour) end.a = 0;
        foreach (var t in LerpUtils.LerpOverTime(duration)) {
            float eased = 1 - (1 - t) * (1 - t);
            graphic.color = Color.Lerp(start, end, eased);
            if (t < 1) yield return null;
        }
    }

    /// <summary>The tap punch (index 0), whichever the direction.</summary>
    public override IEnumerator Animate(bool forward) {
        return Animate(0, 0);
    }
}
}
