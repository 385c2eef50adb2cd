/*
 * Configuration element holding four PIM connection settings: url, username, password and
 * environment. Each is read by name through the element indexer, and the dependency registration
 * passes them to RemoteManager.CreateInstance. The element extends the connector's common element,
 * so any settings defined there are accepted here too.
 */
using System.Configuration;
using Prinerio.Storefront.Connector.Common.Settings;

namespace Prinerio.Storefront.Connector.InriverPmc.Configuration
{
    public class InriverPmcConfigurationElement : StorefrontCommonConfigurationElement, IInriverPmcConfiguration
    {
        /// <summary>
        /// These names key both the ConfigurationProperty attributes and the indexer reads, so they
        /// must match the attribute names used in the configuration file.
        /// </summary>
        private const string UsernameFieldName = "username";
        private const string PasswordFieldName = "password";
        private const string UrlFieldName = "url";
        private const string EnvironmentFieldName = "environment";

        /// <summary>
        /// Username to be used when logging in.
        /// </summary>
        [ConfigurationProperty(UsernameFieldName)]
        public string Username => this[UsernameFieldName] as string;

        /// <summary>
        /// Password to be used when logging in.
        /// </summary>
        [ConfigurationProperty(PasswordFieldName)]
        public string Password => this[PasswordFieldName] as string;

        /// <summary>
        /// The URL for the API.
        /// </summary>
        [ConfigurationProperty(UrlFieldName)]
        public string Url => this[UrlFieldName] as string;

        /// <summary>
        /// The name of the environment where the data is stored.
        /// </summary>
        [ConfigurationProperty(EnvironmentFieldName)]
        public string Environment => this[EnvironmentFieldName] as string;
    }
}
