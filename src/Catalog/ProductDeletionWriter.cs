/*
 * Deletes each transformed product and then its items from PMC through DataService.DeleteEntity,
 * logging each success or failure with the entity's code. Write is an iterator, so nothing is
 * deleted until the caller enumerates. Each result is yielded only after its product and all of
 * its items were deleted. A failed deletion is logged and rethrown, which ends the enumeration.
 * Entities deleted before the failure stay deleted, and the remaining entities and products are
 * not processed.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Naming;
using Prinerio.Storefront.Connector.Logging;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using log4net;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ProductDeletionWriter<TProductDeletionDto, TProduct, TItem> : IWriter<TProductDeletionDto, ProductWithItems<TProduct, TItem>>
        where TProductDeletionDto : IProductDeletionDto
        where TProduct : BaseEntity, new()
        where TItem : BaseEntity, new()
    {
        private readonly IinRiverManager _inRiverManager;

        private readonly ILogMessageBuilder _logMessageBuilder;

        private readonly IFieldNameResolver _fieldNameResolver;

        private readonly IPmcConfiguration _pmcConfiguration;

        private readonly ILog _log;

        public ProductDeletionWriter(IinRiverManager inRiverManager, IStorefrontLoggerFactory loggerFactory, ILogMessageBuilder logMessageBuilder, IFieldNameResolver fieldNameResolver, IPmcConfiguration pmcConfiguration)
        {
            _inRiverManager = inRiverManager ?? throw new ArgumentNullException(nameof(inRiverManager));
            _logMessageBuilder = logMessageBuilder ?? throw new ArgumentNullException(nameof(logMessageBuilder));
            _fieldNameResolver = fieldNameResolver ?? throw new ArgumentNullException(nameof(fieldNameResolver));
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            _log = loggerFactory.ProgressLog;
        }

        public IEnumerable<TransformedItem<TProductDeletionDto, ProductWithItems<TProduct, TItem>>> Write(ImportContext context, IEnumerable<TransformedItem<TProductDeletionDto, ProductWithItems<TProduct, TItem>>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            // As an iterator body, this runs on the first MoveNext, so both names are resolved
            // when enumeration starts, not when Write is called.
            string productUniqueFieldName = profilingItem.Monitor(() => _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ProductEntityType));
            string itemUniqueFieldName = profilingItem.Monitor(() => _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ItemEntityType));

            foreach (var transformedItem in transformedItems)
            {
                profilingItem.MonitorStep(() =>
                {
                    TProduct product = transformedItem.Target.Product;
                    // The code is read back from the unique field that the transformer set; `as
                    // string` yields null for non-string data, and the value only feeds log
                    // messages.
                    string productCode = product.GetEntity().GetField(productUniqueFieldName).Data as string;
                    try
                    {
                        // The product is deleted before its items, so if it fails, none of its
                        // items are attempted.
                        _inRiverManager.DataService.DeleteEntity(product.GetEntity().Id);
                        _log.Info(_logMessageBuilder.Delete(product, productCode));
                    }
                    catch (Exception e)
                    {
                        _log.Error(_logMessageBuilder.DeleteFailed(product, productCode), e);
                        // Rethrowing stops the whole enumeration, so the remaining products in the
                        // sequence are left untouched.
                        throw;
                    }

                    // Items are deleted one by one after their product; if one fails, the ones
                    // after it are not deleted.
                    foreach (TItem item in transformedItem.Target.Items)
                    {
                        string itemCode = item.GetEntity().GetField(itemUniqueFieldName).Data as string;
                        try
                        {
                            _inRiverManager.DataService.DeleteEntity(item.GetEntity().Id);
                            _log.Info(_logMessageBuilder.Delete(item, itemCode));
                        }
                        catch (Exception e)
                        {
                            _log.Error(_logMessageBuilder.DeleteFailed(item, itemCode), e);
                            throw;
                        }
                    }
                });

                // Yielded only after every deletion for this product succeeded.
                yield return transformedItem;
            }
        }
    }
}
