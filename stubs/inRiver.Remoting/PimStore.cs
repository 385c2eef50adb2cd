/*
 * Stand-in for the inRiver PIM server: an in-memory store for one model. The model (languages,
 * entity types with their field types, link types, CVLs and their values) is read from an XML file
 * whose path is the url given to RemoteManager.CreateInstance; there is one store per url for the
 * life of the process. Entities, links, CVL values and files live in memory. Everything handed out
 * is a copy, so callers never hold the stored objects.
 *
 * Model file:
 *   <model>
 *     <language name="en" />
 *     <entityType id="Product"><field id="ProductName" dataType="LocaleString" cvl="..." /></entityType>
 *     <linkType id="ProductItem" source="Product" target="Item" linkEntityType="..." />
 *     <cvl id="Color" dataType="LocaleString"><value key="Red"><text lang="en">Red</text></value></cvl>
 *   </model>
 * A value of a String CVL holds its text directly: <value key="S">Small</value>.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using inRiver.Remoting.Objects;

namespace inRiver.Remoting
{
    internal class PimStore
    {
        private static readonly Dictionary<string, PimStore> Stores = new Dictionary<string, PimStore>(StringComparer.OrdinalIgnoreCase);

        private int _lastId;

        public List<CultureInfo> Languages { get; } = new List<CultureInfo>();
        public Dictionary<string, EntityType> EntityTypes { get; } = new Dictionary<string, EntityType>();
        public Dictionary<string, LinkType> LinkTypes { get; } = new Dictionary<string, LinkType>();
        public Dictionary<string, CVL> Cvls { get; } = new Dictionary<string, CVL>();
        public List<CVLValue> CvlValues { get; } = new List<CVLValue>();
        public Dictionary<int, Entity> Entities { get; } = new Dictionary<int, Entity>();
        public Dictionary<int, StoredLink> Links { get; } = new Dictionary<int, StoredLink>();
        public Dictionary<int, byte[]> Files { get; } = new Dictionary<int, byte[]>();

        public static PimStore For(string modelPath)
        {
            var path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, modelPath));
            lock (Stores)
            {
                if (!Stores.TryGetValue(path, out var store))
                {
                    Stores[path] = store = new PimStore(XDocument.Load(path).Root);
                }
                return store;
            }
        }

        private PimStore(XElement model)
        {
            Languages.AddRange(model.Elements("language").Select(x => CultureInfo.GetCultureInfo((string)x.Attribute("name"))));
            foreach (var type in model.Elements("entityType"))
            {
                EntityTypes.Add((string)type.Attribute("id"), new EntityType
                {
                    Id = (string)type.Attribute("id"),
                    FieldTypes = type.Elements("field").Select(x => new FieldType { Id = (string)x.Attribute("id"), DataType = (string)x.Attribute("dataType"), CVLId = (string)x.Attribute("cvl") }).ToList()
                });
            }
            foreach (var type in model.Elements("linkType"))
            {
                LinkTypes.Add((string)type.Attribute("id"), new LinkType
                {
                    Id = (string)type.Attribute("id"),
                    SourceEntityTypeId = (string)type.Attribute("source"),
                    TargetEntityTypeId = (string)type.Attribute("target"),
                    LinkEntityTypeId = (string)type.Attribute("linkEntityType")
                });
            }
            foreach (var cvl in model.Elements("cvl"))
            {
                var definition = new CVL { Id = (string)cvl.Attribute("id"), DataType = (string)cvl.Attribute("dataType") };
                Cvls.Add(definition.Id, definition);
                foreach (var value in cvl.Elements("value"))
                {
                    var texts = new LocaleString(Languages);
                    foreach (var text in value.Elements("text"))
                    {
                        texts[CultureInfo.GetCultureInfo((string)text.Attribute("lang"))] = text.Value;
                    }
                    CvlValues.Add(new CVLValue { Id = NextId(), CVLId = definition.Id, Key = (string)value.Attribute("key"), Value = definition.DataType == DataType.LocaleString ? (object)texts : value.Value });
                }
            }
        }

        public int NextId()
        {
            return ++_lastId;
        }

        public Entity GetStoredEntity(int id)
        {
            if (!Entities.TryGetValue(id, out var entity))
            {
                throw new ArgumentException($"Entity {id} does not exist");
            }
            return entity;
        }

        /// <summary>
        /// A copy of a stored entity with copied fields, and with its outbound links when the level
        /// names links. A link's target and link entity are shallow: id, type and version only.
        /// </summary>
        public Entity Copy(Entity stored, LoadLevel loadLevel)
        {
            var copy = Shallow(stored);
            copy.CreatedBy = stored.CreatedBy;
            copy.DateCreated = stored.DateCreated;
            copy.ModifiedBy = stored.ModifiedBy;
            copy.LastModified = stored.LastModified;
            copy.LoadLevel = loadLevel;
            copy.Fields = stored.Fields.Select(field => (Field)field.Clone()).ToList();
            if (loadLevel == LoadLevel.ShallowWithOutboundLinks || loadLevel == LoadLevel.DataAndOutboundLinks || loadLevel == LoadLevel.DataAndLinks)
            {
                copy.OutboundLinks = Links.Values.Where(link => link.SourceId == stored.Id).Select(link => new Link
                {
                    Id = link.Id,
                    LinkType = LinkTypes[link.LinkTypeId],
                    Source = copy,
                    Target = Shallow(Entities[link.TargetId]),
                    LinkEntity = link.LinkEntityId == null ? null : Shallow(Entities[link.LinkEntityId.Value])
                }).ToList();
            }
            return copy;
        }

        private static Entity Shallow(Entity stored)
        {
            return new Entity { Id = stored.Id, EntityType = stored.EntityType, Version = stored.Version };
        }

        public EntityType GetEntityType(EntityType entityType)
        {
            if (entityType == null || !EntityTypes.TryGetValue(entityType.Id, out var modelType))
            {
                throw new ArgumentException($"Unknown entity type {entityType?.Id}");
            }
            return modelType;
        }

        /// <summary>
        /// Refuses a field type that the entity type does not have, and a CVL key that its CVL
        /// does not hold.
        /// </summary>
        public void SetFields(Entity stored, IEnumerable<Field> fields)
        {
            foreach (var field in fields)
            {
                var storedField = stored.GetField(field.FieldType?.Id) ?? throw new ArgumentException($"Entity type {stored.EntityType.Id} has no field type {field.FieldType?.Id}");
                var key = field.Data as string;
                if (storedField.FieldType.DataType == DataType.CVL && !string.IsNullOrEmpty(key) && !CvlValues.Any(x => x.CVLId == storedField.FieldType.CVLId && x.Key == key))
                {
                    throw new ArgumentException($"CVL {storedField.FieldType.CVLId} has no value with key {key}");
                }
                storedField.Data = LocaleString.CopyData(field.Data);
            }
        }

        internal class StoredLink
        {
            public int Id { get; set; }
            public string LinkTypeId { get; set; }
            public int SourceId { get; set; }
            public int TargetId { get; set; }
            public int? LinkEntityId { get; set; }
        }
    }
}
