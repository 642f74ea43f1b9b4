/*
 * Checks the QuickScanSettings profile: its defaults, the Dirty flag, the copy constructor, the
 * mapping from DPI list index to dots per inch, and how getPath chooses a folder.
 */
using System;
using System.IO;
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
    
        [Fact]
        public void OnlyAChangedSavedSettingMakesTheProfileDirty()
        {
            var s = new QuickScanSettings();
            // Here, setting DPI to its current value and assigning Name, Source and ScanSelected
            // leave the profile clean, while Duplex and Printer set Dirty.
            s.DPI = QuickScanSettings.DPI_300;
            s.Name = "";
            s.Source = "Scanner";
            s.ScanSelected = true;
            Assert.False(s.Dirty);
            s.Duplex = true;
            Assert.True(s.Dirty);
            // Restoring the old value does not clear Dirty; only assigning false does.
            s.Duplex = false;
            Assert.True(s.Dirty);
            s.Dirty = false;
            s.Printer = "Office";
            Assert.True(s.Dirty);
        }

        [Fact]
        public void DuplicateCopiesTheSavedSettingsAndLeavesTheCopyClean()
        {
            var original = new QuickScanSettings { Name = "Receipts", DPI = QuickScanSettings.DPI_600, Color = QuickScanSettings.COLOR_BW, FileType = 1, FileExtension = QuickScanSettings.FILE_TIF, Rows = 2, Columns = 3, Path = "/scans", ImageName = "r", Source = "Scanner", Angle = 90, ScanSelected = true, ColorSizeOption = false };
            var copy = new QuickScanSettings(original);
            Assert.False(copy.Dirty);
            // The constants compare as numbers here: DPI_600 is 5, COLOR_BW is 3 and FILE_TIF is
            // 1.
            Assert.Equal(("Receipts", 5, 3, 1, 1, 2, 3, "/scans", "r", "Scanner", 90), (copy.Name, copy.DPI, copy.Color, copy.FileType, copy.FileExtension, copy.Rows, copy.Columns, copy.Path, copy.ImageName, copy.Source, copy.Angle));
            // ScanSelected was true in the original but is not carried into the copy.
            Assert.False(copy.ScanSelected);
            Assert.False(copy.ColorSizeOption);
        }

        [Fact]
        public void GetActualDpiTurnsTheListIndexIntoDotsPerInch()
        {
            var s = new QuickScanSettings();
            // Indexes 1 to 5 give 100, 150, 200, 300 and 600, and index 0 and index 6 also give
            // 300.
            int[] expected = { 300, 100, 150, 200, 300, 600, 300 };
            for (int index = 0; index < expected.Length; index++)
            {
                s.DPI = index;
                Assert.Equal(expected[index], s.GetActualDPI());
            }
        }

        [Fact]
        public void GetPathGivesThePathOrTheUsersDocumentsFolder()
        {
            var s = new QuickScanSettings { Path = "/scans" };
            string profile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string saved = Environment.GetEnvironmentVariable("USERPROFILE");
            // USERPROFILE is process-wide, so the old value is restored in finally.
            try
            {
                Assert.Equal("/scans", s.getPath());
                s.UsersDocumentDirectory = true;
                Environment.SetEnvironmentVariable("USERPROFILE", profile);
                // The flag alone is not enough: while profile\Documents does not exist, the plain
                // Path comes back.
                Assert.Equal("/scans", s.getPath());
                Directory.CreateDirectory(Path.Combine(profile, "Documents"));
                Assert.Equal(Path.Combine(profile, "Documents"), s.getPath());
                Environment.SetEnvironmentVariable("USERPROFILE", null);
                // With USERPROFILE unset, getPath returns Path again, and Path itself is not
                // rewritten.
                Assert.Equal("/scans", s.getPath());
                Assert.Equal("/scans", s.Path);
            }
            finally
            {
                Environment.SetEnvironmentVariable("USERPROFILE", saved);
            }
        }
    }
}
