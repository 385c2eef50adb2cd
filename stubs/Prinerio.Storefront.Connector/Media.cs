/*
 * Stand-in for the storefront connector framework's catalogue services, with the defaults a
 * running host provides: code resolvers that use the record id as the code, a SHA-256 content
 * hasher, a downloader for local file paths and file:// URLs, and a media storage that stages
 * files in a folder.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Prinerio.Storefront.Connector.Common;

namespace Prinerio.Storefront.Connector.Catalog
{
    public interface IProductCodeResolver
    {
        string ResolveCode(string recordId);
    }

    public interface IVariationCodeResolver
    {
        string ResolveCode(string recordId);
    }

    public interface IProductKitCodeResolver
    {
        string ResolveCode(string recordId);
    }

    public class RecordIdCodeResolver : IProductCodeResolver, IVariationCodeResolver, IProductKitCodeResolver
    {
        public string ResolveCode(string recordId)
        {
            return recordId;
        }
    }

    public class FileInformation
    {
        public string Url { get; set; }
        public string Name { get; set; }
    }

    public interface IMediaStorage
    {
        FileInformation UploadMedia(MediaFile file);
        Stream DownloadMedia(string url);
        void DeleteMedia(string url);
    }

    /// <summary>
    /// Each upload becomes a new file in the folder; its path is the url.
    /// </summary>
    public class FolderMediaStorage : IMediaStorage
    {
        private readonly string _folder;

        public FolderMediaStorage(string folder)
        {
            _folder = Directory.CreateDirectory(folder).FullName;
        }

        public FileInformation UploadMedia(MediaFile file)
        {
            var path = Path.Combine(_folder, Guid.NewGuid().ToString("N") + Path.GetExtension(file.FileName));
            using (var source = file.GetStream())
            using (var target = File.Create(path))
            {
                source.CopyTo(target);
            }
            return new FileInformation { Url = path, Name = file.FileName };
        }

        public Stream DownloadMedia(string url)
        {
            return File.OpenRead(url);
        }

        public void DeleteMedia(string url)
        {
            File.Delete(url);
        }
    }
}

namespace Prinerio.Storefront.Connector.Common
{
    public interface IContentIdentifierHasher
    {
        string GenerateHash(Stream stream);
    }

    public class Sha256ContentIdentifierHasher : IContentIdentifierHasher
    {
        public string GenerateHash(Stream stream)
        {
            using (var sha256 = SHA256.Create())
            {
                return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }

    public interface IMediaDownloader
    {
        bool CanDownload(string url);
        MediaFile TryDownload(string url);
    }

    /// <summary>
    /// Takes absolute file:// URLs and paths; a relative path is read from the current folder.
    /// A missing file gives null.
    /// </summary>
    public class FileMediaDownloader : IMediaDownloader
    {
        public bool CanDownload(string url)
        {
            return !Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.IsFile;
        }

        public MediaFile TryDownload(string url)
        {
            var path = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.LocalPath : Path.GetFullPath(url);
            return File.Exists(path) ? new MediaFile(Path.GetFileName(path), File.ReadAllBytes(path)) : null;
        }
    }

    /// <summary>
    /// A downloaded file held in memory; every GetStream reads it from the start.
    /// </summary>
    public class MediaFile : IDisposable
    {
        private byte[] _content;

        public MediaFile(string fileName, byte[] content)
        {
            FileName = fileName;
            _content = content;
        }

        public string FileName { get; }

        public Stream GetStream()
        {
            return new MemoryStream(_content ?? throw new ObjectDisposedException(FileName), false);
        }

        public void Dispose()
        {
            _content = null;
        }
    }
}
