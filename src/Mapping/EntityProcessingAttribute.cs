/*
 * Base for property attributes that replace how DefaultEntityMapper reads a field into a property
 * (Map) and writes a property value back into a field (Flush), with container access for resolving
 * services.
 */
using System;
using System.Globalization;
using inRiver.Remoting.Objects;
using StructureMap;

namespace Prinerio.Storefront.Connector.InriverPmc.Mapping
{
    public abstract class EntityProcessingAttribute : Attribute
    {
        public abstract void Flush(IContainer container, Field field, object value, CultureInfo cultureInfo);
        public abstract object Map(IContainer container, Field field, CultureInfo cultureInfo);
    }
}
