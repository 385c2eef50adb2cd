/*
 * Turns product DTOs into mapped product entities, each with its variant items, ready for
 * ProductWriter. Transform splits the input into pages. For each page it looks up the unique field
 * names once, then loads all existing products and items in two batched calls. Each product is
 * then mapped on its own against those lookups. Existing entities are reused and missing ones are
 * created, so the writer can tell an update from an insert. Transform stores per-run state in
 * fields that are read later, while the result is being enumerated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Extensions;
using Prinerio.Storefront.Connector.InriverPmc.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Naming;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using inRiver.Remoting.Objects;
using log4net;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ProductTransformer<TProductDto, TProduct, TItem> :
            ITransformer<TProductDto, ProductWithItems<TProduct, TItem>>
            where TProduct : BaseEntity, new()
            where TItem : BaseEntity, new()
            where TProductDto : IProductDto
    {
        private readonly IEntityMapper _entityMapper;
        private readonly IFieldNameResolver _fieldNameResolver;
        private readonly IPmcConfiguration _pmcConfiguration;
        private readonly IPipelineSettings _pipelineSettings;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly IProductCodeResolver _productCodeResolver;
        private readonly IVariationCodeResolver _variationCodeResolver;
        private readonly IEntityLoader _entityLoader;
        private readonly ILog _log;
        /// <summary>
        /// These four fields are set by Transform or TransformChunk and read during lazy
        /// enumeration. Enumerate one Transform result before calling Transform again on the same
        /// instance.
        /// </summary>
        private IRuntimeProfilingItem _profilingItem;
        private CultureInfo _currentLanguage;
        private string _productUniqueFieldName;
        private string _itemUniqueFieldName;
        /// <summary>
        /// A value above zero overrides the pipeline's paging size. Zero or less falls back to it.
        /// </summary>
        protected virtual int PagingSize { get; set; }


        public ProductTransformer(IEntityMapper entityMapper,
                                        IFieldNameResolver fieldNameResolver,
                                        IPmcConfiguration pmcConfiguration,
                                        IPipelineSettings pipelineSettings,
                                        IStorefrontLoggerFactory storefrontLoggerFactory,
                                        ILogMessageBuilder logMessageBuilder,
                                        IProductCodeResolver productCodeResolver,
                                        IVariationCodeResolver variationCodeResolver,
                                        IEntityLoader entityLoader)
        {
            _entityMapper = entityMapper ?? throw new ArgumentNullException(nameof(entityMapper));
            _fieldNameResolver = fieldNameResolver ?? throw new ArgumentNullException(nameof(fieldNameResolver));
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
            _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
            _logMessageBuilder = logMessageBuilder ?? throw new ArgumentNullException(nameof(logMessageBuilder));
            _productCodeResolver = productCodeResolver ?? throw new ArgumentNullException(nameof(productCodeResolver));
            _variationCodeResolver = variationCodeResolver ?? throw new ArgumentNullException(nameof(variationCodeResolver));
            _entityLoader = entityLoader ?? throw new ArgumentNullException(nameof(entityLoader));
            if (storefrontLoggerFactory == null)
            {
                throw new ArgumentNullException(nameof(storefrontLoggerFactory));
            }

            _log = storefrontLoggerFactory.ProgressLog ?? throw new ArgumentNullException($"{nameof(storefrontLoggerFactory)}.{nameof(storefrontLoggerFactory.ProgressLog)}");
        }


        public IEnumerable<TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>>> Transform(ImportContext context, IEnumerable<TProductDto> items, IRuntimeProfilingItem profilingItem)
        {
            _profilingItem = profilingItem;
            _currentLanguage = CultureInfo.GetCultureInfo(context.Language);
            // For example, with PagingSize left at 0 and a pipeline setting of 50, pages of 50 are
            // requested.
            var resolvedPagingSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;
            // Nothing runs until the caller enumerates. SelectMany then calls TransformChunk once
            // per page, and at that moment the batch loads happen.
            return items.ToChunks(resolvedPagingSize)
              .SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>>> TransformChunk(IReadOnlyCollection<TProductDto> chunk)
        {
            // Fetched again for every page and stored in fields that TransformProduct reads for
            // each product of the page.
            _productUniqueFieldName = _profilingItem.Monitor(() =>
                _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ProductEntityType));

            _itemUniqueFieldName = _profilingItem.Monitor(() =>
                _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ItemEntityType));

            // Products are loaded with outbound links. ProductWriter reads those links to find
            // product-to-item links that must be removed or must not be added twice.
            var existingProducts = _profilingItem.Monitor(() =>
                _entityLoader.LoadEntities(chunk.Select(x => _productCodeResolver.ResolveCode(x.RecordId)).ToArray(), _productUniqueFieldName, LoadLevel.ShallowWithOutboundLinks));

            // The item codes of every variation in the page are collected into one lookup. Only
            // field data is needed, because items' links are not examined.
            var existingItems = _profilingItem.Monitor(() =>
              _entityLoader.LoadEntities(chunk.SelectMany(x => x.Variations.Select(y => _variationCodeResolver.ResolveCode(y.DistinctProductVariantId))).ToArray(), _itemUniqueFieldName, LoadLevel.DataOnly));



            // This Select is lazy, so each product is mapped and profiled only as the writer pulls
            // it.
            return chunk.Select(product =>
                _profilingItem.MonitorStep(() =>
                    TransformProduct(product, existingProducts, existingItems)));
        }

        private TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>> TransformProduct(
          TProductDto product, IDictionary<string, Entity> existingProducts, IDictionary<string, Entity> existingItems)
        {
            var productUniqueId = _productCodeResolver.ResolveCode(product.RecordId);
            // A code missing from the loaded products yields a new, unsaved product entity instead
            // of an error.
            var productToSave = existingProducts.GetValueOr(productUniqueId, x =>
              Entity.CreateEntity(_pmcConfiguration.ProductEntityType));

            // Writing the code into the unique field gives new entities their key. On existing
            // ones it rewrites the value they were found by.
            productToSave.SetField(_productUniqueFieldName, productUniqueId);

            // Mapping happens after the unique field is set, so the mapped product carries its
            // code.
            var productResult = _entityMapper.Map<TProduct>(productToSave, _currentLanguage);

            var itemResult = new List<TItem>();
            foreach (var variation in product.Variations)
            {
                // A variation code not found among the loaded items creates a new item entity. If
                // two variations resolve to the same code, both map from the same loaded entity.
                var itemUniqueId = _variationCodeResolver.ResolveCode(variation.DistinctProductVariantId);
                var itemToSave = existingItems.GetValueOr(itemUniqueId, x =>
                  Entity.CreateEntity(_pmcConfiguration.ItemEntityType));

                itemToSave.SetField(_itemUniqueFieldName, itemUniqueId);

                var itemEntity = _entityMapper.Map<TItem>(itemToSave, _currentLanguage);
                itemResult.Add(itemEntity);
            }

            // Logged once per product after its items are mapped.
            _log.Info(_logMessageBuilder.Transform(productResult, productUniqueId));

            return TransformedItem.Create(product, new ProductWithItems<TProduct, TItem>(productResult, itemResult.ToArray()));
        }
    }
}
