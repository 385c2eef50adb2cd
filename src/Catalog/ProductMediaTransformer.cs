/*
 * Binds the media transformer to products. The entity type and the product-resource link type come
 * from configuration, and the code resolver turns a DTO's RecordId into a product code.
 */
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Naming;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using inRiver.Remoting.Objects;
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ProductMediaTransformer<TEntryMediaDto, TProduct, TResource> : MediaTransformer<TEntryMediaDto, TProduct, TResource>
        where TEntryMediaDto : IEntryMediaDto
        where TProduct : BaseEntity, new()
        where TResource : BaseResource, new()
    {
        private readonly IPmcConfiguration _pmcConfiguration;
        private readonly IProductCodeResolver _productCodeResolver;

        public ProductMediaTransformer(
            IPmcConfiguration pmcConfiguration,
            IFieldNameResolver fieldNameResolver,
            IPipelineSettings pipelineSettings,
            IEntityMapper entityMapper,
            IContentIdentifierHasher contentIdentifierHasher,
            IEnumerable<IMediaDownloader> mediaDownloaders,
            IMediaStorage mediaStorage,
            IStorefrontLoggerFactory storefrontLoggerFactory,
            ILogMessageBuilder logMessageBuilder,
            IProductCodeResolver productCodeResolver,
            IEntityLoader entityLoader)
            : base(pmcConfiguration, fieldNameResolver, pipelineSettings, entityMapper, contentIdentifierHasher, mediaDownloaders, mediaStorage, storefrontLoggerFactory, logMessageBuilder, entityLoader)
        {
            // This is not null-checked here because the base constructor runs first and already
            // throws on a null configuration.
            _pmcConfiguration = pmcConfiguration;
            _productCodeResolver = productCodeResolver ?? throw new ArgumentNullException(nameof(productCodeResolver));
        }

        /// <summary>
        /// Products are looked up by this entity type's unique field. Only links of the configured
        /// product-resource type count as their media.
        /// </summary>
        protected override EntityType EntityType => _pmcConfiguration.ProductEntityType;
        protected override LinkType EntityToResourceLinkType => _pmcConfiguration.ProductResourceLinkType;

        /// <summary>
        /// The DTO's RecordId goes through the product code resolver. The result must equal a
        /// product's unique field value, or the DTO is skipped.
        /// </summary>
        protected override string ResolveCode(TEntryMediaDto entryMediaDto)
        {
            return _productCodeResolver.ResolveCode(entryMediaDto.RecordId);
        }
    }
}
