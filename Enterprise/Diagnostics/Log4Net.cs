using Enterprise;

namespace Enterprise.Diagnostics
{
    // Class for interacting with Log4Net Logging Utility
    public static class Log4Net
    {
        // Supports configuration from a single string object
        public static string Configuration { get; set; }
    }
}
