/*
 * Copies data between PIM entities and the connector's typed content classes by reflection over
 * public properties. Map builds a new content object, initialises it with the source entity and
 * culture, and fills each property from the PIM field named by the field name resolver. Flush does
 * the reverse, writing property values back into the fields of the entity the content holds. In
 * both directions, properties without a matching field are skipped. An EntityProcessingAttribute
 * on a property takes over its handling. Localised fields touch only the content's culture, and
 * other fields copy their data as is.
 */
using System;
using System.Globalization;
using System.Reflection;
using Prinerio.Storefront.Connector.InriverPmc.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Extensions;
using Prinerio.Storefront.Connector.InriverPmc.Naming;
using inRiver.Remoting.Objects;
using StructureMap;

namespace Prinerio.Storefront.Connector.InriverPmc.Mapping
{
    public class DefaultEntityMapper : IEntityMapper
    {
        private readonly IFieldNameResolver _fieldNameResolver;
        private readonly IContainer _container;

        public DefaultEntityMapper(IFieldNameResolver fieldNameResolver, IContainer container)
        {
            _fieldNameResolver = fieldNameResolver ?? throw new ArgumentNullException(nameof(fieldNameResolver));
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public TEntity Map<TEntity>(Entity pmcEntity, CultureInfo language)
            where TEntity : BaseEntity, new()
        {
            var entity = new TEntity();
            // Initialize runs before any property is set, and the property mapping below reads the
            // culture back from the content object.
            entity.Initialize(this, pmcEntity, language);
            foreach (var propertyInfo in typeof(TEntity).GetProperties())
            {
                MapProperty(propertyInfo, pmcEntity, entity);
            }

            return entity;
        }

        public void Flush<TEntity>(TEntity entity) where TEntity : BaseEntity
        {
            // Uses the runtime type, so properties declared on a subclass are written even when
            // the call goes through a base-typed variable.
            foreach (var propertyInfo in entity.GetType().GetProperties())
            {
                FlushProperty(propertyInfo, entity.GetEntity(), entity);
            }
        }

        private void MapProperty<TEntity>(PropertyInfo property, Entity pmcEntity, TEntity entity) where TEntity : BaseEntity, new()
        {
            Field field;

            if (!TryGetFieldByProperty(pmcEntity, property, out field))
            {
                return;
            }

            object value;
            var customAttribute = property.GetCustomAttribute<EntityProcessingAttribute>();
            if (customAttribute != null)
            {
                value = customAttribute.Map(_container, field, entity.GetCulture());
            }
            else if (field.FieldType.DataType == DataType.LocaleString)
            {
                // Gives null when the culture has no text or when the field data is not a
                // localised string.
                value = (field.Data as LocaleString)?[entity.GetCulture()];
            }
            else
            {
                value = field.Data;
            }

            // Reflection throws if the field's data does not fit the property's type.
            property.SetValue(entity, value);
        }

        private void FlushProperty<TEntity>(PropertyInfo property, Entity pmcEntity, TEntity entity) where TEntity : BaseEntity
        {
            Field field;

            if (!TryGetFieldByProperty(pmcEntity, property, out field))
            {
                return;
            }

            var customAttribute = property.GetCustomAttribute<EntityProcessingAttribute>();
            if (customAttribute != null)
            {
                customAttribute.Flush(_container, field, property.GetValue(entity), entity.GetCulture());
            }
            else if (field.FieldType.DataType == DataType.LocaleString)
            {
                // A field with no data gets a new localised string so this culture's text can be
                // set; texts already present for other cultures are kept.
                if (field.Data == null)
                {
                    field.Data = new LocaleString();
                }

                ((LocaleString)field.Data)[entity.GetCulture()] = property.GetValue(entity)?.ToString();
            }
            else if (field.FieldType.DataType == DataType.CVL)
            {
                var value = property.GetValue(entity);
                // Do not update CVL-field if value is null. Due to an inRiver-quirk this will reset the field to an empty string.
                if (value == null)
                {
                    return;
                }
                field.Data = value;
            }
            else
            {
                // Any other data type is overwritten directly, null included.
                field.Data = property.GetValue(entity);
            }
        }

        private bool TryGetFieldByProperty(Entity pmcEntity, PropertyInfo property, out Field field)
        {
            // For example, property Name on an entity of type Product looks up the field
            // ProductName.
            var fieldName = _fieldNameResolver.GetFieldName(pmcEntity.EntityType, property.Name);
            field = pmcEntity.GetField(fieldName);

            return field != null;
        }
    }
}
