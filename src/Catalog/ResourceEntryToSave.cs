/*
 * Carries one entity together with the media resource changes to apply to it: files to add, files
 * to update, and links to remove.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ResourceEntryToSave<TEntity, TResource>
        where TEntity : BaseEntity
        where TResource : BaseResource
    {
        /// <summary>
        /// Stores the four arguments as given, with no null checks, so any of them may be null when
        /// read.
        /// </summary>
        public ResourceEntryToSave(TEntity entity,
                                              IList<ResourceAndFile<TResource>> mediaToAdd,
                                              IList<ResourceAndFile<TResource>> mediaToUpdate,
                                              IList<ResourceAndLink<TResource>> mediaToRemove)
        {
            Entity = entity;
            MediaToAdd = mediaToAdd;
            MediaToUpdate = mediaToUpdate;
            MediaToRemove = mediaToRemove;
        }

        public TEntity Entity { get; }
        public IList<ResourceAndFile<TResource>> MediaToAdd { get; }
        public IList<ResourceAndFile<TResource>> MediaToUpdate { get; }
        public IList<ResourceAndLink<TResource>> MediaToRemove { get; }
    }
}
