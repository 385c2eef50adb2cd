/*
 * Writes each transformed item's EntitiesAndLinks to inRiver. Every entity is saved first, because
 * new entities get their ids only from the save and link matching compares target ids. Links are
 * then reconciled per source entity: existing outbound links of owned types are deleted when their
 * target is not wanted, and a wanted link is added when no outbound link to its target exists.
 * Link types are loaded once in the constructor and looked up by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.Logging;
using log4net;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
	public class EntitiesAndLinksWriter<TSource> : IWriter<TSource, EntitiesAndLinks>
	{
		private readonly ILog _log;
		private readonly IinRiverManager _inRiverManager;
		private readonly IEntityWriter _entityWriter;
		private readonly Dictionary<string, LinkType> _linkTypes;

		public EntitiesAndLinksWriter(IinRiverManager inRiverManager, IEntityWriter entityWriter, IStorefrontLoggerFactory storefrontLoggerFactory)
		{
			_inRiverManager = inRiverManager;
			_entityWriter = entityWriter;
			// Link types are fetched once when the writer is built, so types added to the model
			// later are not seen by this instance.
			_linkTypes = _inRiverManager.ModelService.GetAllLinkTypes().ToDictionary(x => x.Id);
			if (storefrontLoggerFactory == null)
			{
				throw new ArgumentNullException(nameof(storefrontLoggerFactory));
			}
			_log = storefrontLoggerFactory.ProgressLog ?? throw new ArgumentNullException($"{nameof(storefrontLoggerFactory)}.{nameof(storefrontLoggerFactory.ProgressLog)}");
		}

		/// <summary>
		/// Lazy: nothing is written until the caller enumerates the result, and each item is fully
		/// written before it is yielded.
		/// </summary>
		public IEnumerable<TransformedItem<TSource, EntitiesAndLinks>> Write(ImportContext context, IEnumerable<TransformedItem<TSource, EntitiesAndLinks>> transformedItems, IRuntimeProfilingItem profilingItem)
		{
			foreach (var transformedItem in transformedItems)
			{
				UpsertAllEntities(transformedItem.Target);
				UpsertAllLinks(transformedItem.Target);
				yield return transformedItem;
			}
		}

		private void UpsertAllLinks(EntitiesAndLinks entitiesAndLinks)
		{
			// Grouping uses the wrapper instance, since BaseEntity does not override equality, so
			// two wrappers of one stored entity form separate groups.
			var groups = entitiesAndLinks.Links.GroupBy(link => link.Source, (s, t) => new { Source = s, Links = t.ToArray() });
			foreach (var group in groups)
			{
				// Only remove links of types owned for this group
				var linksToRemove = group.Source.GetEntity().OutboundLinks.Where(x => entitiesAndLinks.OwnedLinkTypeIds.Contains(x.LinkType.Id)).Where(x => group.Links.All(y => y.Target.GetEntity().Id != x.Target.Id)).ToArray();
				foreach (var linkToRemove in linksToRemove)
				{
					_log.Debug($"Removing link with id {linkToRemove.Id} between {linkToRemove.Source.EntityType.Id}.{linkToRemove.Source.Id} and {linkToRemove.Target.EntityType.Id}.{linkToRemove.Target.Id}");
				}
				// DeleteLinks is called even when the list is empty.
				_inRiverManager.DataService.DeleteLinks(linksToRemove.Select(x => x.Id).ToList());
				// Additions check all outbound links, owned or not. With an existing target 7 and
				// wanted targets 7 and 9, only a link to 9 is created. An unknown link type id
				// throws here, after the deletions have already run.
				var linksToAdd = group.Links.Where(x => group.Source.GetEntity().OutboundLinks.All(y => y.Target.Id != x.Target.GetEntity().Id)).Select(x => new Link
				{
					LinkType = GetLinkType(x.LinkTypeId),
					Source = x.Source.GetEntity(),
					Target = x.Target.GetEntity()
				}).ToList();
				foreach (var linkToAdd in linksToAdd)
				{
					_log.Debug($"Adding link between {linkToAdd.Source.EntityType.Id}.{linkToAdd.Source.Id} and {linkToAdd.Target.EntityType.Id}.{linkToAdd.Target.Id}");
				}
				_inRiverManager.DataService.AddLinks(linksToAdd);
			}
		}

		private void UpsertAllEntities(EntitiesAndLinks entitiesAndLinks)
		{
			foreach (var entity in entitiesAndLinks.Entities)
			{
				_log.Debug($"Saving entity {entity.GetEntity().EntityType.Id}.{entity.GetEntity().Id} ({entity.GetCulture()})");
				// The outbound links are copied before the save and put back after it, so link
				// reconciliation sees the pre-save list whatever the save call leaves in it.
				var links = entity.GetEntity().OutboundLinks.ToArray();
				var savedEntity = _entityWriter.AddOrUpdate(entity);
				// Copies the saved id back onto the wrapper's entity, so new entities carry their
				// assigned id when links are built.
				entity.GetEntity().Id = savedEntity.Id;

				entity.GetEntity().OutboundLinks.Clear();
				entity.GetEntity().OutboundLinks.AddRange(links);
			}
		}

		private LinkType GetLinkType(string linkTypeId)
		{
			if (_linkTypes.TryGetValue(linkTypeId, out var linkType))
			{
				return linkType;
			}
			// Thrown for any id absent from the link types loaded at construction.
			throw new LinkTypeNotFoundException($"LinkType '{linkTypeId}' was not found");
		}
	}
}
