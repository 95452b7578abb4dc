namespace CustomUI
{
    /// <summary>
    /// The side a sliding panel comes in from or leaves to.
    /// </summary>
    public enum AnimationDirection
    {
        Left,
        Right,
        Top,
        Bottom
    }
}
