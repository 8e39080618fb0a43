// Stand-in for the Android host (Mono.Android): Android.Util.Log, the system log, written to standard error.
using System;

namespace Android.Util
{
    public sealed partial class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg, null);

        public static int Info(string tag, string msg) => Write("I", tag, msg, null);

        public static int Info(string tag, Java.Lang.Throwable tr, string msg) => Write("I", tag, msg, tr);

        public static int Warn(string tag, string msg) => Write("W", tag, msg, null);

        public static int Warn(string tag, Java.Lang.Throwable tr, string msg) => Write("W", tag, msg, tr);

        public static int Error(string tag, string msg) => Write("E", tag, msg, null);

        public static int Error(string tag, Java.Lang.Throwable tr, string msg) => Write("E", tag, msg, tr);

        public static int Wtf(string tag, string msg) => Write("F", tag, msg, null);

        public static int Wtf(string tag, Java.Lang.Throwable tr, string msg) => Write("F", tag, msg, tr);

        /// <summary>
        /// One logcat-style line "I/tag: message", the throwable's trace below it; returns the
        /// number of characters written, as Android returns the bytes written.
        /// </summary>
        private static int Write(string priority, string tag, string msg, Java.Lang.Throwable tr)
        {
            var line = priority + "/" + tag + ": " + msg + (tr == null ? string.Empty : Environment.NewLine + tr);
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}
