/*
 * Stand-in for the inRiver remoting client's object model, written for this module's build and
 * tests because no registry serves the real client. Entities carry fields and outbound links;
 * fields compare their data to tell whether a value was modified; model types (entity, field and
 * link types, CVLs) are read from the model XML by the in-memory PIM in PimStore.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace inRiver.Remoting.Objects
{
    public static class DataType
    {
        public const string String = "String";
        public const string LocaleString = "LocaleString";
        public const string CVL = "CVL";
    }

    /// <summary>
    /// Fields are loaded at every level; outbound links only at the levels that name links.
    /// </summary>
    public enum LoadLevel
    {
        DataOnly,
        Overview,
        ShallowWithOutboundLinks,
        DataAndOutboundLinks,
        DataAndLinks
    }

    public class EntityType
    {
        public string Id { get; set; }
        public List<FieldType> FieldTypes { get; set; } = new List<FieldType>();
    }

    public class FieldType
    {
        public string Id { get; set; }
        public string DataType { get; set; }
        public string CVLId { get; set; }
    }

    public class LinkType
    {
        public string Id { get; set; }
        public string SourceEntityTypeId { get; set; }
        public string TargetEntityTypeId { get; set; }
        public string LinkEntityTypeId { get; set; }
    }

    public class CVL
    {
        public string Id { get; set; }
        public string DataType { get; set; }
    }

    public class CVLValue
    {
        public int Id { get; set; }
        public string CVLId { get; set; }
        public string Key { get; set; }
        public object Value { get; set; }

        internal CVLValue Copy()
        {
            return new CVLValue { Id = Id, CVLId = CVLId, Key = Key, Value = LocaleString.CopyData(Value) };
        }
    }

    public class Entity
    {
        public int Id { get; set; }
        public EntityType EntityType { get; set; }
        public int? Completeness { get; set; }
        public int ChangeSet { get; set; }
        public string CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public string DisplayDescription { get; set; }
        public string DisplayName { get; set; }
        public DateTime LastModified { get; set; }
        public LoadLevel LoadLevel { get; set; }
        public string Locked { get; set; }
        public int? MainPictureId { get; set; }
        public string MainPictureUrl { get; set; }
        public string ModifiedBy { get; set; }
        public int Version { get; set; }
        public string FieldSetId { get; set; }
        public List<Field> Fields { get; set; } = new List<Field>();
        public List<Link> OutboundLinks { get; set; } = new List<Link>();

        /// <summary>
        /// A new, unsaved entity (Id and Version 0) with one empty field per field type.
        /// </summary>
        public static Entity CreateEntity(EntityType entityType)
        {
            return new Entity
            {
                EntityType = entityType,
                Fields = entityType.FieldTypes.Select(fieldType => new Field { FieldType = fieldType }).ToList()
            };
        }

        /// <summary>
        /// Returns null when the entity has no field of that type.
        /// </summary>
        public Field GetField(string fieldTypeId)
        {
            return Fields.FirstOrDefault(field => field.FieldType.Id == fieldTypeId);
        }
    }

    public class Field : ICloneable
    {
        public FieldType FieldType { get; set; }
        public object Data { get; set; }
        public int EntityId { get; set; }

        public object Clone()
        {
            return new Field { FieldType = FieldType, EntityId = EntityId, Data = LocaleString.CopyData(Data) };
        }

        /// <summary>
        /// Localised data is compared text by text, an empty text counting as absent; any other
        /// data is compared with Equals.
        /// </summary>
        public bool ValueHasBeenModified(object originalData)
        {
            if (Data is LocaleString || originalData is LocaleString)
            {
                return !LocaleString.TextsEqual(Data as LocaleString, originalData as LocaleString);
            }

            return !Equals(Data, originalData);
        }
    }

    public class Link
    {
        public int Id { get; set; }
        public LinkType LinkType { get; set; }
        public Entity Source { get; set; }
        public Entity Target { get; set; }
        public Entity LinkEntity { get; set; }
    }

    public class LocaleString
    {
        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

        public LocaleString()
        {
        }

        public LocaleString(List<CultureInfo> languages)
        {
            foreach (var language in languages)
            {
                _texts[language.Name] = null;
            }
        }

        /// <summary>
        /// A culture without text gives null.
        /// </summary>
        public string this[CultureInfo culture]
        {
            get { return _texts.TryGetValue(culture.Name, out var text) ? text : null; }
            set { _texts[culture.Name] = value; }
        }

        public override string ToString()
        {
            return string.Join(" | ", _texts.Where(x => !string.IsNullOrEmpty(x.Value)).OrderBy(x => x.Key).Select(x => $"{x.Key}: {x.Value}"));
        }

        internal static object CopyData(object data)
        {
            var localeString = data as LocaleString;
            if (localeString == null)
            {
                return data;
            }

            var copy = new LocaleString();
            foreach (var text in localeString._texts)
            {
                copy._texts[text.Key] = text.Value;
            }
            return copy;
        }

        internal static bool TextsEqual(LocaleString first, LocaleString second)
        {
            var firstTexts = first?._texts.Where(x => !string.IsNullOrEmpty(x.Value)) ?? Enumerable.Empty<KeyValuePair<string, string>>();
            var secondTexts = second?._texts.Where(x => !string.IsNullOrEmpty(x.Value)).ToDictionary(x => x.Key, x => x.Value) ?? new Dictionary<string, string>();
            return firstTexts.Count() == secondTexts.Count && firstTexts.All(x => secondTexts.TryGetValue(x.Key, out var text) && text == x.Value);
        }
    }
}
