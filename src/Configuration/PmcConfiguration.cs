/*
 * Gives named access to the PIM entity types and link types the connector works with, looked up by
 * fixed ids. All entity types and all link types are each fetched from the model service on first
 * use and kept in dictionaries for the instance's lifetime, so later lookups make no remote call.
 * Every property and both lookup methods are virtual, so a subclass can point them at other ids.
 */
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Extensions;
using inRiver.Remoting;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Configuration
{
    public class PmcConfiguration : IPmcConfiguration
    {
        private readonly IinRiverManager _inRiverManager;

        /// <summary>
        /// Both dictionaries stay null until the first lookup of their kind.
        /// </summary>
        private Dictionary<string, EntityType> _entityTypes;
        private Dictionary<string, LinkType> _linkTypes;

        public PmcConfiguration(IinRiverManager inRiverManager)
        {
            _inRiverManager = inRiverManager;
        }

        public virtual EntityType ProductEntityType => GetEntityType("Product");

        public virtual EntityType ItemEntityType => GetEntityType("Item");

        public virtual LinkType ProductItemLinkType => GetLinkType("ProductItem");

        /// <summary>
        /// Resolved as an entity type even though the id names a link type; it is looked up in the
        /// entity type dictionary.
        /// </summary>
        public virtual EntityType ProductItemLinkEntityType => GetEntityType("ProductItemLinkType");

        public virtual EntityType ResourceEntityType => GetEntityType("Resource");

        public virtual LinkType ProductResourceLinkType => GetLinkType("ProductResource");

        public virtual LinkType ItemResourceLinkType => GetLinkType("ItemResource");

        public virtual EntityType ProductKitEntityType => GetEntityType("ProductKit");

        public virtual EntityType ProductKitGroupEntityType => GetEntityType("ProductKitGroup");

        public virtual LinkType ProductKitProductLinkType => GetLinkType("ProductKitProduct");

        public virtual LinkType ProductKitItemLinkType => GetLinkType("ProductKitItem");

        public virtual LinkType ProductKitResourceLinkType => GetLinkType("ProductKitResource");

        protected virtual EntityType GetEntityType(string entityType)
        {
            if (_entityTypes == null)
            {
                // ToDictionary throws if two types share an id, and its default comparer is
                // case-sensitive, so the ids above must match the model exactly.
                _entityTypes = _inRiverManager.ModelService.GetAllEntityTypes().ToDictionary(type => type.Id);
            }

            return _entityTypes.GetValueOrDefault(entityType);
        }

        protected virtual LinkType GetLinkType(string linkType)
        {
            if (_linkTypes == null)
            {
                // Loaded independently of entity types, so asking only for link types never
                // fetches the entity type list.
                _linkTypes = _inRiverManager.ModelService.GetAllLinkTypes().ToDictionary(type => type.Id);
            }

            return _linkTypes.GetValueOrDefault(linkType);
        }
    }
}
