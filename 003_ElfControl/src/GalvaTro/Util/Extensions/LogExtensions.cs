using System;
using Serilog;

namespace GalvaTro.Util.Extensions
{
    /// <summary>
    /// Serilog logging from any object: the object's type names the log source. When the object
    /// itself is an exception (LogExtensions.LogError(e, "...")), it is logged as the exception.
    /// The optional data (e.g. the event args of an unhandled-exception handler) is logged with
    /// the message, its exception when it carries one.
    /// </summary>
    public static class LogExtensions
    {
        public static void LogDebug(this object obj, string message, object data = null) => Write(obj, Serilog.Events.LogEventLevel.Debug, null, message, data);

        public static void LogDebug(this object obj, Exception e, string message) => Write(obj, Serilog.Events.LogEventLevel.Debug, e, message, null);

        public static void LogError(this object obj, string message, object data = null) => Write(obj, Serilog.Events.LogEventLevel.Error, null, message, data);

        public static void LogError(this object obj, Exception e, string message) => Write(obj, Serilog.Events.LogEventLevel.Error, e, message, null);

        public static void LogFatal(this object obj, string message, object data = null) => Write(obj, Serilog.Events.LogEventLevel.Fatal, null, message, data);

        private static void Write(object obj, Serilog.Events.LogEventLevel level, Exception e, string message, object data)
        {
            if (e == null && obj is Exception self) e = self;
            e ??= data as Exception ?? ExceptionOf(data);
            var logger = Log.ForContext("SourceContext", obj == null || obj is Exception ? nameof(LogExtensions) : (obj as Type ?? obj.GetType()).FullName);
            if (data == null || data is Exception) logger.Write(level, e, "{Message}", message);
            else logger.Write(level, e, "{Message} {Data}", message, data);
        }

        private static Exception ExceptionOf(object data)
        {
            return data switch
            {
                UnhandledExceptionEventArgs args => args.ExceptionObject as Exception,
                _ => data?.GetType().GetProperty("Exception")?.GetValue(data) as Exception
            };
        }
    }
}
