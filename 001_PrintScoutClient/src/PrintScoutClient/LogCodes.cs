/*
 * Integer levels for log entries: 0 error, 1 information, 2 debug.
 */
namespace PrintScoutClient
{
    public static class LogCodes
    {
        public const int Error = 0;

        public const int Information = 1;

        public const int Debug = 2;
    }
}
