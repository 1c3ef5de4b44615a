using System.Runtime.CompilerServices;

namespace OCControl.Services
{
    internal static class Logger
    {
        private static readonly Cyberel.Logger _logger = new Cyberel.Logger(typeof(Logger).Assembly.Location);

        public static void WriteEntry(string message, [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            _logger.WriteEntry(message, sourceFilePath, sourceLineNumber);
        }
    }
}
