/*
 * Converts inRiver entities into typed BaseEntity subclasses for a given culture.
 * ProductTransformer maps every product and item through Map.
 */
using System.Globalization;
using Prinerio.Storefront.Connector.InriverPmc.Catalog;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Mapping
{
    public interface IEntityMapper
    {
        TEntity Map<TEntity>(Entity pmcEntity, CultureInfo language) where TEntity : BaseEntity, new();
        void Flush<TEntity>(TEntity entity) where TEntity : BaseEntity;
    }
}
