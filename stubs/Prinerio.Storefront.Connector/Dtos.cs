/*
 * Stand-in for the storefront connector framework's catalogue DTO contracts: what the host reads
 * from the storefront and hands to a module's transformers.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public enum PropertyType
    {
        Text,
        Integer,
        Long,
        Decimal,
        Boolean,
        DateTime
    }

    public interface IPropertyDto
    {
        string KeyName { get; }
        PropertyType PropertyType { get; }
        object Value { get; }
    }

    public interface IVariationDto
    {
        string DistinctProductVariantId { get; }
    }

    public interface IProductDto
    {
        string RecordId { get; }
        IEnumerable<IVariationDto> Variations { get; }
        IEnumerable<IPropertyDto> DefaultProductProperties { get; }
    }

    public interface IProductDeletionDto
    {
        string RecordId { get; }
    }

    public interface IProductKitGroup
    {
        string GroupName { get; }
        IEnumerable<string> RecordIds { get; }
    }

    public interface IProductKitDto
    {
        string RecordId { get; }
        IReadOnlyCollection<IProductKitGroup> ProductKitGroups { get; }
    }

    public interface IMediaDto
    {
        string Url { get; }
        string ContentIdentifier { get; }
    }

    public interface IEntryMediaDto
    {
        string RecordId { get; }
        bool IsPartial { get; }
        IEnumerable<IMediaDto> Media { get; }
    }
}
