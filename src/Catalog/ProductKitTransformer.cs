/*
 * Turns product kit DTOs into mapped kit entities whose Links list holds every wanted group link.
 * Transform stores the language, the profiling item and the resolved field names in instance
 * fields, then splits the input into pages. For each page, TransformChunk bulk-loads the
 * referenced products, items and kits, along with the kits' current kit links. TransformProductKit
 * then maps each kit, reusing an existing link when target and group name match and otherwise
 * building a new unsaved link. Nothing is loaded until the returned sequence is enumerated.
 */
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Extensions;
using Prinerio.Storefront.Connector.InriverPmc.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Naming;
using Prinerio.Storefront.Connector.Settings;
using inRiver.Remoting.Objects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ProductKitTransformer<TProductKitDto, TProductKit> : ITransformer<TProductKitDto, TProductKit>
        where TProductKitDto : IProductKitDto
        where TProductKit : BaseProductKitEntity, new()
    {
        /// <summary>
        /// Logical field name that the resolver turns into the actual group-name field of the kit
        /// group entity type.
        /// </summary>
        private const string GroupNameFieldName = "GroupName";

        private readonly IPipelineSettings _pipelineSettings;
        private readonly IFieldNameResolver _fieldNameResolver;
        private readonly IPmcConfiguration _pmcConfiguration;
        private readonly IProductKitCodeResolver _productKitCodeResolver;
        private readonly IEntityMapper _entityMapper;
        private readonly IProductCodeResolver _productCodeResolver;
        private readonly IVariationCodeResolver _variationCodeResolver;
        private readonly IEntityLoader _entityLoader;

        /// <summary>
        /// Set on each Transform call and read later by the chunk methods while the result is
        /// enumerated, so they hold the values of the most recent Transform call.
        /// </summary>
        private IRuntimeProfilingItem _profilingItem;
        private CultureInfo _currentLanguage;
        private string _productKitUniqueFieldName;
        private string _productUniqueFieldName;
        private string _itemUniqueFieldName;
        private string _groupNameFieldName;

        public ProductKitTransformer(
            IPipelineSettings pipelineSettings,
            IFieldNameResolver fieldNameResolver,
            IPmcConfiguration pmcConfiguration,
            IProductKitCodeResolver productKitCodeResolver,
            IEntityMapper entityMapper,
            IProductCodeResolver productCodeResolver,
            IVariationCodeResolver variationCodeResolver,
            IEntityLoader entityLoader)
        {
            _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
            _fieldNameResolver = fieldNameResolver ?? throw new ArgumentNullException(nameof(fieldNameResolver));
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
            _productKitCodeResolver = productKitCodeResolver ?? throw new ArgumentNullException(nameof(productKitCodeResolver));
            _entityMapper = entityMapper ?? throw new ArgumentNullException(nameof(entityMapper));
            _productCodeResolver = productCodeResolver ?? throw new ArgumentNullException(nameof(productCodeResolver));
            _variationCodeResolver = variationCodeResolver ?? throw new ArgumentNullException(nameof(variationCodeResolver));
            _entityLoader = entityLoader ?? throw new ArgumentNullException(nameof(entityLoader));
        }

        /// <summary>
        /// A positive value overrides the pipeline page size; zero or less falls back to it, so
        /// with 0 here and a pipeline size of 100 the kits are processed 100 at a time.
        /// </summary>
        protected virtual int PagingSize { get; set; }

        public IEnumerable<TransformedItem<TProductKitDto, TProductKit>> Transform(ImportContext context, IEnumerable<TProductKitDto> items, IRuntimeProfilingItem profilingItem)
        {
            _profilingItem = profilingItem;
            _currentLanguage = CultureInfo.GetCultureInfo(context.Language);
            var pagingSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;

            _productKitUniqueFieldName = _profilingItem.Monitor(() =>
                _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ProductKitEntityType));

            _productUniqueFieldName = _profilingItem.Monitor(() =>
                _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ProductEntityType));

            _itemUniqueFieldName = _profilingItem.Monitor(() =>
                _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ItemEntityType));

            _groupNameFieldName = _profilingItem.Monitor(() =>
                _fieldNameResolver.GetFieldName(_pmcConfiguration.ProductKitGroupEntityType, GroupNameFieldName));

            // SelectMany runs TransformChunk on each page from ToChunks only when the caller
            // enumerates, so each batch load covers at most one page.
            return items.ToChunks(pagingSize).SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<TProductKitDto, TProductKit>> TransformChunk(IReadOnlyCollection<TProductKitDto> chunk)
        {
            // Every record id of every group in the page; each is resolved both as a product code
            // and as a variation code below, because an id may point at either a product or an
            // item.
            var allLinkedEntityIds = chunk.SelectMany(item => item.ProductKitGroups.SelectMany(group => group.RecordIds)).ToArray();

            var existingProducts = _profilingItem.Monitor(() => 
                _entityLoader.LoadEntities(allLinkedEntityIds.Select(id => _productCodeResolver.ResolveCode(id)), _productUniqueFieldName, LoadLevel.DataAndLinks));

            var existingItems = _profilingItem.Monitor(() =>
                _entityLoader.LoadEntities(allLinkedEntityIds.Select(id => _variationCodeResolver.ResolveCode(id)), _itemUniqueFieldName, LoadLevel.DataAndLinks));

            var existingProductKits = _profilingItem.Monitor(() =>
                _entityLoader.LoadEntities(chunk.Select(x => _productKitCodeResolver.ResolveCode(x.RecordId)), _productKitUniqueFieldName, LoadLevel.DataAndOutboundLinks));

            // Keeps, per kit code, only links of the kit-product and kit-item link types; other
            // outbound links are never matched here, and the writer filters the same way when it
            // picks links to delete.
            var existingLinksByProductKit = _profilingItem.Monitor(() =>
            {
                var linksByProductKit = new Dictionary<string, IReadOnlyCollection<Link>>();

                foreach (var existingProductKit in existingProductKits)
                {
                    var existingLinks = existingProductKit.Value.OutboundLinks
                        .Where(link =>
                            link.LinkType.Id.Equals(_pmcConfiguration.ProductKitProductLinkType.Id) ||
                            link.LinkType.Id.Equals(_pmcConfiguration.ProductKitItemLinkType.Id)).ToArray();

                    linksByProductKit.Add(existingProductKit.Key, existingLinks);
                }

                return linksByProductKit;
            });

            // SelectMany is deferred, so the links are actually flattened by the ToArray call
            // below.
            var allExistingLinks = _profilingItem.Monitor(() => existingLinksByProductKit.Values.SelectMany(value => value));

            // Reloads the group entities behind the existing links so GetGroupName can read their
            // group-name field when matching.
            IncreaseLoadLevel(allExistingLinks.ToArray());

            // Also lazy: each kit is transformed as a separate monitored step when the caller
            // reaches it, using the dictionaries loaded once for the page.
            return chunk.Select(productKit =>
                _profilingItem.MonitorStep(() => TransformProductKit(productKit, existingProductKits, existingProducts, existingItems, existingLinksByProductKit)));
        }

        private TransformedItem<TProductKitDto, TProductKit> TransformProductKit(
            TProductKitDto productKitDto,
            IDictionary<string, Entity> existingProductKits,
            IDictionary<string, Entity> existingProducts,
            IDictionary<string, Entity> existingItems,
            IDictionary<string, IReadOnlyCollection<Link>> existingLinksByProductKit)
        {
            var productKitCode = _productKitCodeResolver.ResolveCode(productKitDto.RecordId);
            // When the code is not among the loaded kits, the lambda supplies a brand-new kit
            // entity, so unknown kits are created rather than rejected.
            var productKit = existingProductKits.GetValueOr(productKitCode, x => Entity.CreateEntity(_pmcConfiguration.ProductKitEntityType));

            // Writes the resolved code into the unique field so a newly created kit can be found
            // by code on later imports.
            productKit.SetField(_productKitUniqueFieldName, productKitCode);

            var mappedProductKit = _entityMapper.Map<TProductKit>(productKit, _currentLanguage);

            // A kit without loaded links gets an empty list, so every one of its group links is
            // built as new.
            var existingLinks = existingLinksByProductKit.GetValueOr(productKitCode, x => Enumerable.Empty<Link>().ToList());

            ProcessKitGroups(mappedProductKit, productKitDto.ProductKitGroups, existingProducts, existingItems, existingLinks);

            return TransformedItem.Create(productKitDto, mappedProductKit);
        }

        /// <summary>
        /// Loads the entities of all given links by id in one call and swaps each link's entity for
        /// the fetched one.
        /// </summary>
        private void IncreaseLoadLevel(IReadOnlyCollection<Link> links)
        {
            var linkEntityIds = links.Select(link => link.LinkEntity.Id);
            var fetchedLinkEntities = _entityLoader.LoadEntities(linkEntityIds, LoadLevel.DataAndLinks);

            foreach (var link in links)
            {
                link.LinkEntity = fetchedLinkEntities.GetValueOrDefault(link.LinkEntity.Id);
            }
        }

        /// <summary>
        /// Adds one link per record id in each group, in group order; a record id listed in two
        /// groups yields two links, told apart by group name.
        /// </summary>
        private void ProcessKitGroups(BaseProductKitEntity productKit, IReadOnlyCollection<IProductKitGroup> productKitGroups, IDictionary<string, Entity> existingProducts, IDictionary<string, Entity> existingItems, IReadOnlyCollection<Link> existingLinks)
        {
            foreach (var group in productKitGroups)
            {
                foreach (var recordId in group.RecordIds)
                {
                    var link = GetOrCreateLink(productKit.GetEntity(), group.GroupName, existingLinks, existingProducts, existingItems, recordId);

                    productKit.Links.Add(link);
                }
            }
        }

        /// <summary>
        /// Resolves the record id to a product first and an item second, so an id that resolves to
        /// both is linked as a product; an id matching neither throws LinkNotCreatedException.
        /// </summary>
        private Link GetOrCreateLink(Entity productKit, string groupName, IReadOnlyCollection<Link> existingLinks, IDictionary<string, Entity> existingProducts, IDictionary<string, Entity> existingItems, string recordId)
        {
            var entity = existingProducts.GetValueOrDefault(_productCodeResolver.ResolveCode(recordId)) ?? existingItems.GetValueOrDefault(_variationCodeResolver.ResolveCode(recordId));

            if (entity == null)
            {
                throw new LinkNotCreatedException($"Product kit link could not be created. Could not find entity for record id {recordId}");
            }

            // An existing link is reused only when both its target id and its group name match, so
            // moving a record to another group yields a new link and leaves the old one out of
            // Links.
            var link = existingLinks.FirstOrDefault(originalLink => originalLink.Target.Id == entity.Id && string.Equals(GetGroupName(originalLink.LinkEntity), groupName));

            if (link == null)
            {
                // This link is not stored yet; ProductKitWriter treats links with Id 0 as new and
                // adds them.
                link = new Link();
                link.LinkType = GetLinkType(entity.EntityType);
                link.Source = productKit;
                link.Target = entity;
                // The group entity is created but not saved here; ProductKitWriter saves it before
                // adding the link.
                link.LinkEntity = CreateLinkEntity(groupName);
            }

            return link;
        }

        /// <summary>
        /// Chooses the link type from the target's entity type; any type other than the configured
        /// product or item type throws LinkTypeNotFoundException.
        /// </summary>
        private LinkType GetLinkType(EntityType entityType)
        {
            if (entityType.Id == _pmcConfiguration.ProductEntityType.Id)
            {
                return _pmcConfiguration.ProductKitProductLinkType;
            }

            if (entityType.Id == _pmcConfiguration.ItemEntityType.Id)
            {
                return _pmcConfiguration.ProductKitItemLinkType;
            }

            throw new LinkTypeNotFoundException($"LinkType could not be found for EntityType {entityType.Id}");
        }

        private string GetGroupName(Entity entity)
        {
            return GetGroupNameField(entity).Data as string;
        }

        /// <summary>
        /// Throws InvalidModelException when the entity lacks the resolved group-name field, for
        /// example when the configured group entity type does not define it.
        /// </summary>
        private Field GetGroupNameField(Entity entity)
        {
            var groupNameField = entity.GetField(_groupNameFieldName);

            if (groupNameField == null)
            {
                throw new InvalidModelException($"Missing field {_groupNameFieldName} on type {entity.EntityType.Id}");
            }

            return groupNameField;
        }

        private Entity CreateLinkEntity(string groupName)
        {
            var linkEntity = Entity.CreateEntity(_pmcConfiguration.ProductKitGroupEntityType);

            GetGroupNameField(linkEntity).Data = groupName;

            return linkEntity;
        }
    }
}
