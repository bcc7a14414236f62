using System;

namespace Enterprise.Configuration
{
    /// <summary>Expands %VARIABLE% tokens in configuration text (log4net.config, appSettings values).</summary>
    public static class EnvVarsConfigurationSectionHandler
    {
        public static string ReplaceString(string text)
        {
            return Environment.ExpandEnvironmentVariables(text);
        }

        public static string ReplaceString(string sectionName, string text)
        {
            return ReplaceString(text);
        }
    }
}
