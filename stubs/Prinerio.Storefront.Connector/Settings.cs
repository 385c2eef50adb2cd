/*
 * Stand-in for the storefront connector framework's settings: the storefront section of the
 * application's configuration file, with the paging size and default language that the pipeline
 * and language information read, and the manager that reads a section from a configuration.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Settings
{
    public interface IPipelineSettings
    {
        int PagingSize { get; }
    }

    public interface IStorefrontConfiguration : IPipelineSettings, ILanguageInformation
    {
    }

    public class StorefrontConfigurationSection : ConfigurationSection, IStorefrontConfiguration
    {
        [ConfigurationProperty("pagingSize", DefaultValue = 100)]
        public int PagingSize => (int)this["pagingSize"];

        [ConfigurationProperty("defaultLanguage", IsRequired = true)]
        public string DefaultLanguage => (string)this["defaultLanguage"];
    }

    /// <summary>
    /// Reads the section named storefront, which must implement T.
    /// </summary>
    public class StorefrontConfigurationManager<T> where T : class
    {
        public const string SectionName = "storefront";

        private readonly System.Configuration.Configuration _configuration;

        public StorefrontConfigurationManager(System.Configuration.Configuration configuration)
        {
            _configuration = configuration;
        }

        public T Section => _configuration.GetSection(SectionName) as T ?? throw new ConfigurationErrorsException($"Section {SectionName} is missing or is not a {typeof(T).Name}");
    }
}

namespace Prinerio.Storefront.Connector.Common.Settings
{
    public interface IStorefrontCommonConfiguration
    {
    }

    public class StorefrontCommonConfigurationElement : ConfigurationElement
    {
    }
}
