/*
 * Stand-in for the storefront connector framework's logging: the progress log that an import
 * reports to, backed by log4net; the host decides where log4net writes.
 */
using log4net;

namespace Prinerio.Storefront.Connector.Logging
{
    public interface IStorefrontLoggerFactory
    {
        ILog ProgressLog { get; }
    }

    public class StorefrontLoggerFactory : IStorefrontLoggerFactory
    {
        public ILog ProgressLog { get; } = LogManager.GetLogger(typeof(StorefrontLoggerFactory).Assembly, "ProgressLog");
    }
}
