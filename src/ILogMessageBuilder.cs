/*
 * Builds log text for entity events. ProductTransformer passes each mapped product and its
 * resolved code to Transform.
 */
using Prinerio.Storefront.Connector.InriverPmc.Catalog;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc
{
    public interface ILogMessageBuilder
    {
        string Transform(BaseEntity entity, string uniqueId);
        string Save(BaseEntity baseEntity, Entity savedEntity);
        string Delete(BaseEntity entity, string uniqueId);
        string DeleteFailed(BaseEntity entity, string uniqueId);
        string NotSaved(BaseEntity entity);
    }
}
