/*
 * Forwards log calls from the PIM extension logging interface to the progress logger of the
 * connector's logger factory. Levels map one to one, except that verbose and debug both go to
 * debug. The two-argument overload passes a null exception.
 */
using System;
using Prinerio.Storefront.Connector.Logging;
using inRiver.Remoting.Log;

namespace Prinerio.Storefront.Connector.InriverPmc
{
    internal class InRiverLoggingAdapter : inRiver.Remoting.Extension.IExtensionLog
    {
        private readonly IStorefrontLoggerFactory _loggerFactory;

        public InRiverLoggingAdapter(IStorefrontLoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        public void Log(LogLevel level, string message)
        {
            Log(level, message, null);
        }

        public void Log(LogLevel level, string message, Exception ex)
        {
            // A level not listed in this switch is dropped without logging anything.
            switch (level)
            {
                case LogLevel.Verbose:
                case LogLevel.Debug:
                    _loggerFactory.ProgressLog.Debug(message, ex);
                    break;
                case LogLevel.Information:
                    _loggerFactory.ProgressLog.Info(message, ex);
                    break;
                case LogLevel.Warning:
                    _loggerFactory.ProgressLog.Warn(message, ex);
                    break;
                case LogLevel.Error:
                    _loggerFactory.ProgressLog.Error(message, ex);
                    break;
            }
        }
    }
}
