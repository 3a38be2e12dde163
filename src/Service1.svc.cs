/*
 * Returns every JPEG in a fixed folder as a base64-encoded 100×100 JPEG thumbnail, and can turn an
 * image into a readable in-memory stream. The constructor binds the folder that GetImages scans.
 * GetImages loads each file, shrinks it through CreateThumbnail, re-encodes it as JPEG in memory
 * and stores the base64 text in an array that is rebuilt on every call.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace PhotoService
{
    public class Service1 : IService1
    {
        private Image imgThumb = null;
        private string[] ImageBase64Strings;
        private int thumbWidth = 100;
        private int thumbHeight = 100;
        private static int ImageCounts;
        #region get images
        private static string[] base64Value;
        DirectoryInfo di;
        private static Image.GetThumbnailImageAbort thumbnailAbort;
        /// <summary>
        /// Sets the folder that GetImages reads from; GetFiles throws here if that folder does not
        /// exist.
        /// </summary>
        private Service1()
        {
               di = new DirectoryInfo(@"D:\ImageFolder");
              ImageCounts = di.GetFiles("*.jpg", SearchOption.TopDirectoryOnly).Length;
            base64Value = new string[ImageCounts];

        }

        public string[] GetImages()
        {
            try
            {
                int i = 0;
              
                // The folder is rescanned on every call, so files added after construction are
                // included.
                FileInfo[] files = di.GetFiles("*.jpg", SearchOption.TopDirectoryOnly);
                // The array is sized from the files found now, with one slot per JPEG, filled in
                // file order.
                ImageBase64Strings = new string[files.Length];
                foreach (var file in files)
                {
                    using (Image img = Image.FromFile(file.FullName))
                    {
                        // Each thumbnail is disposed at the end of its iteration, so afterwards
                        // imgThumb refers to an image that has already been disposed.
                        using (imgThumb = CreateThumbnail(img, thumbWidth, thumbHeight))
                        using (MemoryStream mStream = new MemoryStream())
                        {
                            imgThumb.Save(mStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                            // ToArray copies the whole buffer whatever the stream position is, so
                            // no rewind is needed before it.
                            byte[] imageBytes = mStream.ToArray();
                            ImageBase64Strings[i] = Convert.ToBase64String(imageBytes);
                            i++;
                        }
                    }
                    
                }
                return ImageBase64Strings;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        private Image CreateThumbnail(Image image, int thumbWidth, int thumbHeight)
        {
            Image myThumbnail;
            try
            {
              
                // Scales to exactly the requested size and ignores the aspect ratio, so a 400×200
                // photo becomes a distorted 100×100 square. The abort callback always returns
                // false, so scaling never stops early.
                myThumbnail = image.GetThumbnailImage(thumbWidth, thumbHeight, () => false, IntPtr.Zero);
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return myThumbnail;
        }
        #endregion

        #region image to stream
        public System.IO.Stream ToStream(Image image, System.Drawing.Imaging.ImageFormat format)
        {
            try
            {
                MemoryStream stream = new MemoryStream();
                image.Save(stream, format);
                // Save leaves the position at the end, so without this rewind the caller would
                // read nothing. The caller owns the returned stream and must dispose it.
                stream.Position = 0;
                return stream;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
