/*
 * The example application's content classes, mapped onto the model's fields by property name
 * (Product.Name is the field ProductName), and the storefront DTOs that a steps file holds.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Mapping;

namespace Example
{
    public class Product : BaseEntity
    {
        public string Name { get; set; }

        /// <summary>
        /// The text is stored as a value of the Color CVL, and the field holds its key.
        /// </summary>
        [AddCvlValue]
        public string Color { get; set; }

        public decimal Weight { get; set; }
    }

    public class Item : BaseEntity
    {
        public string Name { get; set; }

        public decimal Weight { get; set; }
    }

    public class ProductKit : BaseProductKitEntity
    {
        public string Name { get; set; }
    }

    public class Resource : BaseResource
    {
    }

    /// <summary>
    /// One step of a steps file: a job, the import language (the default language when absent)
    /// and the job's input.
    /// </summary>
    public class Step
    {
        public string Job { get; set; }
        public string Language { get; set; }
        public JToken Input { get; set; }
    }

    public class ProductDto : IProductDto
    {
        public string RecordId { get; set; }
        public List<VariationDto> Variations { get; set; } = new List<VariationDto>();
        public List<PropertyDto> DefaultProductProperties { get; set; } = new List<PropertyDto>();
        IEnumerable<IVariationDto> IProductDto.Variations => Variations;
        IEnumerable<IPropertyDto> IProductDto.DefaultProductProperties => DefaultProductProperties;
    }

    public class VariationDto : IVariationDto
    {
        public string DistinctProductVariantId { get; set; }
    }

    public class PropertyDto : IPropertyDto
    {
        public string KeyName { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public PropertyType PropertyType { get; set; }
        public object Value { get; set; }
    }

    public class ProductDeletionDto : IProductDeletionDto
    {
        public string RecordId { get; set; }
    }

    public class ProductKitDto : IProductKitDto
    {
        public string RecordId { get; set; }
        public List<ProductKitGroup> ProductKitGroups { get; set; } = new List<ProductKitGroup>();
        IReadOnlyCollection<IProductKitGroup> IProductKitDto.ProductKitGroups => ProductKitGroups;
    }

    public class ProductKitGroup : IProductKitGroup
    {
        public string GroupName { get; set; }
        public List<string> RecordIds { get; set; } = new List<string>();
        IEnumerable<string> IProductKitGroup.RecordIds => RecordIds;
    }

    public class EntryMediaDto : IEntryMediaDto
    {
        public string RecordId { get; set; }
        public bool IsPartial { get; set; }
        public List<MediaDto> Media { get; set; } = new List<MediaDto>();
        IEnumerable<IMediaDto> IEntryMediaDto.Media => Media;
    }

    public class MediaDto : IMediaDto
    {
        public string Url { get; set; }
        public string ContentIdentifier { get; set; }
    }
}
