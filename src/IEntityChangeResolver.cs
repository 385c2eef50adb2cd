/*
 * Contract for listing the inRiver fields of a mapped entity that count as changed.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.InriverPmc.Catalog;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc
{
    public interface IEntityChangeResolver
    {
        IEnumerable<Field> GetChangedFields(BaseEntity baseEntity);
    }
}
