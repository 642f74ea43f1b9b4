using PritaTra;
using Xunit;

namespace Tests
{
    public class QuickScanSettingsTests
    {
        [Fact]
        public void NewProfileHasItsDefaultsAndIsClean()
        {
            var s = new QuickScanSettings();
            Assert.Equal(2, s.FileType);
            Assert.Equal(QuickScanSettings.DPI_300, s.DPI);
            Assert.Equal(QuickScanSettings.COLOR_COLOR, s.Color);
            Assert.Equal("", s.Path);
            Assert.Equal(QuickScanSettings.UPLOAD_FACE_IMAGE_YES, s.UploadFaceImage);
            Assert.False(s.Dirty);
        }
    }
}
