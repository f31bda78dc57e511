/*
 * Static logging facade for the library: every message gets LogTag and a space prepended and goes
 * to LoggerInstance. Debug messages are dropped unless DebugEnable is set, and while LogTag is
 * null the prefix is just a space.
 */
using log4net;
using System;
using System.Reflection;

namespace BrariRia.Net.WebRTC.Utils
{
    internal static class Logger
    {
        /// <summary>
        /// Until Configurator.InitLogger replaces it, this log4net logger is named after this
        /// class.
        /// </summary>
        public static ILog LoggerInstance = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static bool DebugEnable = false;
        public static string LogTag = null;
        public static void Info(string message)
        {
            LoggerInstance.Info(LogTag + " " + message);
        }

        public static void Debug(string message)
        {
            if (DebugEnable)
            {
                LoggerInstance.Debug(LogTag + " " + message);
            }
        }
        public static void Error(string message)
        {
            LoggerInstance.Error(LogTag + " " + message);
        }
        public static void Error(string message, Exception ex)
        {
            LoggerInstance.Error(LogTag + " " + message,ex);
        }
        public static void Warn(string message)
        {
            LoggerInstance.Warn(LogTag + " " + message);
        }
    }
}
