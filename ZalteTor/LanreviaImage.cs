using System.Drawing.Imaging;
using System.IO;
using GdPicture12;

namespace ZalteTor
{
    /// <summary>
    /// One scanned page. Kept in memory, or, with cacheToDisk, in a temporary file while it is
    /// cleared: ClearImage writes the page with its changes to that file and frees the memory, and
    /// GetImage reads it back. ClearImage never loses the page; DeleteImage frees both.
    /// </summary>
    public class LanreviaImage
    {
        private readonly GdPictureImaging _imaging;
        private int _image;
        private bool _cacheToDisk;
        private string _cacheFile;

        public LanreviaImage(GdPictureImaging imaging)
        {
            _imaging = imaging;
        }

        public void CreateImage(int img, bool cacheToDisk)
        {
            _image = img;
            _cacheToDisk = cacheToDisk;
            if (cacheToDisk)
            {
                _cacheFile = Path.GetTempFileName();
                ClearImage();
            }
        }

        public int GetImage()
        {
            if (_image == 0 && _cacheFile != null)
                _image = _imaging.CreateGdPictureImageFromFile(_cacheFile);
            return _image;
        }

        public void ClearImage()
        {
            if (!_cacheToDisk || _image == 0)
                return;
            _imaging.GetBitmapFromGdPictureImage(_image).Save(_cacheFile, ImageFormat.Bmp);
            _imaging.ReleaseGdPictureImage(_image);
            _image = 0;
        }

        public void DeleteImage()
        {
            if (_image != 0)
                _imaging.ReleaseGdPictureImage(_image);
            _image = 0;
            if (_cacheFile != null)
                File.Delete(_cacheFile);
            _cacheFile = null;
        }
    }
}
