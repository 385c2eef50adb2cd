/*
 * Connection settings for the inRiver service: credentials, service URL and environment name.
 */
namespace Prinerio.Storefront.Connector.InriverPmc.Configuration
{
    public interface IInriverPmcConfiguration
    {
        string Username { get; }
        string Password { get; }
        string Url { get; }
        string Environment { get; }
    }
}
