/*
 * Combines the storefront configurations with the inRiver connection settings into one
 * configuration.
 */
using Prinerio.Storefront.Connector.Common.Settings;
using Prinerio.Storefront.Connector.Settings;

namespace Prinerio.Storefront.Connector.InriverPmc.Configuration
{
    public interface IExtendedStorefrontConfiguration : IStorefrontConfiguration, IStorefrontCommonConfiguration
    {
        IInriverPmcConfiguration InriverPmcConfiguration { get; }
    }
}
