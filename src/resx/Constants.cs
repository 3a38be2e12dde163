/*
 * Holds configuration section names and the file extension given to stored photos.
 */
namespace PhotoService.resx
{
    internal static class Constants
    {
        public const string ConfigSection = "Section";
        public const string CamerasSettingsSectionName = "Cameras";
        public const string PhotosFileExtension = ".jpg";
    }
}
