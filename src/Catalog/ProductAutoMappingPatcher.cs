/*
 * Auto-maps the source product's default properties onto the product of the product-with-items
 * target only. Values are copied by matching name and type through Map, and the items are not
 * touched.
 */
using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ProductAutoMappingPatcher<TProductDto, TProduct, TItem> : AutoMappingBasePatcher<TProductDto, ProductWithItems<TProduct, TItem>> where TProductDto : IProductDto where TProduct : BaseEntity, new() where TItem : BaseEntity, new()
    {
        protected override void Patch(TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>> transformedItem)
        {
            Map(transformedItem.Source.DefaultProductProperties, transformedItem.Target.Product);
        }
    }
}
