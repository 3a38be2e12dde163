/*
 * Connects cameras to storage: taking a photo looks up the camera client by name, awaits its image
 * bytes and stores them under the order's GUID, while reading and deleting go straight to storage.
 * Photo pairs the bytes with their storage time, which drives oldest-first eviction.
 */
using PhotoService.CameraClients;
using PhotoService.Storage;

namespace PhotoService
{
    public interface IPhotoService
    {
        ValueTask TakePhoto(Guid orderGuid, string cameraName);

        byte[] GetPhoto(Guid orderGuid);

        void DeletePhoto(Guid orderGuid);
    }

    public class Photo
    {
        public byte[] Data { get; init; } = default!;
        public DateTime CreationTime { get; init; }
    }

    internal class PhotoService : IPhotoService
    {
        private readonly ICameraClientProvider _cameraClientProvider;
        private readonly IPhotoStorage _photoStorage;
        public PhotoService(ICameraClientProvider cameraClientProvider, IPhotoStorage photoStorage)
        {
            _cameraClientProvider = cameraClientProvider;
            _photoStorage = photoStorage;
        }

        public async ValueTask TakePhoto(Guid orderGuid, string cameraName)
        {
            var client = _cameraClientProvider.GetCameraClient(cameraName);
            byte[] data = await client.TakePhoto();
            // The camera is queried before storage checks for a duplicate order, so a second photo
            // for the same GUID still triggers a capture before the save throws.
            _photoStorage.SavePhoto(orderGuid, data);
        }
        public byte[] GetPhoto(Guid orderGuid)
        {
            return _photoStorage.GetPhoto(orderGuid);
        }

        public void DeletePhoto(Guid orderGuid)
        {
            _photoStorage.DeletePhoto(orderGuid);
        }
    }
}
