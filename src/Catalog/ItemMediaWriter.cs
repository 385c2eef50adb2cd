/*
 * Adapts the shared media writer to variant items. It overrides only the link type that joins an
 * item to its resource, taking it from the PMC configuration; saving and storage stay in the base
 * class.
 */
using System;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using Prinerio.Storefront.Connector.Logging;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ItemMediaWriter<TEntryMediaDto, TItem, TResource>
            : MediaWriter<TEntryMediaDto, TItem, TResource>
            where TItem : BaseEntity
            where TResource : BaseResource, new()
            where TEntryMediaDto : IEntryMediaDto
    {
        private readonly IPmcConfiguration _pmcConfiguration;

        public ItemMediaWriter(inRiver.Remoting.IinRiverManager inRiverManager,
                                        IEntityWriter entityWriter,
                                        IMediaStorage mediaStorage,
                                        IStorefrontLoggerFactory storefrontLoggerFactory,
                                        IPmcConfiguration pmcConfiguration) :
            base(inRiverManager, entityWriter, mediaStorage, storefrontLoggerFactory)
        {
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
        }

        /// <summary>
        /// Read from the configuration on every access rather than cached.
        /// </summary>
        protected override inRiver.Remoting.Objects.LinkType EntityToResourceLinkType => _pmcConfiguration.ItemResourceLinkType;
    }
}
