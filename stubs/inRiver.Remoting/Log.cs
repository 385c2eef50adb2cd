/*
 * Stand-in for the inRiver remoting client's logging contract: the levels and the extension log
 * interface that an extension writes to.
 */
using System;
using inRiver.Remoting.Log;

namespace inRiver.Remoting.Log
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Information,
        Warning,
        Error
    }
}

namespace inRiver.Remoting.Extension
{
    public interface IExtensionLog
    {
        void Log(LogLevel level, string message);
        void Log(LogLevel level, string message, Exception ex);
    }
}
