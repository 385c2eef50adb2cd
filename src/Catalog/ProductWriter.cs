/*
 * Saves each transformed product with its items and brings the product-to-item links in line with
 * the items. For each product it finds the existing links of the configured link type. It removes
 * links to items no longer present, saves the product, saves each item, then adds links to items
 * that lack one. Work happens lazily, one product at a time, as the caller enumerates Write's
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using inRiver.Remoting;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ProductWriter<TProductDto, TProduct, TItem> :
        IWriter<TProductDto, ProductWithItems<TProduct, TItem>>
        where TProductDto : IProductDto
        where TProduct : BaseEntity
        where TItem : BaseEntity
    {
        private readonly IinRiverManager _inRiverManager;
        private readonly IEntityWriter _entityWriter;
        private readonly IPmcConfiguration _pmcConfiguration;

        public ProductWriter(IinRiverManager inRiverManager,
            IEntityWriter entityWriter,
            IPmcConfiguration pmcConfiguration)
        {
            _inRiverManager = inRiverManager ?? throw new ArgumentNullException(nameof(inRiverManager));
            _entityWriter = entityWriter ?? throw new ArgumentNullException(nameof(entityWriter));
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
        }

        public IEnumerable<TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>>> Write(
            ImportContext context,
            IEnumerable<TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            // Because this is an iterator, each product is written just before it is yielded.
            // Products the caller never pulls are never saved.
            foreach (var transformedItem in transformedItems)
            {
                profilingItem.MonitorStep(() => WriteProduct(transformedItem));
                yield return transformedItem;
            }
        }

        private void WriteProduct(TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>> transformedItem)
        {
            // This relies on the product entity having been loaded with outbound links, as
            // ProductTransformer does.
            var currentLinks =
              transformedItem.Target.Product.GetEntity().OutboundLinks
              .Where(x => x.LinkType.Id.Equals(_pmcConfiguration.ProductItemLinkType.Id))
              .ToList();

            // Example: current links to items 10 and 11, with mapped items 11 and 12, mark only
            // the link to 10 for deletion.
            var productItemLinksToDelete = currentLinks
              .Where(x => transformedItem.Target.Items.All(y => y.GetEntity().Id != x.Target.Id)).Select(x => x.Id).ToList();

            // The saved Id is copied back onto the product entity, so links added below use the
            // stored product as their Source.
            transformedItem.Target.Product.GetEntity().Id = _entityWriter.AddOrUpdate(transformedItem.Target.Product).Id;

            if (productItemLinksToDelete.Any())
            {
                _inRiverManager.DataService.DeleteLinks(productItemLinksToDelete);
            }

            // SaveItems is lazy. The loop below saves each item just before checking whether it
            // already has a link.
            var savedItems = SaveItems(transformedItem);

            var linksToAdd = new List<Link>();
            foreach (var item in savedItems)
            {
                // The check uses the Id returned by the save. In the example above, item 11 is
                // skipped and item 12 gets a new link.
                if (!currentLinks.Any(x => x.Id != 0 && x.Target.Id == item.Id))
                {
                    linksToAdd.Add(new Link()
                    {
                        LinkType = _pmcConfiguration.ProductItemLinkType,
                        Source = transformedItem.Target.Product.GetEntity(),
                        Target = item,
                        LinkEntity = _pmcConfiguration.ProductItemLinkEntityType == null ? null : _entityWriter.AddOrUpdate(Entity.CreateEntity(_pmcConfiguration.ProductItemLinkEntityType))
                    });
                }
            }

            // All new links for this product are sent in one call, after every item has been
            // saved.
            if (linksToAdd.Any())
            {
                _inRiverManager.DataService.AddLinks(linksToAdd);
            }
        }

        private IEnumerable<Entity> SaveItems(TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>> transformedItem)
        {
            foreach (var item in transformedItem.Target.Items)
            {
                yield return _entityWriter.AddOrUpdate(item);
            }
        }
    }
}
