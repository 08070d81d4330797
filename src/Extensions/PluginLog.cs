/*
 * Builds debug and error lines that start with the calling method's name, followed by a tag and
 * the arguments. The caller is found by walking the stack past the frames of PluginLog and
 * PluginLogExtensions. Strings are written as they are, exceptions by their message, and
 * everything else as JSON.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;

namespace Resto.Front.Api.DatecsCashRegisterPlugin.Extensions
{
    /// <summary>Debug lines that name the calling method, then the arguments (JSON for objects).</summary>
    internal static class PluginLog
    {
        public static void StartMethod(ILog log, params object[] args) => log.Debug(Line("started.", args));

        public static void FinishMethod(ILog log, params object[] args) => log.Debug(Line("finished.", args));

        public static void DebugInfo(ILog log, params object[] args) => log.Debug(Line("", args));

        public static void DebugError(ILog log, params object[] args) => log.Error(Line("error:", args));

        private static string Line(string what, object[] args)
        {
            // Both helper classes are skipped, so the name shown is that of the method that called
            // the extension, not the helper.
            var caller = new StackTrace().GetFrames()
                .Select(frame => frame.GetMethod())
                .First(method => method.DeclaringType != typeof(PluginLog) && method.DeclaringType != typeof(PluginLogExtensions));
            // A null argument is not a string, so it goes to JsonConvert and is written as null.
            var texts = args.Select(arg => arg is Exception exception ? exception.Message : arg as string ?? JsonConvert.SerializeObject(arg));
            // Empty texts are dropped, so DebugInfo gets no double space;
            // log.StartMethod(chequeTask) from DoCheque gives "DoCheque started. {...}".
            return string.Join(" ", new[] { caller.Name, what }.Concat(texts).Where(text => text != ""));
        }
    }

    /// <summary>The extension forms of PluginLog, for calls on the log itself.</summary>
    internal static class PluginLogExtensions
    {
        public static void StartMethod(this ILog log, params object[] args) => PluginLog.StartMethod(log, args);

        public static void FinishMethod(this ILog log, params object[] args) => PluginLog.FinishMethod(log, args);

        public static void DebugInfo(this ILog log, params object[] args) => PluginLog.DebugInfo(log, args);

        public static void DebugError(this ILog log, params object[] args) => PluginLog.DebugError(log, args);
    }
}
