/*
 * Configuration section that adds a pmcConfiguration child element to the common storefront
 * section and exposes it through the PIM settings interface.
 */
using System.Configuration;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.InriverPmc.Configuration
{
    public class ExtendedStorefrontConfigurationSection : StorefrontConfigurationSection, IExtendedStorefrontConfiguration
    {
        private const string InriverPmcConfigurationFieldName = "pmcConfiguration";

        private IInriverPmcConfiguration _inriverPmcConfiguration;

        /// <summary>
        /// The element is read by name through the indexer and cast with as, so a value of any
        /// other type gives null.
        /// </summary>
        [ConfigurationProperty(InriverPmcConfigurationFieldName)]
        private InriverPmcConfigurationElement InriverPmcConfigurationElement => this[InriverPmcConfigurationFieldName] as InriverPmcConfigurationElement;

        public IInriverPmcConfiguration InriverPmcConfiguration
        {
            get
            {
                // A found element is kept for later calls; a null result is looked up again on the
                // next access.
                if (_inriverPmcConfiguration != null)
                {
                    return _inriverPmcConfiguration;
                }

                _inriverPmcConfiguration = InriverPmcConfigurationElement;
                return _inriverPmcConfiguration;
            }
        }
    }
}
