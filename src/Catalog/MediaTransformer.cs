/*
 * Turns media DTOs into a plan for each entity of the resources to add, update and remove.
 * Transform splits the DTOs into chunks. For each chunk it bulk-loads the entities by code, then
 * every resource they link to, and compares each DTO against its own entity's linked resources.
 * Each media URL is downloaded, given a content identifier and matched to a resource by file name.
 * New or changed files are uploaded to media storage, and unchanged ones are passed on without a
 * file. Subclasses supply the entity type, the link type and how a DTO becomes an entity code.
 */
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Naming;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using inRiver.Remoting.Objects;
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public abstract class MediaTransformer<TEntryMediaDto, TEntity, TResource> : ITransformer<TEntryMediaDto, ResourceEntryToSave<TEntity, TResource>>
        where TEntryMediaDto : IEntryMediaDto
        where TEntity : BaseEntity, new()
        where TResource : BaseResource, new()
    {
        private readonly IPmcConfiguration _pmcConfiguration;
        private readonly IFieldNameResolver _fieldNameResolver;
        private readonly IPipelineSettings _pipelineSettings;
        private readonly IEntityMapper _entityMapper;
        private readonly IContentIdentifierHasher _contentIdentifierHasher;
        private readonly IEnumerable<IMediaDownloader> _mediaDownloaders;
        private readonly IMediaStorage _mediaStorage;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly IEntityLoader _entityLoader;
        private readonly ILog _log;

        /// <summary>
        /// Its unique field name decides which field must hold the code that ResolveCode returns
        /// when entities are loaded.
        /// </summary>
        protected abstract EntityType EntityType { get; }
        /// <summary>
        /// Only outbound links of this type count as the entity's media, and links are compared by
        /// type Id.
        /// </summary>
        protected abstract LinkType EntityToResourceLinkType { get; }

        /// <summary>
        /// Returns the value of the entity's unique field for a DTO. It keys the loaded-entity
        /// dictionary, so a code with no match makes the DTO be skipped with a warning.
        /// </summary>
        protected abstract string ResolveCode(TEntryMediaDto entryMediaDto);

        /// <summary>
        /// Both fields are set on each Transform call and read later, while the lazy result is
        /// enumerated. A second Transform call before the first result is fully read changes the
        /// profiling item and language that the first result uses.
        /// </summary>
        private IRuntimeProfilingItem _profilingItem;
        private CultureInfo _currentLanguage;

        protected MediaTransformer(
            IPmcConfiguration pmcConfiguration,
            IFieldNameResolver fieldNameResolver,
            IPipelineSettings pipelineSettings,
            IEntityMapper entityMapper,
            IContentIdentifierHasher contentIdentifierHasher,
            IEnumerable<IMediaDownloader> mediaDownloaders,
            IMediaStorage mediaStorage,
            IStorefrontLoggerFactory storefrontLoggerFactory,
            ILogMessageBuilder logMessageBuilder,
            IEntityLoader entityLoader)
        {
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
            _fieldNameResolver = fieldNameResolver ?? throw new ArgumentNullException(nameof(fieldNameResolver));
            _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
            _entityMapper = entityMapper ?? throw new ArgumentNullException(nameof(entityMapper));
            _contentIdentifierHasher = contentIdentifierHasher ?? throw new ArgumentNullException(nameof(contentIdentifierHasher));
            _mediaDownloaders = mediaDownloaders ?? throw new ArgumentNullException(nameof(mediaDownloaders));
            _mediaStorage = mediaStorage ?? throw new ArgumentNullException(nameof(mediaStorage));
            _logMessageBuilder = logMessageBuilder ?? throw new ArgumentNullException(nameof(logMessageBuilder));
            _entityLoader = entityLoader ?? throw new ArgumentNullException(nameof(entityLoader));

            if (storefrontLoggerFactory == null)
            {
                throw new ArgumentNullException(nameof(storefrontLoggerFactory));
            }
            _log = storefrontLoggerFactory.ProgressLog ?? throw new ArgumentNullException($"{nameof(storefrontLoggerFactory)}.{nameof(IStorefrontLoggerFactory.ProgressLog)}");
        }

        /// <summary>
        /// Zero or less falls back to the pipeline's paging size. For example, 0 with a pipeline
        /// size of 100 gives chunks of 100 DTOs.
        /// </summary>
        protected virtual int PagingSize { get; set; }

        public IEnumerable<TransformedItem<TEntryMediaDto, ResourceEntryToSave<TEntity, TResource>>> Transform(
            ImportContext context,
            IEnumerable<TEntryMediaDto> items,
            IRuntimeProfilingItem profilingItem)
        {
            _profilingItem = profilingItem;
            _currentLanguage = CultureInfo.GetCultureInfo(context.Language);

            var pagingSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;

            // Nothing is loaded at this point. Chunks are processed only as the caller enumerates,
            // and each chunk's two loads serve only that chunk's DTOs.
            return items.ToChunks(pagingSize).SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<TEntryMediaDto, ResourceEntryToSave<TEntity, TResource>>> TransformChunk(IReadOnlyCollection<TEntryMediaDto> chunk)
        {
            var entityUniqueFieldName = _fieldNameResolver.GetUniqueFieldNameForEntityType(EntityType);

            // Performance optimization: Cache dictionary
            var existingEntities = _profilingItem.Monitor(() =>
            {
                return _entityLoader.LoadEntities(chunk.Select(ResolveCode), entityUniqueFieldName, LoadLevel.DataAndLinks)
                    .ToDictionary(x => x.Key, x => _entityMapper.Map<TEntity>(x.Value, _currentLanguage));
            });

            // This lazy query runs inside the second monitored load. It yields the Ids of every
            // resource linked by the media link type from any entity in the chunk.
            var existingResourceIds = existingEntities.SelectMany(x => x.Value.GetEntity().OutboundLinks)
                .Where(x => x.LinkType.Id == EntityToResourceLinkType.Id)
                .Select(x => x.Target.Id);

            // Performance optimization: Cache dictionary
            var existingResources = _profilingItem.Monitor(() =>
            {
                return _entityLoader.LoadEntities(existingResourceIds, LoadLevel.DataAndLinks)
                    .ToDictionary(x => x.Key, x => _entityMapper.Map<TResource>(x.Value, _currentLanguage));
            });

            // DTOs whose entity is missing yield null and are dropped here. Each remaining DTO is
            // timed as one step.
            return chunk
                .Select(entryMediaDto => _profilingItem.MonitorStep(() => TransformResource(entryMediaDto, existingResources, existingEntities)))
                .Where(x => x != null);
        }

        private TransformedItem<TEntryMediaDto, ResourceEntryToSave<TEntity, TResource>> TransformResource(
            TEntryMediaDto entryMediaDto,
            IDictionary<int, TResource> existingResources,
            IDictionary<string, TEntity> existingEntities)
        {
            var code = ResolveCode(entryMediaDto);

            var existingEntity = existingEntities.GetValueOrDefault(code);

            if (existingEntity == null)
            {
                _log.Warn($"Missing entity {typeof(TEntity)} with id {entryMediaDto.RecordId}");
                return null;
            }

            // Both queries are lazy and are evaluated again on each use. mappedResources narrows
            // the chunk's resources to those linked from this entity.
            var resourceLinks = existingEntity.GetEntity().OutboundLinks.Where(x => x.LinkType.Id.Equals(EntityToResourceLinkType.Id));
            var mappedResources = existingResources.Where(x => resourceLinks.Select(link => link.Target.Id).Contains(x.Key)).Select(x => x.Value);

            // Media with no file name, or that could not be downloaded, give null and are dropped.
            // Such media are neither added nor updated.
            var resourcesAndFiles = entryMediaDto.Media
                .Select(mediaDto =>
                {
                    // A resource is matched by file name only, which is the last segment of the
                    // URL path. A URL ending in /img/shoe.jpg matches the linked resource whose
                    // Filename is shoe.jpg, whatever folder it came from.
                    var existingResource = mappedResources.FirstOrDefault(x => x.Filename == Path.GetFileName(mediaDto.Url));
                    return TryTransformResource(mediaDto, existingResource);
                })
                .Where(x => x != null)
                .ToList();

            // A partial DTO only adds and updates. A full DTO removes every linked resource whose
            // FileId is not among the FileIds of the processed media and whose file name no media
            // of the DTO names, so a resource whose download failed is kept.
            var mediaToRemove = entryMediaDto.IsPartial
                ? new List<ResourceAndLink<TResource>>()
                : mappedResources
                    .Where(x => !resourcesAndFiles.Select(y => y.Resource.FileId).Contains(x.FileId))
                    .Where(x => !entryMediaDto.Media.Any(mediaDto => Path.GetFileName(mediaDto.Url) == x.Filename))
                    .Select(resource =>
                    {
                        // Single needs exactly one link of the media type from this entity to the
                        // resource. None or several would throw.
                        var resourceLink = resourceLinks.Single(y => y.Target.Id == resource.GetEntity().Id);
                        return new ResourceAndLink<TResource>(resource, resourceLink);
                    })
                    .ToList();

            // A FileId of null or 0 marks a resource with no stored file yet, which the writer
            // uploads and links to the entity. All other resources, changed or not, are saved
            // again by the writer.
            var mediaToAdd = resourcesAndFiles.Where(x => x.Resource.FileId == null || x.Resource.FileId == 0).ToList();
            var mediaToUpdate = resourcesAndFiles.Where(x => x.Resource.FileId != null && x.Resource.FileId != 0).ToList();

            var result = new ResourceEntryToSave<TEntity, TResource>(
                existingEntity,
                mediaToAdd,
                mediaToUpdate,
                mediaToRemove);

            return new TransformedItem<TEntryMediaDto, ResourceEntryToSave<TEntity, TResource>>(entryMediaDto, result);
        }

        /// <summary>
        /// Returns null when the URL has no file name, no downloader accepts the URL, or the
        /// download fails.
        /// </summary>
        private ResourceAndFile<TResource> TryTransformResource(IMediaDto mediaDto, TResource existingResource)
        {
            var fileName = Path.GetFileName(mediaDto.Url);
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            // The first downloader whose CanDownload accepts the URL is used, so the order of the
            // injected downloaders matters.
            var downloader = _mediaDownloaders.FirstOrDefault(x => x.CanDownload(mediaDto.Url));
            var downloadedFile = downloader?.TryDownload(mediaDto.Url);
            if (downloadedFile == null)
            {
                return null;
            }

            // The downloaded file is disposed after hashing and upload, and also on the early
            // return for unchanged content.
            using (downloadedFile)
            {
                var contentIdentifier = GetContentIdentifier(mediaDto, downloadedFile);

                if (existingResource != null)
                {
                    // The same identifier plus a stored file means nothing changed: the resource
                    // comes back with no file information and no upload happens. The same
                    // identifier without a FileId still leads to an upload.
                    if (existingResource.ContentIdentifier == contentIdentifier && existingResource.FileId != null && existingResource.FileId != 0)
                    {
                        return new ResourceAndFile<TResource>(existingResource, null);
                    }
                }
                else
                {
                    // No linked resource has this file name, so a new entity of the configured
                    // resource type is created and mapped in the current language.
                    existingResource = _entityMapper.Map<TResource>(Entity.CreateEntity(_pmcConfiguration.ResourceEntityType), _currentLanguage);
                }

                // FileId is not set here. The returned file information tells the writer to copy
                // this upload across and set FileId.
                var fileInformation = _mediaStorage.UploadMedia(downloadedFile);
                existingResource.ContentIdentifier = contentIdentifier;
                existingResource.Filename = fileName;
                // The MIME type follows from the file name's extension, for example image/jpeg for
                // shoe.jpg.
                existingResource.MimeType = MimeMapping.GetMimeMapping(fileName);
                return new ResourceAndFile<TResource>(existingResource, fileInformation);
            }
        }

        /// <summary>
        /// A non-empty identifier supplied with the media wins, and the file is not read. Otherwise
        /// the identifier is a hash of the file's stream, which is disposed after hashing.
        /// </summary>
        private string GetContentIdentifier(IMediaDto mediaDto, MediaFile downloadedFile)
        {
            if (!string.IsNullOrEmpty(mediaDto.ContentIdentifier))
            {
                return mediaDto.ContentIdentifier;
            }

            using (Stream stream = downloadedFile.GetStream())
            {
                return _contentIdentifierHasher.GenerateHash(stream);
            }
        }
    }
}
