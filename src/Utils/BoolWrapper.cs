namespace Utils
{
    /// <summary>
    /// A result that a coroutine reports through: whether the call succeeded, or that it was already
    /// running.
    /// </summary>
    public class BoolWrapper
    {
        public bool WasSuccessful;
        public bool AlreadyRunning;
    }
}
