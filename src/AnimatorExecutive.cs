using UnityEngine;

public enum Ease
{
    Linear,
    EaseIn,
    EaseOut,
    EaseInOut
}

/// <summary>
/// Runs small tween animations on a coroutine of the owner.
/// </summary>
public static class AnimatorExecutive
{
    public static void AnimatePosition(MonoBehaviour owner, GameObject target, Vector3 position, float duration, Ease ease)
    {
    }
}
