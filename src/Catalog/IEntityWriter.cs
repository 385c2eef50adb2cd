/*
 * Saves an entity and returns the stored result; ProductWriter reads its Id.
 */
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public interface IEntityWriter
    {
        Entity AddOrUpdate(Entity entity);
        Entity AddOrUpdate(BaseEntity baseEntity);
    }
}
