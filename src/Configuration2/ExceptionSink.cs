namespace Configuration2
{
    /// <summary>
    /// Has no members.
    /// </summary>
    internal sealed class ExceptionSink
    {
    }
}
