/*
 * Yields the fields of a loaded PIM entity whose values differ from the entity's original
 * snapshot. Each current field is paired with the original field that has the same field type id,
 * and the field's own modification check decides whether it is returned. Because the method is an
 * iterator, its argument checks run only when enumeration starts, not when it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc
{
    public class DefaultEntityChangeResolver : IEntityChangeResolver
    {
        public IEnumerable<Field> GetChangedFields(Catalog.BaseEntity baseEntity)
        {
            if (baseEntity == null)
            {
                throw new ArgumentNullException(nameof(baseEntity));
            }

            if (baseEntity.GetEntity() == null || baseEntity.GetOriginalEntity() == null)
            {
                throw new ArgumentException($"{nameof(DefaultEntityChangeResolver)}.{nameof(GetChangedFields)} can only be used on existing entities");
            }

            // Version 0 is rejected even when both snapshots are present.
            if (baseEntity.GetEntity().Version == 0)
            {
                throw new ArgumentException($"{nameof(DefaultEntityChangeResolver)}.{nameof(GetChangedFields)} can only be used on existing entities");
            }

            var fields = baseEntity.GetEntity()
                                   .Fields.Select(x => new
                                   {
                                       CurrentField = x,
                                       OriginalField = baseEntity.GetOriginalEntity()
                                                                 .Fields.FirstOrDefault(y => y.FieldType.Id == x.FieldType.Id)
                                   });

            foreach (var field in fields)
            {
                // A field with no counterpart in the original is compared against null data.
                if (field.CurrentField.ValueHasBeenModified(field.OriginalField?.Data))
                {
                    yield return field.CurrentField;
                }
            }
        }
    }
}
