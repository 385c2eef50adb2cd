/*
 * Adapts the shared media writer to product kits by supplying the configured kit-to-resource link
 * type; the remaining dependencies go to the MediaWriter base.
 */
using System;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using Prinerio.Storefront.Connector.Logging;
using inRiver.Remoting;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ProductKitMediaWriter<TEntryMediaDto, TProductKit, TResource> : MediaWriter<TEntryMediaDto, TProductKit, TResource>
        where TEntryMediaDto : IEntryMediaDto
        where TProductKit : BaseProductKitEntity
        where TResource : BaseResource, new()
    {
        private readonly IPmcConfiguration _pmcConfiguration;

        /// <summary>
        /// Read from configuration on each access; the base writer uses this link type when it
        /// relates a kit to its resources.
        /// </summary>
        protected override LinkType EntityToResourceLinkType => _pmcConfiguration.ProductKitResourceLinkType;

        public ProductKitMediaWriter(IinRiverManager inRiverManager, IEntityWriter entityWriter, IMediaStorage mediaStorage, IStorefrontLoggerFactory storefrontLoggerFactory, IPmcConfiguration pmcConfiguration)
            : base(inRiverManager, entityWriter, mediaStorage, storefrontLoggerFactory)
        {
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
        }
    }
}
