using System.Collections;
using UnityEngine;

public enum Ease
{
    Linear,
    EaseIn,
    EaseOut
}

/// <summary>
/// Runs small tween animations on a coroutine of the owner.
/// </summary>
public static class AnimatorExecutive
{
    public static void AnimatePosition(MonoBehaviour owner, GameObject target, Vector3 position, float duration, Ease ease)
    {
        owner.StartCoroutine(MovePosition(target.transform, position, duration, ease));
    }

    /// <summary>
    /// Moves target's local position to position over duration seconds, one step per frame.
    /// </summary>
    public static IEnumerator MovePosition(Transform target, Vector3 position, float duration, Ease ease)
    {
        var start = target.localPosition;
        for (var elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
        {
            target.localPosition = Vector3.Lerp(start, position, Evaluate(ease, elapsed / duration));
            yield return null;
        }
        target.localPosition = position;
    }

    private static float Evaluate(Ease ease, float t)
    {
        switch (ease)
        {
            case Ease.EaseIn:
                return t * t;
            case Ease.EaseOut:
                return t * (2 - t);
            default:
                return t;
        }
    }
}
