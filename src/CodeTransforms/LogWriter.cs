/*
 * Static Write, Begin and End take a message and return without doing anything; the class holds no
 * state.
 */
namespace CodeTransforms
{
    internal sealed class LogWriter
    {
        public LogWriter()
        {
        }

        public static void Write(string message)
        {
        }

        public static void Begin(string message)
        {
        }

        public static void End(string message)
        {
        }
    }
}
