/*
 * Contract for a camera that returns one photo's bytes per call.
 */
namespace PhotoService.CameraClients
{
    public interface ICameraClient
    {
        ValueTask<byte[]> TakePhoto();
    }
}
