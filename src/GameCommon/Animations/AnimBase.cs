using System.Collections;
using UnityEngine;

namespace GameCommon.Animations {
/// <summary>An animation that can be played forwards or backwards as a coroutine.</summary>
public abstract class AnimBase : MonoBehaviour {
    public abstract IEnumerator Animate(bool forward);
}
}
