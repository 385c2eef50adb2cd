/*
 * Turns chunks of incoming product records into inRiver product and item entities, with the
 * configured product-item link joining each product to its variation items. For each chunk it
 * looks up the existing products and items by their resolved codes, one batch each. For each
 * product it then reuses the entity it found or creates a new one, writes the code into the unique
 * field, maps it to TProduct or TItem, and adds a link to every item. Initialize, which the base
 * class calls before any chunk, resolves the two unique field names that both the lookups and the
 * field writes depend on.
 */
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Extensions;
using Prinerio.Storefront.Connector.InriverPmc.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Naming;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ProductEntitiesAndLinksTransformer<TProductDto, TProduct, TItem> : TransformerBase<TProductDto, EntitiesAndLinks>
        where TProductDto : class, IProductDto
        where TProduct : BaseEntity, new()
        where TItem : BaseEntity, new()
    {
        /// <summary>
        /// Unique field name for item entities; it stays null until Initialize runs at the start of
        /// each Transform call.
        /// </summary>
        private string _itemUniqueFieldName;

        private string _productUniqueFieldName;

        private readonly IEntityLoader _entityLoader;

        private readonly IEntityMapper _entityMapper;

        private readonly IFieldNameResolver _fieldNameResolver;

        private readonly IProductCodeResolver _productCodeResolver;

        private readonly IVariationCodeResolver _variationCodeResolver;

        private readonly IPmcConfiguration _pmcConfiguration;

        public ProductEntitiesAndLinksTransformer(TransformerBaseOptions options, IEntityLoader entityLoader, IEntityMapper entityMapper, IFieldNameResolver fieldNameResolver, IProductCodeResolver productCodeResolver, IVariationCodeResolver variationCodeResolver, IPmcConfiguration pmcConfiguration)
            : base(options)
        {
            _entityLoader = entityLoader;
            _entityMapper = entityMapper;
            _fieldNameResolver = fieldNameResolver;
            _productCodeResolver = productCodeResolver;
            _variationCodeResolver = variationCodeResolver;
            _pmcConfiguration = pmcConfiguration;
        }

        protected override void Initialize()
        {
            // Both names are resolved once per Transform call, because the base class calls
            // Initialize before it splits the input into chunks.
            _productUniqueFieldName = _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ProductEntityType);
            _itemUniqueFieldName = _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ItemEntityType);
        }

        protected override IEnumerable<TransformedItem<TProductDto, EntitiesAndLinks>> TransformChunk(IReadOnlyCollection<TProductDto> products)
        {
            // One batched lookup per chunk instead of one per product; the result is keyed by
            // resolved product code, which TransformProduct uses for its TryGetValue. Products
            // missing from it are created new.
            IDictionary<string, Entity> existingProducts = ProfilingItem.Monitor(() => _entityLoader.LoadEntities(products.Select(x => _productCodeResolver.ResolveCode(x.RecordId)).ToArray(), _productUniqueFieldName, LoadLevel.DataAndLinks));
            // Collects the variations of every product in the chunk into one item lookup at
            // LoadLevel.Overview; it is keyed by resolved variation code.
            IDictionary<string, Entity> existingItems = ProfilingItem.Monitor(() => _entityLoader.LoadEntities(products.SelectMany(x => x.Variations).Select(y => _variationCodeResolver.ResolveCode(y.DistinctProductVariantId)), _itemUniqueFieldName, LoadLevel.Overview));

            // Select is lazy, so each product is transformed and its step monitored only when the
            // caller enumerates; every product in the chunk shares the two dictionaries.
            return products.Select(product => ProfilingItem.MonitorStep(() => TransformProduct(product, existingProducts, existingItems)));
        }

        private TransformedItem<TProductDto, EntitiesAndLinks> TransformProduct(TProductDto product, IDictionary<string, Entity> existingProducts, IDictionary<string, Entity> existingItems)
        {
            EntitiesAndLinks entitiesAndLinks = new EntitiesAndLinks();
            // Each result registers the product-item link type in OwnedLinkTypeIds before any
            // entity or link is added to it.
            entitiesAndLinks.OwnedLinkTypeIds.Add(_pmcConfiguration.ProductItemLinkType.Id);

            string productCode = _productCodeResolver.ResolveCode(product.RecordId);
            // A code not found in PMC creates a fresh entity of the configured product type rather
            // than skipping the product.
            if (!existingProducts.TryGetValue(productCode, out Entity productEntity))
            {
                productEntity = Entity.CreateEntity(_pmcConfiguration.ProductEntityType);
            }

            // The code is written on found and new entities alike, so the unique field matches the
            // key used in the lookup; a new entity gets its identity here.
            productEntity.SetField(_productUniqueFieldName, productCode);

            // AddEntity returns the mapped product so it can serve as the source of every link
            // below.
            TProduct productTarget = entitiesAndLinks.AddEntity(_entityMapper.Map<TProduct>(productEntity, CurrentLanguage));

            // A product with no variations produces only its own entity and no links.
            foreach (IVariationDto variation in product.Variations)
            {
                string variationCode = _variationCodeResolver.ResolveCode(variation.DistinctProductVariantId);
                if (!existingItems.TryGetValue(variationCode, out Entity itemEntity))
                {
                    itemEntity = Entity.CreateEntity(_pmcConfiguration.ItemEntityType);
                }

                itemEntity.SetField(_itemUniqueFieldName, variationCode);

                TItem itemTarget = entitiesAndLinks.AddEntity(_entityMapper.Map<TItem>(itemEntity, CurrentLanguage));
                // Links the product to this item with the configured product-item link type, one
                // link per variation.
                entitiesAndLinks.AddLink(productTarget, itemTarget, _pmcConfiguration.ProductItemLinkType.Id);
            }

            return TransformedItem.Create(product, entitiesAndLinks);
        }
    }
}
