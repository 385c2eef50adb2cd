/*
 * Derives PIM field ids by prefixing the entity type id: for type Product, property Name becomes
 * ProductName and the unique field becomes ProductUniqueId.
 */
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Naming
{
    public class DefaultFieldNameResolver : IFieldNameResolver
    {
        public string GetUniqueFieldNameForEntityType(EntityType entityType)
        {
            return entityType.Id + "UniqueId";
        }

        public string GetFieldName(EntityType entityType, string fieldName)
        {
            return entityType.Id + fieldName;
        }
    }
}
