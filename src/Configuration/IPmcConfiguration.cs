/*
 * Names the inRiver entity and link types the import works with. ProductItemLinkEntityType may be
 * null; ProductWriter then creates product-to-item links without a link entity.
 */
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Configuration
{
    public interface IPmcConfiguration
    {
        EntityType ProductEntityType { get; }
        EntityType ItemEntityType { get; }
        LinkType ProductItemLinkType { get; }
        EntityType ProductItemLinkEntityType { get; }
        EntityType ResourceEntityType { get; }
        LinkType ProductResourceLinkType { get; }
        LinkType ItemResourceLinkType { get; }
        EntityType ProductKitEntityType { get; }
        EntityType ProductKitGroupEntityType { get; }
        LinkType ProductKitProductLinkType { get; }
        LinkType ProductKitItemLinkType { get; }
        LinkType ProductKitResourceLinkType { get; }
    }
}
