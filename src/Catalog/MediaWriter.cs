/*
 * Applies the plans built by the transformer to the product information system. For each item, new
 * resources are saved and linked to their entity, existing ones are saved again, and stale links
 * and resources are deleted. Staged files are copied from media storage into the system, and the
 * resource is pointed at the new file Id. The old file and the staged copy are then deleted.
 * Subclasses supply the link type used for new links.
 */
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Logging;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public abstract class MediaWriter<TEntryMediaDto, TEntity, TResource> :
        IWriter<TEntryMediaDto, ResourceEntryToSave<TEntity, TResource>>
        where TEntryMediaDto : IEntryMediaDto
        where TEntity : BaseEntity
        where TResource : BaseResource, new()
    {
        private readonly IinRiverManager _inRiverManager;
        private readonly IEntityWriter _entityWriter;
        private readonly IMediaStorage _mediaStorage;

        protected abstract LinkType EntityToResourceLinkType { get; }

        private readonly ILog _log;

        protected MediaWriter(
            IinRiverManager inRiverManager,
            IEntityWriter entityWriter,
            IMediaStorage mediaStorage,
            IStorefrontLoggerFactory storefrontLoggerFactory)
        {
            _inRiverManager = inRiverManager ?? throw new ArgumentNullException(nameof(inRiverManager));
            _entityWriter = entityWriter ?? throw new ArgumentNullException(nameof(entityWriter));
            _mediaStorage = mediaStorage ?? throw new ArgumentNullException(nameof(mediaStorage));

            if (storefrontLoggerFactory == null)
            {
                throw new ArgumentNullException(nameof(storefrontLoggerFactory));
            }
            _log = storefrontLoggerFactory.ProgressLog ?? throw new ArgumentNullException($"{nameof(storefrontLoggerFactory)}.{nameof(IStorefrontLoggerFactory.ProgressLog)}");
        }

        /// <summary>
        /// This method is lazy: an item is written only when the caller pulls it, and it is yielded
        /// after its write. A write that throws stops the sequence at that item.
        /// </summary>
        public IEnumerable<TransformedItem<TEntryMediaDto, ResourceEntryToSave<TEntity, TResource>>> Write(
            ImportContext context,
            IEnumerable<TransformedItem<TEntryMediaDto, ResourceEntryToSave<TEntity, TResource>>> transformedItems,
            IRuntimeProfilingItem profilingItem)
        {
            foreach (var transformedItem in transformedItems)
            {
                profilingItem.MonitorStep(() => WriteItem(transformedItem.Target));
                yield return transformedItem;
            }
        }

        private void WriteItem(ResourceEntryToSave<TEntity, TResource> item)
        {
            AddMedia(item.MediaToAdd, item.Entity.GetEntity());
            UpdateMedia(item.MediaToUpdate);
            RemoveMedia(item.MediaToRemove);
        }

        /// <summary>
        /// Each resource is uploaded and saved before its link is built. ToList forces all of these
        /// saves to finish before the links are sent in one AddLinks call.
        /// </summary>
        protected virtual void AddMedia(IList<ResourceAndFile<TResource>> mediaToAdd, Entity entity)
        {
            if (!mediaToAdd.Any())
            {
                return;
            }

            var links = mediaToAdd.Select(UploadResourceAndFile).Select(resource => CreateLink(entity, resource));
            _inRiverManager.DataService.AddLinks(links.ToList());
        }

        protected virtual void UpdateMedia(IEnumerable<ResourceAndFile<TResource>> mediaToUpdate)
        {
            foreach (var resourceAndFile in mediaToUpdate)
            {
                UploadResourceAndFile(resourceAndFile);
            }
        }

        protected virtual void RemoveMedia(IList<ResourceAndLink<TResource>> mediaToRemove)
        {
            // The links are deleted first, and then the resource entities they pointed to.
            var linkIdsToRemove = mediaToRemove.Select(x => x.ResourceLink.Id);
            _inRiverManager.DataService.DeleteLinks(linkIdsToRemove.ToList());

            foreach (var resourceAndLink in mediaToRemove)
            {
                // A delete that returns false is logged, and the loop goes on to the next
                // resource.
                if (!_inRiverManager.DataService.DeleteEntity(resourceAndLink.Resource.GetEntity().Id))
                {
                    _log.Error($"Resource with id {resourceAndLink.Resource.GetEntity().Id} could not be deleted");
                }
            }
        }

        protected virtual Link CreateLink(Entity entity, Entity resource)
        {
            return new Link { LinkType = EntityToResourceLinkType, Source = entity, Target = resource };
        }

        /// <summary>
        /// For media with file information, it remembers the old FileId, copies the staged file in,
        /// points the resource at the new file and deletes the staged copy. The resource is then
        /// saved. Only after the save is the old file deleted, so a save that throws leaves the old
        /// file in place. Without file information the resource is only saved.
        /// </summary>
        protected virtual Entity UploadResourceAndFile(ResourceAndFile<TResource> resourceAndFile)
        {
            int? deleteFileId = null;

            if (resourceAndFile.FileInformation != null)
            {
                deleteFileId = resourceAndFile.Resource.FileId;

                var fileId = UploadFile(resourceAndFile.FileInformation.Url, resourceAndFile.FileInformation.Name);
                resourceAndFile.Resource.FileId = fileId;

                _mediaStorage.DeleteMedia(resourceAndFile.FileInformation.Url);
            }

            var resource = _entityWriter.AddOrUpdate(resourceAndFile.Resource);

            if (deleteFileId != null)
            {
                _inRiverManager.UtilityService.DeleteFile(deleteFileId.Value);
            }

            return resource;
        }

        /// <summary>
        /// Reads the whole staged file into memory, because AddFile takes a byte array, and returns
        /// the new file's Id.
        /// </summary>
        protected virtual int UploadFile(string sourceFileUrl, string fileName)
        {
            using (var source = _mediaStorage.DownloadMedia(sourceFileUrl))
            {
                using (var ms = new MemoryStream())
                {
                    source.CopyTo(ms);
                    return _inRiverManager.UtilityService.AddFile(fileName, ms.ToArray());
                }
            }
        }
    }
}
