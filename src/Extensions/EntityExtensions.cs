/*
 * Extension methods on inRiver entities. CloneEntity makes a copy with cloned fields, which
 * BaseEntity keeps as its pre-change snapshot. GetField finds a field by field type id and throws
 * if it is absent; SetField uses GetField and then replaces the field's data.
 */
using System;
using System.Linq;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Extensions
{
	public static class EntityExtensions
	{
		/// <summary>
		/// Fields are the only member copied through Clone. The other properties are assigned as
		/// they stand, so reference-typed values are shared with the source, and outbound links are
		/// not copied.
		/// </summary>
		public static Entity CloneEntity(this Entity source)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			var result = new Entity
			{
				Id = source.Id,
				EntityType = source.EntityType,
				Completeness = source.Completeness,
				ChangeSet = source.ChangeSet,
				CreatedBy = source.CreatedBy,
				DateCreated = source.DateCreated,
				DisplayDescription = source.DisplayDescription,
				DisplayName = source.DisplayName,
				LastModified = source.LastModified,
				LoadLevel = source.LoadLevel,
				Locked = source.Locked,
				MainPictureId = source.MainPictureId,
				MainPictureUrl = source.MainPictureUrl,
				ModifiedBy = source.ModifiedBy,
				Version = source.Version,
				FieldSetId = source.FieldSetId,
				Fields = source.Fields.Select(x => (Field)x.Clone()).ToList()
			};
			return result;
		}

		/// <summary>
		/// The value is stored as given, with no type check, and a missing field raises the same
		/// FieldNotFoundException as GetField.
		/// </summary>
		public static void SetField(this Entity source, string fieldTypeId, object value)
		{
			var field = EntityExtensions.GetField(source, fieldTypeId);
			field.Data = value;
		}

		public static Field GetField(this Entity source, string fieldTypeId)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}
			// Null is checked before whitespace, so null raises ArgumentNullException while an
			// empty or blank id raises ArgumentException.
			if (fieldTypeId == null)
			{
				throw new ArgumentNullException(nameof(fieldTypeId));
			}
			if (string.IsNullOrWhiteSpace(fieldTypeId))
			{
				throw new ArgumentException($"{nameof(fieldTypeId)} must be specified", nameof(fieldTypeId));
			}
			// The comparison is an ordinal, case-sensitive string match, and the first field with
			// that type id wins.
			var field = source.Fields.FirstOrDefault(x => x.FieldType.Id == fieldTypeId);
			if (field == null)
			{
				throw new FieldNotFoundException($"Field with FieldTypeId '{fieldTypeId}' was not found in entity of type '{source.EntityType.Id}'");
			}
			return field;
		}
	}
}
