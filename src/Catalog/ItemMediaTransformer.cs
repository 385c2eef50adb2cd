/*
 * Adapts the shared media transformer to variant items. It supplies the item entity type and the
 * item-to-resource link type from the PMC configuration, and turns each media DTO into an item
 * code. All downloading, hashing, mapping and loading is handed to the base class through the
 * constructor.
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

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ItemMediaTransformer<TEntryMediaDto, TItem, TResource>
            : MediaTransformer<TEntryMediaDto, TItem, TResource>
            where TItem : BaseEntity, new()
            where TResource : BaseResource, new()
            where TEntryMediaDto : IEntryMediaDto
    {
        private readonly IPmcConfiguration _pmcConfiguration;
        private readonly IVariationCodeResolver _variationCodeResolver;

        public ItemMediaTransformer(IPmcConfiguration pmcConfiguration,
                                             IFieldNameResolver fieldNameResolver,
                                             IPipelineSettings pipelineSettings,
                                             IEntityMapper entityMapper,
                                             IContentIdentifierHasher contentIdentifierHasher,
                                             IEnumerable<IMediaDownloader> mediaDownloaders,
                                             IMediaStorage mediaStorage,
                                             IStorefrontLoggerFactory storefrontLoggerFactory,
                                             ILogMessageBuilder logMessageBuilder,
                                             IVariationCodeResolver variationCodeResolver,
                                             IEntityLoader entityLoader)
                                             : base(pmcConfiguration, fieldNameResolver, pipelineSettings, entityMapper, contentIdentifierHasher, mediaDownloaders, mediaStorage, storefrontLoggerFactory, logMessageBuilder, entityLoader)
        {
            _pmcConfiguration = pmcConfiguration;
            // Only the variation resolver is null-checked here; every other dependency is passed
            // to the base constructor unchanged.
            _variationCodeResolver = variationCodeResolver ?? throw new ArgumentNullException(nameof(variationCodeResolver));
        }

        /// <summary>
        /// The base class reads these two overrides to decide which entity type it loads and which
        /// link type connects items to their images.
        /// </summary>
        protected override inRiver.Remoting.Objects.EntityType EntityType => _pmcConfiguration.ItemEntityType;
        protected override inRiver.Remoting.Objects.LinkType EntityToResourceLinkType => _pmcConfiguration.ItemResourceLinkType;

        /// <summary>
        /// The item code comes from the DTO's RecordId. It is resolved with the same variation
        /// resolver that ProductTransformer uses for item codes.
        /// </summary>
        protected override string ResolveCode(TEntryMediaDto entryMediaDto)
        {
            return _variationCodeResolver.ResolveCode(entryMediaDto.RecordId);
        }
    }
}
