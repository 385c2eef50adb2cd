/*
 * Adapts the shared media transformer to product kits. It supplies the kit entity type, the
 * kit-to-resource link type and the way a media record's code is resolved. The kit code resolver
 * turns the record id into a kit code. The other dependencies go straight to the MediaTransformer
 * base, which uses these three overrides.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Naming;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ProductKitMediaTransformer<TEntryMediaDto, TProductKit, TResource> : MediaTransformer<TEntryMediaDto, TProductKit, TResource>
        where TEntryMediaDto : IEntryMediaDto
        where TProductKit : BaseProductKitEntity, new()
        where TResource : BaseResource, new()
    {
        private readonly IPmcConfiguration _pmcConfiguration;

        private readonly IProductKitCodeResolver _productKitCodeResolver;

        /// <summary>
        /// Read from the configuration on each access, so the configured product kit entity type is
        /// what the base class works with.
        /// </summary>
        protected override EntityType EntityType => _pmcConfiguration.ProductKitEntityType;

        /// <summary>
        /// Read from configuration on each access; the base class uses this link type to relate a
        /// kit entity to its resources.
        /// </summary>
        protected override LinkType EntityToResourceLinkType => _pmcConfiguration.ProductKitResourceLinkType;

        public ProductKitMediaTransformer(IPmcConfiguration pmcConfiguration, IFieldNameResolver fieldNameResolver, IPipelineSettings pipelineSettings, IEntityMapper entityMapper, IContentIdentifierHasher contentIdentifierHasher, IEnumerable<IMediaDownloader> mediaDownloaders, IMediaStorage mediaStorage, IStorefrontLoggerFactory storefrontLoggerFactory, ILogMessageBuilder logMessageBuilder, IProductKitCodeResolver productKitCodeResolver, IEntityLoader entityLoader)
            : base(pmcConfiguration, fieldNameResolver, pipelineSettings, entityMapper, contentIdentifierHasher, mediaDownloaders, mediaStorage, storefrontLoggerFactory, logMessageBuilder, entityLoader)
        {
            // Kept for the two overrides above; the same configuration object is also passed to
            // the base constructor.
            _pmcConfiguration = pmcConfiguration;
            _productKitCodeResolver = productKitCodeResolver ?? throw new ArgumentNullException(nameof(productKitCodeResolver));
        }

        protected override string ResolveCode(TEntryMediaDto entryMediaDto)
        {
            // Kit codes come from the record id through the kit resolver, so media records are
            // matched to kits by that resolved code.
            return _productKitCodeResolver.ResolveCode(entryMediaDto.RecordId);
        }
    }
}
