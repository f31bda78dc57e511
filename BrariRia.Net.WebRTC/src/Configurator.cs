/*
 * Points the shared static logger at a caller-supplied log4net logger, sets debug output and sets
 * the bracketed message prefix.
 */
using log4net;
using BrariRia.Net.WebRTC.Utils;

namespace BrariRia.Net.WebRTC
{
    public class Configurator
    {
        public static void InitLogger(ILog logger, bool debug = false,string tag="RTC")
        {
            Logger.LoggerInstance=logger;
            Logger.DebugEnable = debug;
            Logger.LogTag = "[" + tag + "]";
        }
    }
}
