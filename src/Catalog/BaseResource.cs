/*
 * Adds the file fields a media resource needs; a null or 0 FileId means no stored file yet.
 */
namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class BaseResource : BaseEntity
    {
        public string MimeType { get; set; }

        public string Filename { get; set; }

        public int? FileId { get; set; }

        public string ContentIdentifier { get; set; }
    }
}
