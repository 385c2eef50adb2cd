/*
 * Resolves product deletion requests into the existing product entities and their linked items
 * that are to be deleted. For each chunk it loads the products by resolved code in one batch. It
 * then gathers the target ids of their outbound product-item links and loads those items in a
 * second batch at Overview level. Each request becomes a ProductWithItems holding the mapped
 * product and the items that were found, and a progress message is logged for it. Requests whose
 * product does not exist in PMC produce null and are filtered out, so the output can be shorter
 * than the input. Transform sets the language, profiling item and unique field name on the
 * instance before chunking.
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
    public class ProductDeletionTransformer<TProductDeletionDto, TProduct, TItem> : ITransformer<TProductDeletionDto, ProductWithItems<TProduct, TItem>>
        where TProductDeletionDto : IProductDeletionDto
        where TProduct : BaseEntity, new()
        where TItem : BaseEntity, new()
    {
        private readonly IPipelineSettings _pipelineSettings;

        private readonly IEntityMapper _entityMapper;

        private readonly IFieldNameResolver _fieldNameResolver;

        private readonly ILogMessageBuilder _logMessageBuilder;

        private readonly PmcConfiguration _pmcConfiguration;

        private readonly IProductCodeResolver _productCodeResolver;

        private readonly IEntityLoader _entityLoader;

        private readonly ILog _log;

        /// <summary>
        /// Set by each Transform call and read by TransformChunk, so it is valid only after
        /// Transform has run.
        /// </summary>
        private IRuntimeProfilingItem _profilingItem;

        private CultureInfo _currentLanguage;

        private string _productUniqueFieldName;

        /// <summary>
        /// Subclasses can override the chunk size; zero or less falls back to the pipeline setting.
        /// </summary>
        protected virtual int PagingSize { get; set; }

        public ProductDeletionTransformer(IPipelineSettings pipelineSettings, IEntityMapper entityMapper, IFieldNameResolver fieldNameResolver, IStorefrontLoggerFactory storefrontLoggerFactory, ILogMessageBuilder logMessageBuilder, PmcConfiguration pmcConfiguration, IProductCodeResolver productCodeResolver, IEntityLoader entityLoader)
        {
            _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
            _entityMapper = entityMapper ?? throw new ArgumentNullException(nameof(entityMapper));
            _fieldNameResolver = fieldNameResolver ?? throw new ArgumentNullException(nameof(fieldNameResolver));
            _logMessageBuilder = logMessageBuilder ?? throw new ArgumentNullException(nameof(logMessageBuilder));
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
            _productCodeResolver = productCodeResolver ?? throw new ArgumentNullException(nameof(productCodeResolver));
            _entityLoader = entityLoader ?? throw new ArgumentNullException(nameof(entityLoader));
            if (storefrontLoggerFactory == null)
            {
                throw new ArgumentNullException(nameof(storefrontLoggerFactory));
            }

            // A factory whose ProgressLog is null is rejected too; the exception names the
            // parameter "storefrontLoggerFactory.ProgressLog".
            _log = storefrontLoggerFactory.ProgressLog ?? throw new ArgumentNullException($"{nameof(storefrontLoggerFactory)}.{nameof(storefrontLoggerFactory.ProgressLog)}");
        }

        public IEnumerable<TransformedItem<TProductDeletionDto, ProductWithItems<TProduct, TItem>>> Transform(ImportContext context, IEnumerable<TProductDeletionDto> items, IRuntimeProfilingItem profilingItem)
        {
            _profilingItem = profilingItem;
            _currentLanguage = CultureInfo.GetCultureInfo(context.Language);
            // Resolved once per Transform call, before chunking; both the lookup and the field
            // write in Transform use it.
            _productUniqueFieldName = _profilingItem.Monitor(() => _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ProductEntityType));

            // For example, with PagingSize 0 and a pipeline PagingSize of 100, the input is split
            // into chunks of 100.
            int pagingSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;

            return items.ToChunks(pagingSize).SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<TProductDeletionDto, ProductWithItems<TProduct, TItem>>> TransformChunk(IReadOnlyCollection<TProductDeletionDto> chunk)
        {
            // Keyed by resolved product code; codes with no matching product are simply absent.
            IDictionary<string, Entity> existingProducts = _profilingItem.Monitor(() =>
                _entityLoader.LoadEntities(chunk.Select(x => _productCodeResolver.ResolveCode(x.RecordId)), _productUniqueFieldName, LoadLevel.DataAndLinks));

            // Only outbound links of the configured product-item link type count, and other links
            // are ignored. The query is lazy and is evaluated once, by ToList inside the monitored
            // load.
            IEnumerable<int> itemIds = existingProducts.SelectMany(
                product => product.Value.OutboundLinks
                    .Where(link => link.LinkType.Id.Equals(_pmcConfiguration.ProductItemLinkType.Id))
                    .Select(productItemLink => productItemLink.Target.Id));

            // Items are keyed by entity id, not by code, so Transform below finds them by link
            // target id.
            IDictionary<int, Entity> existingItems = _profilingItem.Monitor(() => _entityLoader.LoadEntities(itemIds.ToList(), LoadLevel.Overview));

            // Select is lazy, so each request is transformed as the caller enumerates; the null
            // results of products that were not found are dropped here.
            return chunk.Select(productDeletion => _profilingItem.MonitorStep(() => Transform(productDeletion, existingProducts, existingItems))).Where(transformedItem => transformedItem != null);
        }

        private TransformedItem<TProductDeletionDto, ProductWithItems<TProduct, TItem>> Transform(TProductDeletionDto productDeletion, IDictionary<string, Entity> existingProducts, IDictionary<int, Entity> existingItems)
        {
            string productCode = _productCodeResolver.ResolveCode(productDeletion.RecordId);

            // A product that was not loaded means there is nothing to delete, so the null return
            // below lets TransformChunk drop the request.
            Entity productEntity = existingProducts.GetValueOrDefault(productCode);
            if (productEntity == null)
            {
                return null;
            }

            // Writes the resolved code into the unique field before mapping, so the mapped product
            // carries the same code that was used in the lookup.
            productEntity.SetField(_productUniqueFieldName, productCode);
            TProduct productTarget = _entityMapper.Map<TProduct>(productEntity, _currentLanguage);

            List<TItem> items = new List<TItem>();
            // Repeats the link filter from TransformChunk for this one product, which yields the
            // ids of its own items.
            IEnumerable<int> itemIds = productEntity.OutboundLinks
                .Where(link => link.LinkType.Id.Equals(_pmcConfiguration.ProductItemLinkType.Id))
                .Select(productItemLink => productItemLink.Target.Id);

            foreach (int itemId in itemIds)
            {
                Entity itemEntity = existingItems.GetValueOrDefault(itemId);
                // A linked item that was not loaded is skipped, and the product is still returned
                // with the items that were found.
                if (itemEntity != null)
                {
                    TItem itemTarget = _entityMapper.Map<TItem>(itemEntity, _currentLanguage);
                    items.Add(itemTarget);
                }
            }

            // Logged once for each product that will be passed on for deletion; nothing has been
            // deleted at this point.
            _log.Info(_logMessageBuilder.Transform(productTarget, productCode));
            return TransformedItem.Create(productDeletion, new ProductWithItems<TProduct, TItem>(productTarget, items));
        }
    }
}
