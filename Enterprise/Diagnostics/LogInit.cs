/*
 * Builds the log4net configuration string that Logging later applies, taken either from a
 * log4net.xml file beside the application or from a fixed XML template. Both methods only set
 * Log4Net.Configuration, and Logging reads it on its first configuration attempt. Once Logging has
 * configured itself, a later change to the string has no effect. InitLocal applies the
 * configuration at once through Logging.EnsureLoaded, while Init leaves it to be applied on the
 * next logging call.
 */
using System;
using System.IO;
using System.Reflection;

namespace Enterprise.Diagnostics
{
    public static class LogInit
    {

        /// <summary>
        /// Any failure reading the file, including a missing file, is swallowed and leaves
        /// originalconfig null, so the method then changes nothing.
        /// </summary>
        public static void InitLocal(string folderName)
        {
            string originalconfig = null;
            try
            {
                originalconfig = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.xml"));
            }
            catch { }

            if (originalconfig != null)
            {
                // Every "{path}" token is replaced, so a line such as "{path}\info.log" with
                // folderName "C:\Logs" becomes "C:\Logs\info.log".
                originalconfig = originalconfig.Replace("{path}", folderName);
                Log4Net.Configuration = originalconfig;
                Logging.EnsureLoaded();
            }


        }


        /// <summary>
        /// The three rolling files go under Logs/&lt;assembly name&gt;/, each rolled by size at
        /// 10000KB with four backups kept. The named loggers set additivity false so their messages
        /// are not also sent to the root appenders. No Fatal logger is defined, so it falls back to
        /// root, which writes FATAL to the console and error.log. Debug goes only to the console.
        /// </summary>
        public static void Init(Assembly a)
        {
            var appName = a.GetName().Name;

            Log4Net.Configuration = @"<?xml version=""1.0"" encoding=""utf-8"" ?>
<configuration>
	<log4net>
<appender name=""ConsoleAppender"" type=""log4net.Appender.ConsoleAppender"" >
<layout type=""log4net.Layout.PatternLayout"">
<conversionPattern value=""%message%newline"" />
</layout>
</appender>
<appender name=""Log_Info"" type=""log4net.Appender.RollingFileAppender"">
    <file value=""" + Path.Combine("Logs", appName, "info.log") + @""" />
    <encoding value = ""utf-8"" />
    <appendToFile value=""true"" />
    <rollingStyle value=""Size""/>
    <maxSizeRollBackups value=""4""/>
    <maximumFileSize value=""10000KB""/>
    <staticLogFileName value=""true""/>
    <preserveLogFileNameExtension value=""true""/>

    <layout type=""log4net.Layout.PatternLayout"">
        <conversionPattern value=""%date{yyyy-MM-dd HH:mm:ss tt} %level : %message%newline""/>
    </layout>
</appender>
<appender name=""Log_Warn"" type=""log4net.Appender.RollingFileAppender"">
    <file value=""" + Path.Combine("Logs", appName, "warn.log") + @""" />
    <encoding value = ""utf-8"" />
    <appendToFile value=""true"" />
    <rollingStyle value=""Size""/>
    <maxSizeRollBackups value=""4""/>
    <maximumFileSize value=""10000KB""/>
    <staticLogFileName value=""true""/>
    <preserveLogFileNameExtension value=""true""/>

    <layout type=""log4net.Layout.PatternLayout"">
        <conversionPattern value=""%date{yyyy-MM-dd HH:mm:ss tt} %level : %message%newline""/>
    </layout>
</appender>
<appender name=""Log_Error"" type=""log4net.Appender.RollingFileAppender"">
    <file value=""" + Path.Combine("Logs", appName, "error.log") + @""" />
    <encoding value = ""utf-8"" />
    <appendToFile value=""true"" />
    <rollingStyle value=""Size""/>
    <maxSizeRollBackups value=""4""/>
    <maximumFileSize value=""10000KB""/>
    <staticLogFileName value=""true""/>
    <preserveLogFileNameExtension value=""true""/>

    <layout type=""log4net.Layout.PatternLayout"">
        <conversionPattern value=""%date{yyyy-MM-dd HH:mm:ss tt} %level : %message%newline""/>
    </layout>
</appender>

<root>
<level value=""FATAL""/>
<appender-ref ref=""ConsoleAppender"" />
<appender-ref ref=""Log_Error"" />
</root>	

<logger name=""Error"" additivity=""false"">
<level value=""ERROR""/>
<appender-ref ref=""ConsoleAppender"" />
<appender-ref ref=""Log_Error"" />
</logger>

<logger name=""Warn"" additivity=""false"">
<level value=""WARN""/>
<appender-ref ref=""ConsoleAppender"" />
<appender-ref ref=""Log_Warn"" />
</logger>

<logger name=""Info"" additivity=""false"">
<level value=""INFO""/>
<appender-ref ref=""Log_Info"" />
<appender-ref ref=""ConsoleAppender"" />
</logger>

<logger name=""Debug"" additivity=""false"">
<level value=""DEBUG""/>
<appender-ref ref=""ConsoleAppender"" />
</logger>

</log4net>
</configuration>";

        }
    }
}
