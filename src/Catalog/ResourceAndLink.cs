/*
 * Pairs a resource with the link that connects it; the constructor rejects a null for either.
 */
using inRiver.Remoting.Objects;
using System;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ResourceAndLink<TResource> where TResource : BaseResource
    {
        public ResourceAndLink(TResource resource, Link resourceLink)
        {
            Resource = resource ?? throw new ArgumentNullException(nameof(resource));
            ResourceLink = resourceLink ?? throw new ArgumentNullException(nameof(resourceLink));
        }

        public TResource Resource { get; }

        public Link ResourceLink { get; }
    }
}
