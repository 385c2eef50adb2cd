/*
 * ProductTransformer calls GetUniqueFieldNameForEntityType for the product and item types once per
 * page and uses the results as lookup keys.
 */
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Naming
{
    /// <summary>
    /// Resolves the entity name for fields in pmc
    /// </summary>
    public interface IFieldNameResolver
    {
        string GetUniqueFieldNameForEntityType(EntityType entityType);
        string GetFieldName(EntityType entityType, string fieldName);
    }
}
