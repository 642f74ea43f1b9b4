// Stand-in for the GdPicture 12 TWAIN members: a plain stand-in scanner, since a scanner is a
// device. Its one source feeds from a folder of image files named by the environment variable
// STANDIN_SCANNER_FEEDER; each file is scanned once, in name order, and turned into the pixel type
// and resolution last set. Capabilities are accepted and remembered; custom ones are unsupported.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace GdPicture12
{
    public partial class GdPictureImaging
    {
        public const string FeederVariable = "STANDIN_SCANNER_FEEDER";
        public const string SourceName = "Stand-in Feeder Scanner";
        private static readonly HashSet<string> Scanned = new HashSet<string>();
        private static readonly string[] ImageExtensions = { ".bmp", ".gif", ".jpeg", ".jpg", ".png", ".tif", ".tiff" };
        private static readonly TwainPaperSize[] PaperSizes = { TwainPaperSize.A4, TwainPaperSize.USLETTER, TwainPaperSize.USLEGAL };

        private TwainStatus _state = TwainStatus.TWAIN_SM_OPENED;
        private TwainPixelType _pixelType = TwainPixelType.TWPT_RGB;
        private int _resolution;
        private string _logPath;
        private readonly Dictionary<TwainCapabilities, double> _capabilities = new Dictionary<TwainCapabilities, double>
        {
            { TwainCapabilities.ICAP_PHYSICALWIDTH, 8.5 }
        };

        private void Log(string text)
        {
            if (_logPath != null) File.AppendAllText(_logPath, DateTime.Now.ToString("HH:mm:ss ") + text + Environment.NewLine);
        }

        private static string NextPage()
        {
            string folder = Environment.GetEnvironmentVariable(FeederVariable);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return null;
            lock (Scanned)
                return Directory.GetFiles(folder).Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                    .OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault(f => !Scanned.Contains(f));
        }

        /// <summary>
        /// One source is reported in this stub whatever is installed; GdPicture counts the sources
        /// that the TWAIN data source manager lists.
        /// </summary>
        public int TwainGetSourceCount(IntPtr parent) { return 1; }

        public string TwainGetSourceName(IntPtr parent, int index) { return index == 1 ? SourceName : string.Empty; }

        public string TwainGetSourceManufacturer(IntPtr parent, int index) { return index == 1 ? "Stand-in" : string.Empty; }

        public string TwainGetSourceFamily(IntPtr parent, int index) { return index == 1 ? "Folder feeder" : string.Empty; }

        public bool TwainOpenSource(IntPtr parent, string name)
        {
            if (name != SourceName) return false;
            _state = TwainStatus.TWAIN_SOURCE_OPEN;
            Log("open " + name);
            return true;
        }

        public bool TwainCloseSource()
        {
            _state = TwainStatus.TWAIN_SM_OPENED;
            Log("close");
            return true;
        }

        public TwainStatus TwainGetState() { return _state; }

        public bool TwainIsDeviceOnline() { return _state >= TwainStatus.TWAIN_SOURCE_OPEN; }

        public bool TwainIsFeederLoaded() { return TwainIsDeviceOnline() && NextPage() != null; }

        /// <summary>
        /// Scans the next page of the feeder; the state then says whether more pages wait.
        /// </summary>
        public int TwainAcquireToGdPictureImage(IntPtr parent)
        {
            string file = TwainIsDeviceOnline() ? NextPage() : null;
            if (file == null) return 0;
            lock (Scanned) Scanned.Add(file);
            Log("acquire " + file);
            using (var page = (Bitmap)Image.FromStream(new MemoryStream(File.ReadAllBytes(file))))
            {
                // A page whose file gives no resolution is read at 96 dpi.
                float pageX = page.HorizontalResolution > 0 ? page.HorizontalResolution : 96, pageY = page.VerticalResolution > 0 ? page.VerticalResolution : 96;
                float dpi = _resolution > 0 ? _resolution : pageX;
                int w = Math.Max(1, (int)Math.Round(page.Width * dpi / pageX));
                int h = Math.Max(1, (int)Math.Round(page.Height * dpi / pageY));
                using (var scaled = new Bitmap(w, h, PixelFormat.Format32bppArgb))
                {
                    using (Graphics g = Graphics.FromImage(scaled))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(page, new Rectangle(0, 0, w, h), 0, 0, page.Width, page.Height, GraphicsUnit.Pixel);
                    }
                    PixelFormat format = _pixelType == TwainPixelType.TWPT_BW ? PixelFormat.Format1bppIndexed
                        : _pixelType == TwainPixelType.TWPT_GRAY ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
                    _state = NextPage() != null ? TwainStatus.TWAIN_TRANSFER_READY : TwainStatus.TWAIN_SOURCE_OPEN;
                    return Add(Make(ReadArgb(scaled), w, h, format, dpi, dpi));
                }
            }
        }

        public bool TwainSetResolution(int dpi) { _resolution = dpi; return true; }

        public bool TwainSetPixelType(TwainPixelType pixelType) { _pixelType = pixelType; return true; }

        /// <summary>
        /// The depth is ignored in this stub, which returns true; GdPicture asks the source for
        /// that bit depth, while here the acquired depth follows only the pixel type last set.
        /// </summary>
        public bool TwainSetBitDepth(int depth) { return true; }

        public bool TwainSetPaperSize(TwainPaperSize size) { return size == TwainPaperSize.NONE || size == TwainPaperSize.MAXSIZE || PaperSizes.Contains(size); }

        public int TwainGetAvailablePaperSizeCount() { return PaperSizes.Length; }

        public TwainPaperSize TwainGetAvailablePaperSizeNo(int index) { return PaperSizes[index - 1]; }

        /// <summary>
        /// One-pass duplex: the feeder's files are taken as successive sides.
        /// </summary>
        public int TwainGetDuplexMode() { return 1; }

        /// <summary>
        /// Duplex is ignored in this stub, which always reports success; GdPicture sets the
        /// source's duplex capability.
        /// </summary>
        public bool TwainEnableDuplex(bool duplex) { return true; }

        /// <summary>
        /// The setting is ignored in this stub, which never shows a user interface; GdPicture shows
        /// the source's own interface during acquisition unless it is hidden.
        /// </summary>
        public bool TwainSetHideUI(bool hide) { return true; }

        public bool TwainIsAutoFeedAvailable() { return true; }

        /// <summary>
        /// The flag is ignored in this stub, whose feeder is always used; GdPicture sets the
        /// source's auto-feed capability.
        /// </summary>
        public bool TwainSetAutoFeed(bool autoFeed) { return true; }

        public bool TwainIsAutoScanAvailable() { return true; }

        public bool TwainSetAutoScan(bool autoScan) { return true; }

        public bool TwainSetAutoSize(bool autoSize) { return true; }

        public bool TwainSetAutoSourceClose(bool close) { return true; }

        public bool TwainSetIndicators(bool show) { return true; }

        public bool TwainIsAutomaticDeskewAvailable() { return false; }

        public bool TwainSetAutomaticDeskew(bool deskew) { return false; }

        public bool TwainIsAutomaticBorderDetectionAvailable() { return false; }

        public bool TwainSetAutomaticBorderDetection(bool detect) { return false; }

        public bool TwainIsAutoBrightnessAvailable() { return false; }

        public bool TwainSetAutoBrightness(bool auto) { return false; }

        public bool TwainIsAutomaticDiscardBlankPagesAvailable() { return false; }

        public bool TwainSetAutomaticDiscardBlankPages(bool discard) { return false; }

        public bool TwainIsAutomaticRotationAvailable() { return false; }

        private static bool IsCustom(TwainCapabilities cap) { return (int)cap >= 0x8000; }

        public bool TwainSetCapCurrentNumeric(TwainCapabilities cap, TwainItemTypes type, double value)
        {
            if (IsCustom(cap) || !TwainIsDeviceOnline()) return false;
            _capabilities[cap] = value;
            return true;
        }

        public bool TwainGetCapCurrentNumeric(TwainCapabilities cap, ref double value)
        {
            if (IsCustom(cap) || !_capabilities.ContainsKey(cap)) return false;
            value = _capabilities[cap];
            return true;
        }

        /// <summary>
        /// The stand-in has no settings of its own to show; it answers as a dialog closed with OK.
        /// </summary>
        public bool TwainShowSetupDialogSource(IntPtr parent) { return TwainIsDeviceOnline(); }

        public bool TwainSetDSMPath(string path) { return File.Exists(path); }

        public bool TwainLogStart(string path)
        {
            try
            {
                File.AppendAllText(path, DateTime.Now.ToString("HH:mm:ss ") + "log start" + Environment.NewLine);
                _logPath = path;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void TwainLogStop()
        {
            Log("log stop");
            _logPath = null;
        }
    }
}
