/*
 * Pairs a resource with its file information; the resource is required, while the file information
 * may be null.
 */
using Prinerio.Storefront.Connector.Catalog;
using System;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ResourceAndFile<TResource> where TResource : BaseResource
    {
        public ResourceAndFile(TResource resource, FileInformation fileInformation)
        {
            Resource = resource ?? throw new ArgumentNullException(nameof(resource));
            FileInformation = fileInformation;
        }

        public TResource Resource { get; }

        public FileInformation FileInformation { get; }
    }
}
