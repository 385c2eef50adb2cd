/*
 * Contract for adding a key and value to a named CVL for one culture.
 */
using System.Globalization;

namespace Prinerio.Storefront.Connector.InriverPmc.Mapping
{
    public interface ICvlManager
    {
        string Add(string cvl, string key, string value, CultureInfo cultureInfo);
    }
}
