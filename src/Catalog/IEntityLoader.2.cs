/*
 * Loads inRiver entities in batches, either by unique-field value keyed by string or by numeric id
 * keyed by int.
 */
using System.Collections.Generic;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public interface IEntityLoader
    {
        IDictionary<string, Entity> LoadEntities(IEnumerable<string> ids, string uniqueFieldName, LoadLevel loadLevel);
        IDictionary<int, Entity> LoadEntities(IEnumerable<int> ids, LoadLevel loadLevel);
    }
}
