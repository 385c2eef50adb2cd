/*
 * Stand-in for the inRiver remoting client's data service over the in-memory PIM: adds, updates,
 * searches, loads and deletes entities, and adds and deletes links. Saves assign ids and bump the
 * version; what the PIM refuses (unknown types or fields, links to missing entities) throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using inRiver.Remoting.Objects;
using inRiver.Remoting.Query;

namespace inRiver.Remoting
{
    public class DataService
    {
        private readonly PimStore _store;
        private readonly string _username;

        internal DataService(PimStore store, string username)
        {
            _store = store;
            _username = username;
        }

        public Entity AddEntity(Entity entity)
        {
            var stored = Entity.CreateEntity(_store.GetEntityType(entity.EntityType));
            _store.SetFields(stored, entity.Fields);
            stored.Id = _store.NextId();
            stored.Fields.ForEach(field => field.EntityId = stored.Id);
            stored.CreatedBy = _username;
            stored.DateCreated = DateTime.Now;
            _store.Entities.Add(stored.Id, stored);
            return Saved(stored);
        }

        public Entity UpdateEntity(Entity entity)
        {
            var stored = _store.GetStoredEntity(entity.Id);
            _store.SetFields(stored, entity.Fields);
            return Saved(stored);
        }

        public Entity UpdateFieldsForEntity(List<Field> fields)
        {
            if (!fields.Any())
            {
                throw new ArgumentException("No fields to update", nameof(fields));
            }

            var stored = _store.GetStoredEntity(fields[0].EntityId);
            _store.SetFields(stored, fields);
            return Saved(stored);
        }

        /// <summary>
        /// Equal compares a field's data as text with the criterion's value; a missing field or
        /// empty data never equals.
        /// </summary>
        public List<Entity> Search(Query.Query query, LoadLevel loadLevel)
        {
            Func<Entity, Criteria, bool> matches = (entity, criteria) =>
            {
                var data = entity.GetField(criteria.FieldTypeId)?.Data;
                return criteria.Operator == Operator.Equal && data != null && data.ToString() == criteria.Value?.ToString();
            };
            return _store.Entities.Values
                .Where(entity => query.Join == Join.Or ? query.Criteria.Any(x => matches(entity, x)) : query.Criteria.All(x => matches(entity, x)))
                .Select(entity => _store.Copy(entity, loadLevel))
                .ToList();
        }

        public List<Entity> GetEntities(List<int> ids, LoadLevel loadLevel)
        {
            return ids.Distinct().Where(_store.Entities.ContainsKey).Select(id => _store.Copy(_store.Entities[id], loadLevel)).ToList();
        }

        public List<Entity> GetAllEntitiesForEntityType(string entityTypeId, LoadLevel loadLevel)
        {
            return _store.Entities.Values.Where(entity => entity.EntityType.Id == entityTypeId).Select(entity => _store.Copy(entity, loadLevel)).ToList();
        }

        /// <summary>
        /// Removes the entity with every link from or to it; false when it does not exist.
        /// </summary>
        public bool DeleteEntity(int id)
        {
            foreach (var link in _store.Links.Values.Where(x => x.SourceId == id || x.TargetId == id).ToList())
            {
                _store.Links.Remove(link.Id);
            }
            return _store.Entities.Remove(id);
        }

        /// <summary>
        /// All links are checked before any is added: the link type must exist, and the source,
        /// target and any link entity must be stored entities of the link type's entity types.
        /// </summary>
        public void AddLinks(List<Link> links)
        {
            foreach (var link in links)
            {
                if (link.LinkType == null || !_store.LinkTypes.TryGetValue(link.LinkType.Id, out var linkType))
                {
                    throw new ArgumentException($"Unknown link type {link.LinkType?.Id}");
                }
                CheckEnd(link.Source, linkType.SourceEntityTypeId, linkType);
                CheckEnd(link.Target, linkType.TargetEntityTypeId, linkType);
                if (link.LinkEntity != null)
                {
                    CheckEnd(link.LinkEntity, linkType.LinkEntityTypeId, linkType);
                }
            }
            foreach (var link in links)
            {
                var stored = new PimStore.StoredLink { Id = _store.NextId(), LinkTypeId = link.LinkType.Id, SourceId = link.Source.Id, TargetId = link.Target.Id, LinkEntityId = link.LinkEntity?.Id };
                _store.Links.Add(stored.Id, stored);
            }
        }

        public void DeleteLinks(List<int> linkIds)
        {
            linkIds.ForEach(id => _store.Links.Remove(id));
        }

        private void CheckEnd(Entity entity, string entityTypeId, LinkType linkType)
        {
            if (entity == null || !_store.Entities.TryGetValue(entity.Id, out var stored) || stored.EntityType.Id != entityTypeId)
            {
                throw new ArgumentException($"Link of type {linkType.Id} needs a stored {entityTypeId} entity, got {entity?.EntityType?.Id} {entity?.Id}");
            }
        }

        private Entity Saved(Entity stored)
        {
            stored.Version++;
            stored.ModifiedBy = _username;
            stored.LastModified = DateTime.Now;
            return _store.Copy(stored, LoadLevel.DataOnly);
        }
    }
}
