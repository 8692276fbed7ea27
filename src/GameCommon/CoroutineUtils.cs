using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameCommon {
public static class CoroutineUtils {

    /// <summary>
    /// Runs routine on owner. An exception from the routine, or from an IEnumerator it yields
    /// (run in place, as Unity does), ends the routine and goes to onException instead of the
    /// caller. The result can be yielded to wait for the routine.
    /// </summary>
    public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, Action<Exception> onException) {
        return owner.StartCoroutine(Guarded(routine, onException));
    }

    static IEnumerator Guarded(IEnumerator routine, Action<Exception> onException) {
        var stack = new Stack<IEnumerator>();
        stack.Push(routine);
        while (stack.Count > 0) {
            var top = stack.Peek();
            bool more;
            try {
                more = top.MoveNext();
            } catch (Exception e) {
                if (onException != null) {
                    onException(e);
                }
                yield break;
            }
            if (!more) {
                stack.Pop();
            } else if (top.Current is IEnumerator nested) {
                stack.Push(nested);
            } else {
                yield return top.Current;
            }
        }
    }

    /// <summary>
    /// Wraps coroutine so that, once it has run for a value, action is called with that value.
    /// </summary>
    public static Func<T, IEnumerator> AsDelegatingCoroutine<T>(Func<T, IEnumerator> coroutine, Action<T> action) {
        return value => Delegating(coroutine, action, value);
    }

    static IEnumerator Delegating<T>(Func<T, IEnumerator> coroutine, Action<T> action, T value) {
        if (coroutine != null) {
            var en = coroutine(value);
            while (en.MoveNext()) {
                yield return en.Current;
            }
        }
        if (action != null) {
            action(value);
        }
    }
}
}
