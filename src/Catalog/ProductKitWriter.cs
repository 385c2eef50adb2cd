/*
 * Saves each transformed kit and brings its stored kit links in line with its Links list. The kit
 * is saved first so its id is set. Links with Id 0 are then added once their group entities are
 * saved and their source is set to the kit, other links go to UpdateLinks, and loaded kit links
 * missing from Links are deleted by id. Write is an iterator, so each kit is written only when the
 * caller reaches it and is yielded afterwards.
 */
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ProductKitWriter<TProductKitDto, TProductKit> : IWriter<TProductKitDto, TProductKit>
        where TProductKitDto : IProductKitDto
        where TProductKit : BaseProductKitEntity
    {
        private readonly IEntityWriter _entityWriter;
        private readonly IPmcConfiguration _pmcConfiguration;
        private readonly IinRiverManager _inRiverManager;

        public ProductKitWriter(IEntityWriter entityWriter, IPmcConfiguration pmcConfiguration, IinRiverManager inRiverManager)
        {
            _entityWriter = entityWriter ?? throw new ArgumentNullException(nameof(entityWriter));
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
            _inRiverManager = inRiverManager ?? throw new ArgumentNullException(nameof(inRiverManager));
        }

        public IEnumerable<TransformedItem<TProductKitDto, TProductKit>> Write(ImportContext context, IEnumerable<TransformedItem<TProductKitDto, TProductKit>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            foreach (var transformedItem in transformedItems)
            {
                profilingItem.MonitorStep(() =>
                    WriteProductKit(transformedItem));

                yield return transformedItem;
            }
        }

        private void WriteProductKit(TransformedItem<TProductKitDto, TProductKit> transformedItem)
        {
            // Deferred query over the kit's loaded outbound links; it is evaluated by the ToList
            // for removedLinks below.
            var existingLinks = transformedItem.Target.GetEntity().OutboundLinks.Where(link =>
                link.LinkType.Id.Equals(_pmcConfiguration.ProductKitProductLinkType.Id) ||
                link.LinkType.Id.Equals(_pmcConfiguration.ProductKitItemLinkType.Id));
            
            // Saving the kit first copies its stored id onto the entity, which PrepareLinks then
            // sets as the source of each new link.
            transformedItem.Target.GetEntity().Id = _entityWriter.AddOrUpdate(transformedItem.Target).Id;

            // Indexing a lookup with a key it lacks gives an empty sequence, so kits without new
            // or without existing links need no special case.
            var links = transformedItem.Target.Links.ToLookup(link => link.Id == 0);
            var newLinks = links[true].ToList();
            var allExistingLinks = links[false].ToList();
            // A loaded link counts as removed when Links does not contain it, for instance after
            // its record moved to another group.
            var removedLinks = existingLinks.Where(link => !transformedItem.Target.Links.Contains(link)).ToList();
            
            if (newLinks.Any())
            {
                AddLinks(newLinks, transformedItem.Target);
            }

            if (allExistingLinks.Any())
            {
                UpdateLinks(allExistingLinks, transformedItem.Target);
            }

            if (removedLinks.Any())
            {
                RemoveLinks(removedLinks, transformedItem.Target);
            }
        }

        protected virtual void RemoveLinks(List<Link> linksToRemove, TProductKit productKit)
        {
            var linkIds = linksToRemove.Select(link => link.Id).ToList();

            _inRiverManager.DataService.DeleteLinks(linkIds);
        }

        protected virtual void AddLinks(List<Link> linksToAdd, BaseProductKitEntity productKit)
        {
            PrepareLinks(linksToAdd, productKit);

            _inRiverManager.DataService.AddLinks(linksToAdd);
        }

        /// <summary>
        /// Does nothing here; existing links stay as they are unless a subclass overrides this.
        /// </summary>
        protected virtual void UpdateLinks(List<Link> linksToUpdate, BaseProductKitEntity productKit)
        {
        }

        protected virtual void PrepareLinks(IEnumerable<Link> links, BaseProductKitEntity productKit)
        {
            foreach (var l in links)
            {
                l.Source = productKit.GetEntity();
                // The link entity is replaced by the saved one, so the link added next points at a
                // stored group entity.
                l.LinkEntity = _entityWriter.AddOrUpdate(l.LinkEntity);
            }
        }
    }
}
