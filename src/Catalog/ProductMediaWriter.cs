/*
 * Binds the media writer to products by linking new resources through the configured
 * product-resource link type; all other behaviour is inherited.
 */
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using Prinerio.Storefront.Connector.Logging;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using System;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ProductMediaWriter<TEntryMediaDto, TProduct, TResource>
        : MediaWriter<TEntryMediaDto, TProduct, TResource>
        where TEntryMediaDto : IEntryMediaDto
        where TProduct : BaseEntity
        where TResource : BaseResource, new()
    {
        private readonly IPmcConfiguration _pmcConfiguration;

        public ProductMediaWriter(
            IinRiverManager inRiverManager,
            IEntityWriter entityWriter,
            IMediaStorage mediaStorage,
            IStorefrontLoggerFactory storefrontLoggerFactory,
            IPmcConfiguration pmcConfiguration)
            : base(inRiverManager, entityWriter, mediaStorage, storefrontLoggerFactory)
        {
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
        }

        /// <summary>
        /// This is read each time a link is created, so new links always use the configured
        /// product-resource link type.
        /// </summary>
        protected override LinkType EntityToResourceLinkType => _pmcConfiguration.ProductResourceLinkType;
    }
}
