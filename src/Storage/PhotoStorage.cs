/*
 * Keeps photos in memory keyed by order GUID, capped at a configured count by dropping the oldest
 * first. On construction it loads photo files from the configured directory, deletes them, then
 * trims to the limit; on disposal it writes each held photo back as a file named by its GUID, with
 * the file creation time set to the photo's time so age ordering survives a restart. Missing or
 * duplicate orders raise BadHttpRequestException so the controller can answer 400.
 */
using Microsoft.AspNetCore.Http;

using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using PhotoService.resx;

namespace PhotoService.Storage
{
    public interface IPhotoStorage
    {
        byte[] GetPhoto(Guid orderGuid);

        void DeletePhoto(Guid orderGuid);

        void SavePhoto(Guid orderGuid, byte[] data);
    }
    public class PhotoStorage : SafeHandle, IPhotoStorage
    {
        private readonly ILogger<IPhotoStorage> _logger;
        private readonly int _maxPhotosCount;
        private readonly string _photosDir;

        private readonly ConcurrentDictionary<Guid, Photo> _photos = new();

        public PhotoStorage(ILogger<IPhotoStorage> logger, IConfiguration configuration) : base(IntPtr.Zero, true)
        {
            _logger = logger;
            // GetValue returns 0 when the key is absent, and a limit of 0 makes every save remove
            // the photo it just added.
            _maxPhotosCount = configuration.GetValue<int>("Section:Common:param:MaxPhotosCount:Value");
            _photosDir = configuration.GetValue<string>("Section:Common:param:PhotosUploadDirectory:Value");
            LoadPhotosFromDisk();
            RemoveOverlimitPhotos();
        }

        public byte[] GetPhoto(Guid orderGuid)
        {
            if (_photos.TryGetValue(orderGuid, out var photo))
            {
                _logger.LogInformation($"Photo for order {orderGuid} exist");
                return photo.Data;
            }
            else
            {
                throw new BadHttpRequestException($"Photo for order {orderGuid} does not exist");
            }
        }

        public void DeletePhoto(Guid orderGuid)
        {
            // Loops until the key is gone or this call removes it; an absent order returns without
            // error, unlike GetPhoto, which throws.
            while (_photos.ContainsKey(orderGuid))
            {
                if (_photos.TryRemove(orderGuid, out _))
                {
                    _logger.LogInformation($"Photo for order {orderGuid} removed from memory");
                    return;
                }
            }
        }

        public void SavePhoto(Guid orderGuid, byte[] data)
        {
            // TryAdd refuses an existing GUID, so a photo is never overwritten. The new photo
            // counts before trimming: with a limit of 3 and 3 stored, this add leaves 4 and the
            // loop removes the oldest, normally not the new one since its time is now.
            if (_photos.TryAdd(orderGuid, new Photo { Data = data, CreationTime = DateTime.Now }))
            {
                RemoveOverlimitPhotos();
                _logger.LogInformation($"Photo for order {orderGuid} added to memory");
            }
            else
            {
                throw new BadHttpRequestException($"Photo for order {orderGuid} already exist");
            }
        }

        private void RemoveOverlimitPhotos()
        {
            while (_photos.Count > _maxPhotosCount)
            {
                // MinBy scans every entry on each pass, so trimming costs one full scan per
                // removed photo.
                var oldestPhoto = _photos.MinBy(x => x.Value.CreationTime);
                _logger.LogWarning($"Photos count overlimit. Current count {_photos.Count}, limit {_maxPhotosCount}. Photo for order {oldestPhoto.Key} will be removed");

                DeletePhoto(oldestPhoto.Key);
            }
        }

        private void SavePhotosToDisk()
        {
            if (!Directory.Exists(_photosDir))
            {
                Directory.CreateDirectory(_photosDir);
            }

            foreach (var photo in _photos)
            {
                string fileName = $"{photo.Key}{Constants.PhotosFileExtension}";
                string path = Path.Combine(_photosDir, fileName);

                File.WriteAllBytes(path, photo.Value.Data);
                File.SetCreationTime(path, photo.Value.CreationTime);
                _logger.LogInformation($"Photo for order {photo.Key} saved to {_photosDir}");
            }
        }

        private void LoadPhotosFromDisk()
        {
            if (!Directory.Exists(_photosDir))
            {
                return;
            }

            // Files whose names do not parse as a GUID are skipped and left on disk; parsed ones
            // are deleted after loading, so they live only in memory until the next save.
            var files = Directory.GetFiles(_photosDir, "*" + Constants.PhotosFileExtension);
            foreach (var file in files)
            {
                var photoData = File.ReadAllBytes(file);
                var createDate = File.GetCreationTime(file);

                if (Guid.TryParse(Path.GetFileNameWithoutExtension(file), out var orderGuid))
                {
                    _photos[orderGuid] = new Photo { CreationTime = createDate, Data = photoData };
                    File.Delete(file);
                    _logger.LogInformation($"Photo for order {orderGuid} loaded from {_photosDir}");
                }
            }
        }

        protected override bool ReleaseHandle()
        {
            SavePhotosToDisk();
            return true;
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only an explicit dispose writes the photos out and clears memory; the finalizer
                // path skips this block.
                SavePhotosToDisk();
                _photos.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
