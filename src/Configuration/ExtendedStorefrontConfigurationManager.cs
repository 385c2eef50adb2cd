/*
 * Configuration manager over the connector's extended section that exposes the PIM connection
 * settings. It reads them from the section on first request and returns the same object once a
 * non-null value has been found.
 */
using System.Configuration;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.InriverPmc.Configuration
{
    public class ExtendedStorefrontConfigurationManager : StorefrontConfigurationManager<IExtendedStorefrontConfiguration>
    {
        private IInriverPmcConfiguration _inriverPmcConfiguration;

        public ExtendedStorefrontConfigurationManager(System.Configuration.Configuration configuration)
            : base(configuration)
        {
        }

        public IInriverPmcConfiguration GetInriverPmcConfiguration() => _inriverPmcConfiguration ?? (_inriverPmcConfiguration = Section.InriverPmcConfiguration);
    }
}
