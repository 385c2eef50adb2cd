/*
 * Auto-maps the source product's default properties onto every item of the product-with-items
 * target. Each item receives values only for its own properties whose names and types match, and
 * an empty Items list changes nothing.
 */
using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
	public class ItemAutoMappingPatcher<TProductDto, TProduct, TItem> : AutoMappingBasePatcher<TProductDto, ProductWithItems<TProduct, TItem>> where TProductDto : IProductDto where TProduct : BaseEntity, new() where TItem : BaseEntity, new()
	{
		protected override void Patch(TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>> transformedItem)
		{
			foreach (var x in transformedItem.Target.Items)
			{
				Map(transformedItem.Source.DefaultProductProperties, x);
			}
		}
	}
}
