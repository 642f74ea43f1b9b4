/*
 * Drives a TWAIN scanner through GdPicture's imaging object: a source is opened by name,
 * DoScanSettings pushes the QuickScanSettings onto the driver, and Scan acquires pages into
 * m_oCurrentImages while the driver still has transfers pending. In auto mode StartScan runs a
 * BackgroundWorker that only posts a tick each second, and the ProgressChanged handler runs
 * TimeCheck on the UI thread; TimeCheck rescans and uses timestamps and flags, through
 * IsReadyToSave, to decide when a batch is finished and raises FinalizeImagesCallback. The caller
 * then calls PostScanImageProcessing, which applies software deskew, crop and correction where the
 * driver did not, saves under names from CalculateSceneFileName, prints or copies, can decode 2D
 * barcodes and faces, and empties the image list. m_oQuickSettings must be set, through
 * OpenSource(settings), CurrentSetting or SetCurrentSetting, before Scan, TimeCheck or
 * post-processing run. m_sCurrentSource records the open source so OpenSource can skip a reopen.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GdPicture12;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PritaTra;
using ZalteTor;
using System.Drawing;
using System.ComponentModel;
using LanreviaLogHandler;
using System.Drawing.Imaging;
using System.Reflection;

namespace PrinoDex
{
    public class PrinoDex
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Posts the once-a-second idle ticks in auto mode; its three handlers are wired in the
        /// constructor, and StopAutoScanning and TimeCheck cancel it.
        /// </summary>
        BackgroundWorker m_backgroundWorker = null;
        /// <summary>
        /// Window handle passed to every TWAIN call that takes a parent; it stays IntPtr.Zero until
        /// SetParentWindow is called.
        /// </summary>
        IntPtr m_iDisplayContext;
        /// <summary>
        /// Set true when Scan stores a page and cleared by UpdateReadyToSave and by a full reopen
        /// in OpenSource. While it is false, Scan stops as soon as the feeder is empty, and
        /// IsReadyToSave treats the batch as ready.
        /// </summary>
        bool m_bScanSucceeded;
        bool m_bAutoScan;
        string m_sCurrentSource;
        string m_sManufacturer;
        string m_sFamilyName;
        public GdPictureImaging Imaging = new GdPictureImaging();
        /// <summary>
        /// Bit mask of SCANNER_ERR_* flags for settings the driver refused, rebuilt by each
        /// DoScanSettings call; for example a refused resolution and a refused duplex give 0x1 |
        /// 0x4 = 5.
        /// </summary>
        int m_iErrors;
        bool m_bLogging;
        string m_sLastError;
        /// <summary>
        /// Both flags are set by DoScanSettings when the driver does the work itself, and
        /// PostScanImageProcessing then skips the matching software pass.
        /// </summary>
        bool m_bProductSupportsAutomaticBorderDetection;
        bool m_bProductSupportsAutomaticDeskew;
        /// <summary>
        /// Set by backgroundWorker_DoWork as it leaves its loop; StopAutoScanning waits on it for
        /// up to ten seconds after requesting cancellation.
        /// </summary>
        AutoResetEvent m_autoResetEvent = new AutoResetEvent(false);
        ZalteTor.ZalteTor m_ImageProcessing = new ZalteTor.ZalteTor();
        /// <summary>
        /// Pages of the current batch in acquisition order; ClearImages deletes each one and
        /// empties the list, and PostScanImageProcessing always ends by doing so.
        /// </summary>
        List<LanreviaImage> m_oCurrentImages = new List<LanreviaImage>();

        QuickScanSettings m_oQuickSettings = null;
        /// <summary>
        /// Idle interval in seconds: TimeCheck does nothing until more than m_iScanTime * 1000 ms
        /// have passed since m_dtLastDropOut. The constructor sets 8, and ScanEvery exposes it.
        /// </summary>
        int m_iScanTime = -1;
        /// <summary>
        /// Value DoWork sends as the progress number: 1 means waiting and makes ProgressChanged
        /// call TimeCheck, while 3 is set during TimeCheck so DoWork stops posting ticks that would
        /// queue up behind a long scan.
        /// </summary>
        int m_iBWOperation = 0;
        /// <summary>
        /// Set by TimeCheck when the timed completion window runs out, and cleared by
        /// UpdateReadyToSave after a finalize; IsReadyToSave returns it whenever the layout rules
        /// say the batch should keep waiting.
        /// </summary>
        bool m_bModified = false;
        /// <summary>
        /// Set by the second look in TimeCheck after twice the idle interval, which forces
        /// UpdateReadyToSave to run; cleared again inside it.
        /// </summary>
        bool m_bReadyToSave = false;
        /// <summary>
        /// When true, the next TimeCheck pass closes the source, reopens it with CurrentSetting and
        /// clears the flag.
        /// </summary>
        bool m_bResume = false;
        /// <summary>
        /// Marks that the worker was cancelled because Scan failed, so RunWorkerCompleted knows to
        /// raise FinishScanCallback; StartScan clears it outside AS4L mode.
        /// </summary>
        bool m_bResumedScanOnClose = false;

        /// <summary>
        /// Only m_dtLastExternalWriteForApp gets an initializer here; m_dtLastDropOut stays at
        /// DateTime.MinValue until StartScan or UpdateReadyToSave stamps it.
        /// </summary>
        DateTime m_dtLastDropOut, m_dtLastExternalWriteForApp = DateTime.Now;
        const int c_Deskew = 5;
        /// <summary>
        /// The two blank-page codes are read and written by ProductNameWarrantsIt and
        /// ApplyBlankPageRemoval, the fallback DoScanSettings uses when the driver does not offer
        /// the standard discard-blank-pages capability.
        /// </summary>
        private const GdPicture12.TwainCapabilities CAP_CUSTOM_BLANK_PAGE_DETECTION = (GdPicture12.TwainCapabilities)0x8064;
        private const GdPicture12.TwainCapabilities CAP_CUSTOM_BLANK_PAGE_REMOVAL = (GdPicture12.TwainCapabilities)0x806F;
        private const GdPicture12.TwainCapabilities CAP_CUSTOM_8070 = (GdPicture12.TwainCapabilities)0x8070;
        private const GdPicture12.TwainCapabilities CAP_CUSTOM_8071 = (GdPicture12.TwainCapabilities)0x8071;
        bool m_bAS4LMode;
        bool m_bCacheToDisk;
        bool m_bDoubledPageDetectedInFeeder;
        bool m_bCompletedDueToImageDetect;
        /// <summary>
        /// Each flag is a separate bit so that several refused settings can be combined in Errors;
        /// SCANNER_ERR_NONE (0) means every setting checked was accepted.
        /// </summary>
        public const int SCANNER_ERR_NONE = 0x0;
        public const int SCANNER_ERR_DPI = 0x1;
        public const int SCANNER_ERR_EOP = 0x2;
        public const int SCANNER_ERR_DUPLEX = 0x4;
        public const int SCANNER_ERR_AUTO_FEED = 0x8;
        public const int SCANNER_ERR_AUTO_SCAN = 0x10;
        public const int SCANNER_ERR_PAPER_SIZE = 0x20;
        public const int SCANNER_ERR_COLOR = 0x40;
        public const int SCANNER_ERR_BIT_DEPTH = 0x80;

        int m_iColorBitDepthSetting = 8;
        /// <summary>
        /// Seconds of silence, counted from m_dtLastExternalWriteForApp, after which TimeCheck sets
        /// m_bModified in image-detect mode; the constructor sets 8 and SetAutoDetectDocument
        /// replaces it.
        /// </summary>
        int m_iCompleteScanCount;
        /// <summary>
        /// -1 means the completion timer is stopped; UpdateReadyToSave sets 0 to start it in
        /// image-detect mode, and TimeCheck only refreshes it while it is 0 or more.
        /// </summary>
        double m_dblStripTotal = -1; //scan kept track of with timing

        /// <summary>
        /// Written by FindBarcode when ZXing returns no result; DecodeSingleImage treats it the
        /// same as an empty payload.
        /// </summary>
        private const string NO_BARCODE = "NO BARCODE";

        /// <summary>
        /// Raised from UpdateReadyToSave with bInvoke true, and with bDoneScanning true only when
        /// AutoScan is off.
        /// </summary>
        public delegate void FinalizeImagesDelegate(bool bInvoke, bool bDoneScanning);
        public delegate void FinishScanDelegate();

        /// <summary>
        /// Starts the TWAIN log at a fixed path when logging is on, uses a data source manager
        /// library next to this assembly if one exists, and wires the BackgroundWorker. The idle
        /// interval and the completion window both start at 8 seconds.
        /// </summary>
        public PrinoDex(bool logging, string pathToDSM = "", bool as4lMode = false)
        {
            m_bAS4LMode = as4lMode;
            GdPicture12.LicenseManager oLicenseManager = new GdPicture12.LicenseManager();
            bool bRegistered = oLicenseManager.RegisterKEY("YOUR_GDPICTURE_LICENSE_KEY");
            m_iDisplayContext = IntPtr.Zero;
            m_sCurrentSource = "";
            m_bLogging = logging;
            m_bProductSupportsAutomaticBorderDetection = false;
            m_bProductSupportsAutomaticDeskew = false;
            m_bCacheToDisk = false;
            if (m_bLogging)
            {
                Imaging.TwainLogStart("C:\\Temp\\TwainLog.txt");
            }

            // The DSM path is taken from the directory of the executing assembly and is only
            // handed to GdPicture when the file is actually there; otherwise the library's own
            // setting is left alone.
            string sDsmPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "TWAINDSM.dll");
            if (System.IO.File.Exists(sDsmPath))
            {
                Imaging.TwainSetDSMPath(sDsmPath);
            }
            m_bResume = false;
            m_iScanTime = 8;
            m_bDoubledPageDetectedInFeeder = false;

            // Progress reporting and cancellation must both be enabled: DoWork reports the ticks,
            // and StopAutoScanning and TimeCheck call CancelAsync.
            m_backgroundWorker = new BackgroundWorker();
            m_backgroundWorker.WorkerReportsProgress = true;
            m_backgroundWorker.WorkerSupportsCancellation = true;
            m_backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            m_backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
            m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            m_iCompleteScanCount = 8;
            m_bCompletedDueToImageDetect = false;
        }

        public event FinalizeImagesDelegate FinalizeImagesCallback;
        public event FinishScanDelegate FinishScanCallback;

        /// <summary>
        /// AddToVisualImages passes this flag to each new image, so it only affects pages acquired
        /// after the call.
        /// </summary>
        public void SetCacheToDisk(bool cache)
        {
            m_bCacheToDisk = cache;
        }
        /// <summary>
        /// Passing false only clears the flag and does not stop a running log; Deinitialize stops
        /// the log, and only while the flag is true.
        /// </summary>
        public void SetLogging(bool logging, string path)
        {
            m_bLogging = logging;
            if (m_bLogging)
            {
                Imaging.TwainLogStart(path);
            }
        }
        /// <summary>
        /// Values other than 8 or 24 are ignored and the previous depth is kept.
        /// </summary>
        public void SetColorBitDepth(int depth)
        {
            if (depth == 8 || depth == 24)
                m_iColorBitDepthSetting = depth;
        }
        /// <summary>
        /// Chooses in StartScan (in AS4L mode) between one synchronous Scan and the worker loop,
        /// and picks bDoneScanning for FinalizeImagesCallback; RunWorkerCompleted resets it to
        /// false.
        /// </summary>
        public bool AutoScan
        {
            get { return m_bAutoScan; }
            set { m_bAutoScan = value; }
        }
        public bool ScanSucceeded
        {
            get { return m_bScanSucceeded; }
            set { m_bScanSucceeded = value; }
        }
        /// <summary>
        /// Holds the SCANNER_ERR_* bits collected by the most recent DoScanSettings call.
        /// </summary>
        public int Errors
        {
            get { return m_iErrors; }
            set { m_iErrors = value; }
        }
        public string LastError
        {
            get { return m_sLastError; }
            set { m_sLastError = value; }
        }
        public QuickScanSettings CurrentSetting
        {
            get { return m_oQuickSettings; }
            set { m_oQuickSettings = value; }
        }

        /// <summary>
        /// When set, the next TimeCheck pass that gets past the idle interval closes and reopens
        /// the source with CurrentSetting, then clears it.
        /// </summary>
        public bool Resume
        {
            get { return m_bResume; }
            set { m_bResume = value; }
        }
        /// <summary>
        /// Empty whenever no source has been opened through OpenSource; SelectSource does not
        /// change it.
        /// </summary>
        public string CurrentSource
        {
            get
            {
                return m_sCurrentSource;
            }
        }

        public void SetCurrentSetting(QuickScanSettings setting)
        {
            m_oQuickSettings = setting;
        }

        /// <summary>
        /// Auto detect documents in the feeder - with blank page detection capability
        /// </summary>
        /// <param name="autoFinish"></param>
        /// <param name="t"></param>
        public void SetAutoDetectDocument(bool autoFinish, int t)
        {
            // With autoFinish true, TimeCheck ends a batch once t seconds pass without a new page;
            // for example with t = 8, a page that arrived 10 seconds ago makes TimeCheck set
            // m_bModified.
            m_bCompletedDueToImageDetect = autoFinish;
            m_iCompleteScanCount = t;
        }

        /// <summary>
        /// Set the parent window for any dialogs
        /// </summary>
        /// <param name="form"></param>
        public void SetParentWindow(Form form)
        {
            m_iDisplayContext = form.Handle;
        }

        /// <summary>
        /// Get scanner source names
        /// </summary>
        /// <param name="sources"></param>
        /// <returns></returns>
        public bool GetSources(List<string> sources)
        {
            // TWAIN source numbers run from 1 to the count, so the loop is 1-based; the list is
            // cleared first and the method always reports success.
            int iSourceCount = Imaging.TwainGetSourceCount(m_iDisplayContext);
            sources.Clear();
            for (int i = 1; i <= iSourceCount; i++)
            {
                string sSourceName = Imaging.TwainGetSourceName(m_iDisplayContext, i);
                sources.Add(sSourceName);
            }
            return true;
        }

        /// <summary>
        /// Get source information based on source number
        /// This was needed for v 12.0, that requires important API calls to be made with the source name
        /// </summary>
        /// <param name="source"></param>
        public void GetSourceInfo(string source)
        {
            // Finds the first source whose name matches exactly (case-sensitive) and keeps its
            // manufacturer and family; when no name matches, the values from an earlier call stay.
            int iSourceCount = Imaging.TwainGetSourceCount(m_iDisplayContext);
            for (int i = 1; i <= iSourceCount; i++)
            {
                string sSourceName = Imaging.TwainGetSourceName(m_iDisplayContext, i);
                if (sSourceName == source)
                {
                    m_sManufacturer = Imaging.TwainGetSourceManufacturer(m_iDisplayContext, i);
                    m_sFamilyName = Imaging.TwainGetSourceFamily(m_iDisplayContext, i);
                    break;
                }
            }
        }

        public string GetSourceManufacturer(string source)
        {
            // Returns an empty string when no source name matches exactly.
            string sManufacturer = String.Empty;
            int iSourceCount = Imaging.TwainGetSourceCount(m_iDisplayContext);
            for (int i = 1; i <= iSourceCount; i++)
            {
                string sSourceName = Imaging.TwainGetSourceName(m_iDisplayContext, i);
                if (sSourceName == source)
                {
                    sManufacturer = Imaging.TwainGetSourceManufacturer(m_iDisplayContext, i);
                    break;
                }
            }
            return sManufacturer;
        }

        public bool Initialize(List<string> sources)
        {
            return true;
        }

        /// <summary>
        /// select the scanner to be used
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool SelectSource(string name)
        {
            // Unlike OpenSource, this neither records the name in m_sCurrentSource nor checks that
            // the device is online; any exception becomes LastError text and a false result.
            m_sLastError = "";
            try
            {
                GetSourceInfo(name);

                return Imaging.TwainOpenSource(m_iDisplayContext, name);
            }
            catch (Exception oe)
            {
                SetLastError(oe.ToString());
                return false;
            }
        }

        public bool Deinitialize()
        {
            // Stops the TWAIN log, then releases every held page through ClearImages.
            if (m_bLogging)
                Imaging.TwainLogStop();
            ClearImages();
            return true;
        }

        public void ClearImages()
        {
            // Null entries are skipped, and the list is emptied even if some entries were null.
            for (int i = 0; i < m_oCurrentImages.Count; ++i)
            {
                LanreviaImage oImage = m_oCurrentImages[i];
                if (oImage != null)
                {
                    oImage.DeleteImage();
                }
            }
            m_oCurrentImages.Clear();
        }

        /// <summary>
        /// Only acts when OpenSource recorded a source. The name is cleared before
        /// TwainCloseSource, so if the close throws, the exception is logged, false is returned and
        /// the source is still treated as closed.
        /// </summary>
        public bool CloseSource()
        {
            try
            {
                if (m_sCurrentSource.Length > 0)
                {
                    m_sCurrentSource = "";

                    GdPicture12.TwainStatus twainState = Imaging.TwainGetState();
                    Imaging.TwainCloseSource();

                    //you can check twainState here
                }
            }
            catch (Exception oe)
            {
                LanreviaLogHandler.LogHandler.LogError(oe);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Add exceptions here for scanners we need to avoid here as appropriate
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public bool SearchablePDFSupported(string source)
        {
            List<string> exceptions = new List<string>();
            exceptions.Add("Kodak i1130");
            exceptions.Add("Kodak i1180");
            exceptions.Add("Kodak i275");
            exceptions.Add("Kodak i2600");
            exceptions.Add("Kodak i3250");
            exceptions.Add("Kodak i3400");
            exceptions.Add("Kodak i3450");
            exceptions.Add("Kodak i4600");
            exceptions.Add("Kodak i4650");

            for (int i = 0; i < exceptions.Count; ++i)
            {
                if (String.Equals(source, exceptions[i],StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            if (String.Equals(source, "Canon 5000-1Fi", StringComparison.CurrentCultureIgnoreCase))
            {
                GdPicture12.TwainStatus twainState = Imaging.TwainGetState();
                if (twainState >= GdPicture12.TwainStatus.TWAIN_SOURCE_OPEN)
                {
                    bool bRetVal = Imaging.TwainSetCapCurrentNumeric(GdPicture12.TwainCapabilities.ICAP_UNITS, GdPicture12.TwainItemTypes.TWTY_UINT16, 0);
                    if (bRetVal)
                    {
                        double capValue = 0;
                        bRetVal = Imaging.TwainGetCapCurrentNumeric(GdPicture12.TwainCapabilities.ICAP_PHYSICALWIDTH, ref capValue);
                        return (bRetVal && (capValue > 8));
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only adds bits and never clears them; DoScanSettings resets m_iErrors before the first
        /// check.
        /// </summary>
        private void CheckForSpecialHandlingNeeds(bool bAccepted, int errorFlag)
        {
            if (!bAccepted)
                m_iErrors |= errorFlag;
        }

        /// <summary>
        /// Runs from Scan before the first page of each call. It resets the driver-feature flags
        /// and the error mask, turns auto feed and auto scan off when offered, then sets
        /// resolution, pixel type, bit depth, paper size, duplex, deskew, border detection,
        /// brightness and blank-page handling. Each refused setting that is checked sets its
        /// SCANNER_ERR bit.
        /// </summary>
        private void DoScanSettings(QuickScanSettings setting)
        {
            m_bProductSupportsAutomaticBorderDetection =
            m_bProductSupportsAutomaticDeskew = false;
            m_iErrors = 0;
            Imaging.TwainSetHideUI(!setting.ShowUI);
            bool available = Imaging.TwainIsAutoFeedAvailable();
            if (available)
            {
                // Only a refused auto-feed change is recorded; a refused auto-scan change below is
                // not checked.
                bool autoFeedSet = Imaging.TwainSetAutoFeed(false);
                CheckForSpecialHandlingNeeds(autoFeedSet, SCANNER_ERR_AUTO_FEED);
            }
            available = Imaging.TwainIsAutoScanAvailable();
            if (available)
            {
                Imaging.TwainSetAutoScan(false);
            }
            int dpi = setting.GetActualDPI();
            bool ok = Imaging.TwainSetResolution(dpi);
            if (!ok)
                CheckForSpecialHandlingNeeds(ok, SCANNER_ERR_DPI);
            // A Color value outside these three cases leaves pixel type and bit depth as the
            // driver has them.
            switch (setting.Color)
            {
                case QuickScanSettings.COLOR_BW:
                    ok = Imaging.TwainSetPixelType(GdPicture12.TwainPixelType.TWPT_BW);
                    CheckForSpecialHandlingNeeds(ok, SCANNER_ERR_COLOR);
                    ok = Imaging.TwainSetBitDepth(1);
                    CheckForSpecialHandlingNeeds(ok, SCANNER_ERR_BIT_DEPTH);
                    break;
                case QuickScanSettings.COLOR_GRAYSCALE:
                    ok = Imaging.TwainSetPixelType(GdPicture12.TwainPixelType.TWPT_GRAY);
                    CheckForSpecialHandlingNeeds(ok, SCANNER_ERR_COLOR);
                    ok = Imaging.TwainSetBitDepth(8);
                    CheckForSpecialHandlingNeeds(ok, SCANNER_ERR_BIT_DEPTH);
                    break;
                case QuickScanSettings.COLOR_COLOR:
                    ok = Imaging.TwainSetPixelType(GdPicture12.TwainPixelType.TWPT_RGB);
                    if (!ok)
                        CheckForSpecialHandlingNeeds(ok, SCANNER_ERR_COLOR);
                    // Color first asks for depth 8 and falls back to 24; SCANNER_ERR_BIT_DEPTH is
                    // set only when both are refused.
                    ok = Imaging.TwainSetBitDepth(8);
                    if (!ok)
                        {
                            ok = Imaging.TwainSetBitDepth(24);
                        }
                    CheckForSpecialHandlingNeeds(ok, SCANNER_ERR_BIT_DEPTH);
                    break;
            }
            // SetPaperSize also turns the driver's auto-size off first, except for LAYOUT_NONE,
            // which turns it back on.
            bool setPaperSize = SetPaperSize(setting);
            CheckForSpecialHandlingNeeds(setPaperSize, SCANNER_ERR_PAPER_SIZE);
            ok = Imaging.TwainEnableDuplex(setting.Duplex);
            if (!ok)
                CheckForSpecialHandlingNeeds(ok, SCANNER_ERR_DUPLEX);
            //Deskew images option
            ok = Imaging.TwainIsAutomaticDeskewAvailable();
            // The driver deskews only when it offers the feature and the setting asks for it;
            // otherwise the flag stays false and PostScanImageProcessing deskews in software if
            // Deskew is set.
            if (ok && setting.Deskew)
            {
                m_bProductSupportsAutomaticDeskew = true;
                Imaging.TwainSetAutomaticDeskew(true);
            }
            // Automatic Border Detection
            ok = Imaging.TwainIsAutomaticBorderDetectionAvailable();
            // Border detection is switched on whenever the driver offers it, whatever AutoCrop
            // says; the flag then makes PostScanImageProcessing skip its software crop.
            if (ok)
            {
                m_bProductSupportsAutomaticBorderDetection = true;
                Imaging.TwainSetAutomaticBorderDetection(true);
            }
            // Enable automatic brightness
            ok = Imaging.TwainIsAutoBrightnessAvailable();
            if (ok)
            {
                Imaging.TwainSetAutoBrightness(true);
            }

            // The standard discard-blank-pages capability is preferred; the custom capability
            // route is used only for sources on the DriverSupportsSetCapCurrentNumeric list whose
            // driver also answers a read of the custom code.
            if (HasBlankPageRemoval())
            {
                Imaging.TwainSetAutomaticDiscardBlankPages(setting.BlankPageRemoval);
            }
            else
            {
                if (DriverSupportsSetCapCurrentNumeric() && ProductNameWarrantsIt())
                    ApplyBlankPageRemoval(setting.BlankPageRemoval);
            }
        }



        private void SetLastError(string text)
        {
            m_sLastError = text;
        }

        /// <summary>
        /// Each FileExtension type maps to the ZalteTor save format of the same name. For the manual
        /// type, the format comes from the dialog.
        /// </summary>
        private string CalculateSceneFileName(QuickScanSettings setting, int iCurPage, ref int format)
        {
            string fileName = "";

            // iCurPage is -1 for single-file saves, so the per-page and fixed patterns add no page
            // suffix; the batch pattern ignores it. For the prompted case a cancelled dialog
            // returns an empty name, and an unlisted extension leaves format as the caller passed
            // it.
            switch (setting.FileType)
            {
                case QuickScanSettings.FILE_ASCENDING: //batch one file per scan command
                    fileName = CalculateSceneFileBatch(setting);
                    break;
                case QuickScanSettings.FILE_DATE: //batch one file per page
                    fileName = CalculateSceneFilePerPage(setting, iCurPage);
                    break;
                case QuickScanSettings.FILE_FIXED: //no batch
                    fileName = CalculateSceneFileNoBatch(setting, iCurPage);
                    break;
                case QuickScanSettings.FILE_PROMPTED: //manual
                    SetSaveAsByManual(ref fileName, ref format);
                    break;
            }
            if (setting.FileType != QuickScanSettings.FILE_PROMPTED)
            {
                switch (setting.FileExtension)
                {
                    case QuickScanSettings.FILE_JPG:
                        format = ZalteTor.ZalteTor.FILE_JPG;
                        break;
                    case QuickScanSettings.FILE_TIF:
                        format = ZalteTor.ZalteTor.FILE_TIF;
                        break;
                    case QuickScanSettings.FILE_PDF:
                        format = ZalteTor.ZalteTor.FILE_PDF;
                        break;
                    case QuickScanSettings.FILE_SEARCHABLE_PDF:
                        format = ZalteTor.ZalteTor.FILE_SEARCHABLE_PDF;
                        break;
                }
            }

            return fileName;
        }

        /// <summary>
        /// Lists files in the output folder whose names contain ImageName, reads the digits between
        /// ImageName and the extension, and returns a name one above the highest. For example
        /// "C:\out\scan7.pdf" with ImageName "scan" gives sNoExt "C:\out\scan7", iNameStart 7 and
        /// iDigits 12 - (7 + 4) = 1, so 7 is read and "scan8" is returned. Since iLastNumber starts
        /// at 1, an empty folder yields "scan2".
        /// </summary>
        private string CalculateSceneFileBatch(QuickScanSettings setting)
        {
            m_sLastError = "";
            string sPattern = "*" + setting.ImageName + "*";
            string[] files = Directory.GetFiles(setting.getPath(), sPattern);
            int iLastNumber = 1;
            for (int i = 0; i < files.Length; ++i)
            {
                int iExtStart = files[i].LastIndexOf(".");
                if (iExtStart > 0)
                {
                    string sNoExt = files[i].Substring(0, iExtStart);
                    int iNameStart = files[i].LastIndexOf(setting.ImageName);
                    if (iNameStart >= 0)
                    {
                        int iDigits = sNoExt.Length - (iNameStart + setting.ImageName.Length);
                        // A tail that is not a number throws in Convert.ToInt32; the text goes to
                        // LastError and the loop moves on to the next file.
                        try
                        {
                            string sNumber = sNoExt.Substring(sNoExt.Length - iDigits, iDigits);
                            sNumber = sNumber.Trim();
                            int iNumber = Convert.ToInt32(sNumber);
                            if (iNumber >= 0 && iNumber > iLastNumber)
                                iLastNumber = iNumber;
                        }
                        catch (Exception oe)
                        {
                            SetLastError(oe.ToString());
                        }
                    }
                }
            }
            iLastNumber++;
            string sPath = setting.getPath() + "\\" + setting.ImageName + iLastNumber.ToString() + "." + GetFileExt(setting);
            return sPath;
        }

        /// <summary>
        /// Searchable and plain PDF share "pdf", TIFF uses the four-letter "tiff", and any other
        /// FileExtension gives an empty string, leaving the name ending in a bare dot.
        /// </summary>
        private string GetFileExt(QuickScanSettings setting)
        {
            string sExt = "";
            // save exportable multipage files
            switch (setting.FileExtension)
            {
                case QuickScanSettings.FILE_JPG:
                    sExt = "jpg";
                    break;
                case QuickScanSettings.FILE_SEARCHABLE_PDF:
                    sExt = "pdf";
                    break;
                case QuickScanSettings.FILE_PDF:
                    sExt = "pdf";
                    break;
                case QuickScanSettings.FILE_TIF:
                    sExt = "tiff";
                    break;
            }
            return sExt;
        }

        /// <summary>
        /// Adds a timestamp in the pattern "_MM_dd_yyHHmmss" after ImageName, then "_" and the page
        /// number when iCurPage is above 0. Pages saved within the same second differ only by that
        /// suffix.
        /// </summary>
        private string CalculateSceneFilePerPage(QuickScanSettings setting, int iCurPage)
        {
            string sPath = setting.getPath() + "\\" + setting.ImageName;

            string curTimeString = DateTime.Now.ToString("_MM_dd_yyHHmmss");
            sPath += curTimeString;
            if (iCurPage > 0)
                sPath = sPath + "_" + iCurPage.ToString();
            sPath = sPath + ".";
            sPath += GetFileExt(setting);
            return sPath;
        }


        /// <summary>
        /// The name depends only on ImageName, the page number and the extension, so the same page
        /// number always maps to the same path.
        /// </summary>
        private string CalculateSceneFileNoBatch(QuickScanSettings setting, int iCurPage)
        {
            string sPath = setting.getPath() + "\\" + setting.ImageName;

            if (iCurPage > 0)
                sPath = sPath + "_" + iCurPage.ToString();
            sPath = sPath + ".";
            sPath += GetFileExt(setting);
            return sPath;
        }

        /// <summary>
        /// Two fixed entries come first, then one entry per driver-reported size that matches a
        /// case below; other sizes are skipped, and a size reported twice is added twice. The
        /// display text is as written here, while SetPaperSize maps by layout ID only.
        /// </summary>
        public List<PaperSizeInfo> getPaperSizes()
        {
            List<PaperSizeInfo> paperSizes = new List<PaperSizeInfo>();
            int count = Imaging.TwainGetAvailablePaperSizeCount();
            paperSizes.Add(new PaperSizeInfo(QuickScanSettings.LAYOUT_NONE, "Legal"));
            paperSizes.Add(new PaperSizeInfo(QuickScanSettings.LAYOUT_MAXSIZE, "Letter"));
            for (int i = 1; i <= count; ++i)
            {
                TwainPaperSize paperSize = Imaging.TwainGetAvailablePaperSizeNo(i);
                switch (paperSize)
                {
                    case TwainPaperSize.A4:
                        paperSizes.Add(new PaperSizeInfo(QuickScanSettings.LAYOUT_A4, "A4 Letter"));
                        break;
                    case TwainPaperSize.A5:
                        paperSizes.Add(new PaperSizeInfo(QuickScanSettings.LAYOUT_A5, "B5 Letter"));
                        break;
                    case TwainPaperSize.A6:
                        paperSizes.Add(new PaperSizeInfo(QuickScanSettings.LAYOUT_A6, "Executive"));
                        break;
                    case TwainPaperSize.ISOB5:
                        paperSizes.Add(new PaperSizeInfo(QuickScanSettings.LAYOUT_ISOB5, "U.S. Letter"));
                        break;
                    case TwainPaperSize.BUSINESSCARD:
                        paperSizes.Add(new PaperSizeInfo(QuickScanSettings.LAYOUT_BUS_CARD, "A6 Postcard"));
                        break;
                    case TwainPaperSize.USSTATEMENT:
                        paperSizes.Add(new PaperSizeInfo(QuickScanSettings.LAYOUT_STATEMENT, "Business Card"));
                        break;
                    case TwainPaperSize.USEXECUTIVE:
                        paperSizes.Add(new PaperSizeInfo(QuickScanSettings.LAYOUT_EXECUTIVE, "Custom"));
                        break;
                    case TwainPaperSize.USLEGAL:
                        paperSizes.Add(new PaperSizeInfo(QuickScanSettings.LAYOUT_LEGAL, "B0"));
                        break;
                    case TwainPaperSize.USLETTER:
                        paperSizes.Add(new PaperSizeInfo(QuickScanSettings.LAYOUT_LETTER, "B1"));
                        break;
                }
            }
            return paperSizes;
        }

        /// <summary>
        /// Set the paper size. We set framing off here. Framing will be performed in post scan image processing
        /// </summary>
        /// <param name="oQuickSettings"></param>
        /// <returns>success</returns>
        private bool SetPaperSize(QuickScanSettings oQuickSettings)
        {
            bool retVal = false;
            SetAutoSize(false); //YOU MUST TURN OFF AUTOSIZE.
            switch (oQuickSettings.Layout)
            {
                case QuickScanSettings.LAYOUT_A4: //A4 Letter :
                    retVal = Imaging.TwainSetPaperSize(TwainPaperSize.A4); break;
                case QuickScanSettings.LAYOUT_A5: //B5 Letter :
                    retVal = Imaging.TwainSetPaperSize(TwainPaperSize.A5); break;
                case QuickScanSettings.LAYOUT_A6: //Executive :
                    retVal = Imaging.TwainSetPaperSize(TwainPaperSize.A6); break;
                case QuickScanSettings.LAYOUT_ISOB5: //U.S. Letter :
                    retVal = Imaging.TwainSetPaperSize(TwainPaperSize.ISOB5); break;
                case QuickScanSettings.LAYOUT_BUS_CARD: //A6 Postcard :
                    retVal = Imaging.TwainSetPaperSize(TwainPaperSize.BUSINESSCARD); break;
                case QuickScanSettings.LAYOUT_EXECUTIVE: //Custom :
                    retVal = Imaging.TwainSetPaperSize(TwainPaperSize.USEXECUTIVE); break;
                case QuickScanSettings.LAYOUT_LEGAL: //B0 :
                    retVal = Imaging.TwainSetPaperSize(TwainPaperSize.USLEGAL); break;
                case QuickScanSettings.LAYOUT_LETTER: //B1 :
                    retVal = Imaging.TwainSetPaperSize(TwainPaperSize.USLETTER); break;
                case QuickScanSettings.LAYOUT_STATEMENT: //Business Card :
                    retVal = Imaging.TwainSetPaperSize(TwainPaperSize.USSTATEMENT); break;
                case QuickScanSettings.LAYOUT_MAXSIZE: //Letter
                    retVal = Imaging.TwainSetPaperSize(TwainPaperSize.MAXSIZE);
                    if (!retVal)
                    {
                        retVal = Imaging.TwainSetPaperSize(TwainPaperSize.NONE);
                    }
                    break;
                case QuickScanSettings.LAYOUT_NONE: //Legal
                    retVal = SetAutoSize(true);
                    if (!retVal)
                    {
                        retVal = Imaging.TwainSetPaperSize(TwainPaperSize.NONE);
                    }
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Opening the source is a side effect that remains after the call; the result is true only
        /// when the open succeeds and the device then reports online.
        /// </summary>
        public bool isScannerConnected(string source)
        {
            bool success = OpenSource(source);
            if (success)
            {
                success = Imaging.TwainIsDeviceOnline();
            }
            return success;
        }

        /// <summary>
        /// Driver probe; any exception is logged and reported as false, the same as "not
        /// available".
        /// </summary>
        public bool HasAutoRotate()
        {
            bool bHasAutoRotate = false;
            try
            {
                bHasAutoRotate = Imaging.TwainIsAutomaticRotationAvailable();
            }
            catch (Exception exception)
            {
                LogHandler.LogError(exception);
            }
            return bHasAutoRotate;
        }

        public bool HasBlankPageRemoval()
        {
            bool bHasBlankRemoval = false;
            try
            {
                bHasBlankRemoval = Imaging.TwainIsAutomaticDiscardBlankPagesAvailable();
            }
            catch (Exception exception)
            {
                LogHandler.LogError(exception);
            }
            return bHasBlankRemoval;
        }

        /// <summary>
        /// True only when a source is open and its name matches a listed model case-insensitively;
        /// with no open source, m_sCurrentSource is empty and the answer is false.
        /// </summary>
        private bool DriverSupportsSetCapCurrentNumeric()
        {
            bool productNameSupportsIt = false;
            if (m_sCurrentSource.Length > 0)
            {
                List<string> exceptions = new List<string>();
                exceptions.Add("Epson DS-310");
                exceptions.Add("Kodak i1130");
                exceptions.Add("Kodak i3450");
                exceptions.Add("Kodak i275");
                exceptions.Add("Kodak i2600");
                exceptions.Add("Kodak i4600");
                exceptions.Add("Kodak i4650");
                for (int i = 0; i < exceptions.Count; ++i)
                {
                    if (String.Equals(m_sCurrentSource, exceptions[i], StringComparison.CurrentCultureIgnoreCase))
                    {
                        productNameSupportsIt = true;
                        break;
                    }
                }
            }
            return productNameSupportsIt;
        }

        /// <summary>
        /// True when the driver answers a read of the custom blank-page detection code; the value
        /// read is ignored, and only the success of the read counts.
        /// </summary>
        private bool ProductNameWarrantsIt()
        {
            bool retVal = false;
            try
            {
                double capValue = 0;
                bool bRetVal = Imaging.TwainGetCapCurrentNumeric(CAP_CUSTOM_BLANK_PAGE_DETECTION, ref capValue);
                if (!bRetVal) return false;
                retVal = true;
            }
            catch (Exception oe)
            {
                LanreviaLogHandler.LogHandler.LogError(oe);
            }

            return retVal;
        }

        private void ApplyBlankPageRemoval(bool blankPageRemovalSetting)
        {
            try
            {
                bool bRetVal = Imaging.TwainSetCapCurrentNumeric(CAP_CUSTOM_BLANK_PAGE_DETECTION, GdPicture12.TwainItemTypes.TWTY_BOOL, Convert.ToDouble(true));
                if (!bRetVal) return;
                Imaging.TwainSetCapCurrentNumeric(CAP_CUSTOM_BLANK_PAGE_REMOVAL, GdPicture12.TwainItemTypes.TWTY_BOOL, Convert.ToDouble(blankPageRemovalSetting));
            }
            catch (Exception oe)
            {
                LanreviaLogHandler.LogHandler.LogError(oe);
            }
        }

        /// <summary>
        /// Reads the duplex mode of whichever source is open; per the existing note, any value
        /// above 0 counts as duplex, and errors are logged and treated as no duplex.
        /// </summary>
        public bool isScannerDuplex()
        {
            try
            {
                int duplexMode = Imaging.TwainGetDuplexMode();
                if (duplexMode > 0) // one pass or two pass duplex
                    return true;
            }
            catch (Exception oe)
            {
                LanreviaLogHandler.LogHandler.LogError(oe);
            }
            return false;
        }

        /// <summary>
        /// CloseSource clears m_sCurrentSource first, so OpenSource always does a full reopen here
        /// rather than taking its same-name shortcut; the result of that open is not checked before
        /// the duplex mode is read.
        /// </summary>
        public bool isScannerDuplex(string source)
        {
            try
            {
                CloseSource();
                OpenSource(source);
                int duplexMode = Imaging.TwainGetDuplexMode();
                if (duplexMode > 0) // one pass or two pass duplex
                    return true;
            }
            catch (Exception oe)
            {
                LanreviaLogHandler.LogHandler.LogError(oe);
            }
            return false;
        }

        /// <summary>
        /// Tries the standard auto-size capability first; if refused, it uses the custom code
        /// 0xBC01, but only when the driver answers a read of that code, writing val as 1 or 0.
        /// </summary>
        private bool SetAutoSize(bool val)
        {
            bool retVal = Imaging.TwainSetAutoSize(val);
            if (!retVal)
            {
                double capValue = 0;
                retVal = Imaging.TwainGetCapCurrentNumeric((GdPicture12.TwainCapabilities)0xBC01, ref capValue);
                if (retVal)
                {
                    retVal = Imaging.TwainSetCapCurrentNumeric((GdPicture12.TwainCapabilities)0xBC01, GdPicture12.TwainItemTypes.TWTY_BOOL, Convert.ToDouble(val));
                }
            }
            return retVal;
        }

        public int GetCurrentImageCount()
        {
            return m_oCurrentImages.Count;
        }


        /// <summary>
        /// Prints only when AutoPrint is set and copies to the clipboard only when CopyToClipboard
        /// is set; the result is true when every step that ran succeeded. PostScanImageProcessing
        /// does not use the result.
        /// </summary>
        private bool ProcessImage(int img, int DPI, bool bShowPrintDialog, bool bPrintFit, string fileName)
        {
            bool retVal = true;
            bool printFlag = true;
            if (m_oQuickSettings.AutoPrint)
            {
                printFlag = m_ImageProcessing.Print(img, m_oQuickSettings.Printer, DPI, bShowPrintDialog, bPrintFit, fileName);
            }
            if (m_oQuickSettings.CopyToClipboard)
                retVal = m_ImageProcessing.CopyToClipboard(img);
            return retVal && printFlag;
        }


        /// <summary>
        /// Processes every page first, then saves by one of three paths: a single image, a
        /// rows-and-columns compilation, or per-page files versus one multi-page file. The pages'
        /// ID information then goes into dicScannedDLInfo under the saved file's name. The current
        /// images are always cleared at the end.
        /// </summary>
        public bool PostScanImageProcessing(List<string> filenames, int compression, int maxDeskewAngle, ref Dictionary<string, ScannedDL> dicScannedDLInfo, bool bShowPrintDialog = false, bool bPrintFit = false, bool text = false)
        {

            bool success = true;

            string filename = "";
            string fn = "";
            int format = ZalteTor.ZalteTor.FILE_JPG;


            // Software deskew and crop run only when the setting asks for them and the driver did
            // not take them on in DoScanSettings. Each page is fetched with GetImage before use
            // and handed back with ClearImage afterwards, here and in every save below.
            for (int i = 0; i < m_oCurrentImages.Count; ++i)
            {
                int img = m_oCurrentImages[i].GetImage();

                if (m_oQuickSettings.Deskew && !m_bProductSupportsAutomaticDeskew)
                {
                    m_ImageProcessing.Deskew(img, maxDeskewAngle, c_Deskew);
                }

                if (m_oQuickSettings.AutoCrop && !m_bProductSupportsAutomaticBorderDetection)
                {
                    m_ImageProcessing.AutoCrop(img, 75, 1); //lots of room to play with number here. have played with what seems to be the best from experience
                }
                if (m_oQuickSettings.AutoCorrect)
                {
                    m_ImageProcessing.AutoCorrect(img);
                }
                m_oCurrentImages[i].ClearImage();
            }
            
            
            //sending a file to alternate processes only supports single img/page saving to file for now which is why there is this complicated first condidtion
            //to break from the logic. Also cannot save as searchable pdf due to the method of doing so
            if (m_oCurrentImages.Count == 1 && m_oQuickSettings.FileExtension != QuickScanSettings.FILE_SEARCHABLE_PDF)
            {
                filename = CalculateSceneFileName(m_oQuickSettings, -1, ref format);
                filenames.Add(filename);
                int img = m_oCurrentImages[0].GetImage();
                if (!m_ImageProcessing.Save(img, filename, format, 90))
                    success = false;
                if (text) fn = filename;
                ProcessImage(img, m_oQuickSettings.GetActualDPI(), bShowPrintDialog, bPrintFit, fn);
                m_oCurrentImages[0].ClearImage();
            }
            else //multiple images for this save method
            {
                // Receives the handle of the assembled grid image from AssembleImages; it stays 0
                // on the other paths, and a non-zero handle is released after saving.
                int compilation = 0;
                // A Rows x Columns grid is assembled into one image only for PAGE_SINGLE layouts
                // with UseRowsCols set, and never for searchable PDF.
                if (m_oQuickSettings.PageLayout == QuickScanSettings.PAGE_SINGLE && m_oQuickSettings.UseRowsCols && m_oQuickSettings.FileExtension != QuickScanSettings.FILE_SEARCHABLE_PDF)
                {
                    filename = CalculateSceneFileName(m_oQuickSettings, -1, ref format);
                    filenames.Add(filename);
                    m_ImageProcessing.AssembleImages(m_oCurrentImages, m_oQuickSettings.Rows, m_oQuickSettings.Columns, ref compilation);
                    if (!m_ImageProcessing.Save(compilation, filename, format, compression))
                        success = false;
                    if (text) fn = filename;
                    ProcessImage(compilation, m_oQuickSettings.GetActualDPI(), bShowPrintDialog, bPrintFit, fn);
                }
                else
                {
                    // Searchable output, and PDF outside layout 0, go into one multi-page file.
                    // Every other case writes one file per page.
                    if (!((m_oQuickSettings.FileExtension == QuickScanSettings.FILE_SEARCHABLE_PDF) ||
                          (m_oQuickSettings.FileExtension == QuickScanSettings.FILE_PDF && m_oQuickSettings.PageLayout != QuickScanSettings.PAGE_SINGLE)))
                    {

                        for (int i = 0; i < m_oCurrentImages.Count; ++i)
                        {
                            filename = CalculateSceneFileName(m_oQuickSettings, i + 1, ref format);
                            filenames.Add(filename);
                            int img = m_oCurrentImages[i].GetImage();
                            if (!m_ImageProcessing.Save(img, filename, format, 90))
                                success = false;
                            if (text) fn = filename;
                            ProcessImage(img, m_oQuickSettings.GetActualDPI(), bShowPrintDialog, bPrintFit, fn);
                            m_oCurrentImages[i].ClearImage();
                        }
                    }
                    else
                    {
                        //create file case has to go here as we are processing text on the entire file - batch processing is ok for text extraction from non-searchable PDF files
                        filename = CalculateSceneFileName(m_oQuickSettings, -1, ref format);
                        filenames.Add(filename);

                        // The multi-page savers take the whole page list, and their result
                        // replaces success rather than being combined with it.
                        if (m_oQuickSettings.FileExtension != QuickScanSettings.FILE_SEARCHABLE_PDF)
                            success = m_ImageProcessing.SaveMultiPagePDF(m_oCurrentImages, filename);
                        else
                        {
                            success = m_ImageProcessing.SaveNuanceSearchablePDF(m_oCurrentImages, filename);
                        }
                        int img = m_oCurrentImages.Count > 0 ? m_oCurrentImages[0].GetImage() : 0;

                        if (text) fn = filename;
                        if (m_oQuickSettings.AutoPrint)
                        {
                            for (int i = 0; i < m_oCurrentImages.Count; ++i)
                            {
                                int image = m_oCurrentImages[i].GetImage();
                                ProcessImage(image, m_oQuickSettings.GetActualDPI(), bShowPrintDialog, bPrintFit, fn);
                                m_oCurrentImages[i].ClearImage();
                            }
                        }
                        if (m_oCurrentImages.Count > 0) m_oCurrentImages[0].ClearImage();
                    }
                }
                if (compilation > 0)
                    Imaging.ReleaseGdPictureImage(compilation);
            }
            // The dictionary key is the last name assigned to filename, so after per-page saves it
            // is the final page's file, for example name_3 when three pages were saved. All pages
            // are searched, and the first page is stored as the ID image; ClearImages then
            // releases every page even if a save failed.
            if (m_oCurrentImages.Count > 0)
                DecodeBarcode2dIDInfo(m_oCurrentImages.ConvertAll(page => page.GetImage()), m_oCurrentImages[0].GetImage(), filename, ref dicScannedDLInfo);
            ClearImages();
            return success;
        }

        /// <summary>
        /// decode a face and/or a barcode from the source image and perform any enhancement considerations at this point.
        /// return the information as a list
        /// </summary>
        /// <param name="img"></param>
        private void DecodeBarcode2dIDInfo(List<int> aryImages, //multiple images may need to be assembled to fing the barcode or face.image.
             int img,
             string ID, //the key into the dictionary: the name of the file that PostScanImageProcessing saved
             ref Dictionary<string, ScannedDL> dicScannedDLInfo)
        {
            try
            {
                // The first page, which is the ID image, is copied to a Bitmap before decoding and
                // stored as BMP bytes at the end.
                System.Drawing.Bitmap bimg = new Bitmap(Imaging.GetBitmapFromGdPictureImage(img));
                ScannedDL scan;

                // An existing entry for the same file name is reused, so repeated calls add to it
                // instead of replacing it. Any exception is only logged, which can leave an entry
                // without image bytes.
                if (!dicScannedDLInfo.ContainsKey(ID))
                {
                    scan = new ScannedDL();
                    dicScannedDLInfo.Add(ID, scan);
                }
                else
                    scan = dicScannedDLInfo[ID];
                for (int i = 0; i < aryImages.Count; ++i)
                {
                    DecodeSingleImage(aryImages[i], ref scan);
                }
                using (MemoryStream stream = new MemoryStream())
                {
                    bimg.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                    scan.ScanIdImageByte = stream.ToArray();
                    stream.Dispose();
                }
            }
            catch (Exception oe)
            {
                LanreviaLogHandler.LogHandler.LogError(oe);
            }
        }

        /// <summary>
        /// Does nothing unless PerformBarcode2d is set. With FaceImgSizeOppBarcodeSide on, pages
        /// after a barcode has been stored are not searched for a barcode, and faces are looked for
        /// only on pages without one; with it off, every page is searched for both. The largest
        /// face found across pages wins.
        /// </summary>
        void DecodeSingleImage(int img, ref ScannedDL scan)
        {
            try
            {
                if (!m_oQuickSettings.PerformBarcode2d)
                    return;
                string sBarcode2dInfo = string.Empty;
                int iBarcodeRotatedAngle = 0;
                System.Drawing.Bitmap bimg = new Bitmap(Imaging.GetBitmapFromGdPictureImage(img));
                if (scan.ScanIdXmlBarcodeString.Length == 0 || !m_oQuickSettings.FaceImgSizeOppBarcodeSide)
                    FindBarcode(bimg, ref sBarcode2dInfo, ref iBarcodeRotatedAngle);
                bool bNoBarcodeFound = true;
                // Both NO_BARCODE and an empty string, the latter left when the search was skipped
                // or threw, count as no barcode.
                if (sBarcode2dInfo != NO_BARCODE && sBarcode2dInfo.Length > 0)
                {
                    scan.ScanIdXmlBarcodeString = sBarcode2dInfo;
                    scan.ScanIdRotatedAngle = iBarcodeRotatedAngle;
                    bNoBarcodeFound = false;
                }
                // && binds tighter than ||, so this reads as (opposite-side mode and no barcode on
                // this page) or opposite-side mode off.
                if (m_oQuickSettings.FaceImgSizeOppBarcodeSide && bNoBarcodeFound || !m_oQuickSettings.FaceImgSizeOppBarcodeSide)
                {
                    if (m_oQuickSettings.Barcode2dFaceDetect)
                    {
                        long rectangleArea = 0;
                        using (MemoryStream stream = new MemoryStream())
                        {
                            System.Drawing.Bitmap bface = null;
                            DetectFace(bimg, ref bface, ref rectangleArea);
                            // A face replaces the stored one only when its rectangle is larger;
                            // for example a stored area of 12000 is kept when this page finds
                            // 9000.
                            if (rectangleArea > scan.FaceImageRectangleArea)
                            {
                                if (bface != null)
                                {
                                    bface.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                                    scan.ScanIdFaceImageByte = stream.ToArray();
                                    scan.FaceImageRectangleArea = rectangleArea;
                                    stream.Dispose();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception oe)
            {
                LanreviaLogHandler.LogHandler.LogError(oe);
            }
        }

        /// <summary>
        /// Same processing and save paths as the overload above, but it skips barcode and face
        /// decoding and takes no dictionary.
        /// </summary>
        public bool PostScanImageProcessing(List<string> filenames, int compression, int maxDeskewAngle, bool bShowPrintDialog = false, bool bPrintFit = false, bool text = false)
        {

            bool success = true;

            string filename = "";
            string fn = "";
            int format = ZalteTor.ZalteTor.FILE_JPG;


            for (int i = 0; i < m_oCurrentImages.Count; ++i)
            {
                int img = m_oCurrentImages[i].GetImage();
               
                if (m_oQuickSettings.Deskew && !m_bProductSupportsAutomaticDeskew)
                    m_ImageProcessing.Deskew(img, maxDeskewAngle, c_Deskew);

                if (m_oQuickSettings.AutoCrop && !m_bProductSupportsAutomaticBorderDetection)
                {
                    m_ImageProcessing.AutoCrop(img, 75, 1); //lots of room to play with number here. have played with what seems to be the best from experience
                }
                if (m_oQuickSettings.AutoCorrect)
                {
                    m_ImageProcessing.AutoCorrect(img);
                }
                m_oCurrentImages[i].ClearImage();
            }
            if (m_oCurrentImages.Count == 1 && m_oQuickSettings.FileExtension != QuickScanSettings.FILE_SEARCHABLE_PDF) //sending a file to alternate processes only supports single img/page saving to file for now which is why there is this complicated first condidtion
                                                                                    //to break from the logic. Also cannot save as searchable pdf due to the method of doing so
            {
                filename = CalculateSceneFileName(m_oQuickSettings, -1, ref format);
                filenames.Add(filename);
                int img = m_oCurrentImages[0].GetImage();
                if (!m_ImageProcessing.Save(img, filename, format, 90))
                    success = false;
                if (text) fn = filename;
                ProcessImage(img, m_oQuickSettings.GetActualDPI(), bShowPrintDialog, bPrintFit, fn);
                m_oCurrentImages[0].ClearImage();
            }
            else //multiple images for this save method
            {
                int compilation = 0;
                if (m_oQuickSettings.FileExtension != QuickScanSettings.FILE_SEARCHABLE_PDF && m_oQuickSettings.PageLayout == QuickScanSettings.PAGE_SINGLE && m_oQuickSettings.UseRowsCols)
                {
                    filename = CalculateSceneFileName(m_oQuickSettings, -1, ref format);
                    filenames.Add(filename);
                    m_ImageProcessing.AssembleImages(m_oCurrentImages, m_oQuickSettings.Rows, m_oQuickSettings.Columns, ref compilation);
                    if (!m_ImageProcessing.Save(compilation, filename, format, compression))
                        success = false;
                    if (text) fn = filename;
                    ProcessImage(compilation, m_oQuickSettings.GetActualDPI(), bShowPrintDialog, bPrintFit, fn);
                }
                else
                {
                    if (!((m_oQuickSettings.FileExtension == QuickScanSettings.FILE_SEARCHABLE_PDF) ||
                          (m_oQuickSettings.FileExtension == QuickScanSettings.FILE_PDF && m_oQuickSettings.PageLayout != QuickScanSettings.PAGE_SINGLE)))
                    {

                        for (int i = 0; i < m_oCurrentImages.Count; ++i)
                        {
                            filename = CalculateSceneFileName(m_oQuickSettings, i + 1, ref format);
                            filenames.Add(filename);
                            int img = m_oCurrentImages[i].GetImage();
                            if (!m_ImageProcessing.Save(img, filename, format, 90))
                                success = false;
                            if (text) fn = filename;
                            ProcessImage(img, m_oQuickSettings.GetActualDPI(), bShowPrintDialog, bPrintFit, fn);
                            m_oCurrentImages[i].ClearImage();
                        }
                    }
                    else
                    {
                        //create file case has to go here as we are processing text on the entire file - batch processing is ok for text extraction from non-searchable PDF files
                        filename = CalculateSceneFileName(m_oQuickSettings, -1, ref format);
                        filenames.Add(filename);

                        if (m_oQuickSettings.FileExtension != QuickScanSettings.FILE_SEARCHABLE_PDF)
                            success = m_ImageProcessing.SaveMultiPagePDF(m_oCurrentImages, filename);
                        else
                        {
                            success = m_ImageProcessing.SaveNuanceSearchablePDF(m_oCurrentImages, filename);
                        }

                        if (text) fn = filename;
                        if (m_oQuickSettings.AutoPrint)
                        {
                            for (int i = 0; i < m_oCurrentImages.Count; ++i)
                            {
                                int img = m_oCurrentImages[i].GetImage();
                                ProcessImage(img, m_oQuickSettings.GetActualDPI(), bShowPrintDialog, bPrintFit, fn);
                                m_oCurrentImages[i].ClearImage();
                            }
                        }

                    }
                }
                if (compilation > 0)
                    Imaging.ReleaseGdPictureImage(compilation);
            }
            ClearImages();
            return success;
        }

        /// <summary>
        /// Shows a modal save dialog, so it must run on a thread that can show UI. The filter order
        /// makes FILE_PDF index 1, JPG 2 and TIFF 3, and other types keep the dialog's default
        /// index. On cancel, a blank name or an error, filename stays empty, and errors are written
        /// only to the console.
        /// </summary>
        private void SetSaveAsByManual(ref string filename, ref int format)
        {
            filename = "";
            try
            {
                string path = string.Empty, extension = string.Empty;

                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "PDF (multi-page)|*.pdf|JPEG|*.jpg|TIFF|*.tiff|PNG|*.png";
                switch (m_oQuickSettings.FileExtension)
                {
                    case QuickScanSettings.FILE_PDF:
                        dlg.FilterIndex = 1; break;
                    case QuickScanSettings.FILE_JPG:
                        dlg.FilterIndex = 2; break;
                    case QuickScanSettings.FILE_TIF:
                        dlg.FilterIndex = 3; break;
                }
                dlg.InitialDirectory = m_oQuickSettings.getPath();
                DialogResult result = dlg.ShowDialog();

                if (result == DialogResult.OK)
                {
                    path = dlg.FileName;
                    if (!string.IsNullOrEmpty(path) && !string.IsNullOrWhiteSpace(path))
                    {
                        // Only ".jpg"/".JPG", ".pdf" and ".tiff"/".TIFF" set format; any other
                        // extension, including ".png", keeps the format passed in, and the path is
                        // still returned.
                        extension = Path.GetExtension(path);
                        if (extension == ".jpg" || extension == ".JPG")
                        {
                            format = ZalteTor.ZalteTor.FILE_JPG;
                        }
                        else if (extension == ".pdf")
                        {
                            format = ZalteTor.ZalteTor.FILE_PDF;
                        }
                        else if (extension == ".tiff" || extension == ".TIFF")
                        {
                            format = ZalteTor.ZalteTor.FILE_TIF;
                        }
                        filename = path;
                    }

                }
                else if (result == DialogResult.Cancel)
                {
                    return;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }


        /// <summary>
        /// Open the selected source with settings
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        public bool OpenSource(PritaTra.QuickScanSettings setting)
        {
            // Stores the settings first, because Scan, DoScanSettings and post-processing all read
            // m_oQuickSettings, then opens the source named in them.
            m_oQuickSettings = setting;
            return OpenSource(setting.Source);

        }

        /// <summary>
        /// Open the selected source without settings
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public bool OpenSource(string source)
        {
            // Shortcut: when the same source is already recorded and still online, nothing is
            // closed and m_bScanSucceeded is kept, which matters because Scan calls this before
            // every acquisition.
            if (m_sCurrentSource == source)
            {
                if (Imaging.TwainIsDeviceOnline()) return true;
            }

            m_bScanSucceeded = false;
            //close the source down first if it is open
            CloseSource();

            GetSourceInfo(source);

            bool success = Imaging.TwainOpenSource(m_iDisplayContext, source);
            if (!success) return false;

            // A source that opens but is not online is closed again at once, and m_sCurrentSource
            // is set only after both checks pass.
            if (!Imaging.TwainIsDeviceOnline())
            {
                Imaging.TwainCloseSource();
                return false;
            }
            
            m_sCurrentSource = source;

            return true;
        }

        /// <summary>
        /// If the driver answers a read of the custom code 0xBE01, indicators are switched on, the
        /// code is written as true and indicators are switched off again; otherwise the driver's
        /// setup dialog is shown. The result is that write's or the dialog's outcome.
        /// </summary>
        public bool Calibrate()
        {
            double val = 0;
            bool ok = Imaging.TwainGetCapCurrentNumeric((GdPicture12.TwainCapabilities)0xBE01, ref val);
            if (ok)
            {
                Imaging.TwainSetIndicators(true);
                ok = Imaging.TwainSetCapCurrentNumeric((GdPicture12.TwainCapabilities)0xBE01, GdPicture12.TwainItemTypes.TWTY_BOOL, Convert.ToDouble(true));
                Imaging.TwainSetIndicators(false);
            }
            else
            {
                ok = Imaging.TwainShowSetupDialogSource(m_iDisplayContext);
            }
            return ok;
        }

        /// <summary>
        /// Same pattern as Calibrate, using the custom code 0xBE03.
        /// </summary>
        public bool Clean()
        {
            double val = 0;
            bool ok = Imaging.TwainGetCapCurrentNumeric((GdPicture12.TwainCapabilities)0xBE03, ref val);
            if (ok)
            {
                Imaging.TwainSetIndicators(true);
                ok = Imaging.TwainSetCapCurrentNumeric((GdPicture12.TwainCapabilities)0xBE03, GdPicture12.TwainItemTypes.TWTY_BOOL, Convert.ToDouble(true));
                Imaging.TwainSetIndicators(false);
            }
            else
            {
                ok = Imaging.TwainShowSetupDialogSource(m_iDisplayContext);
            }
            return ok;
        }

        /// <summary>
        /// True only when the read of 0xBE00 succeeds and returns a non-zero value; val starts at
        /// 0, so a failed read also yields false.
        /// </summary>
        public bool NeedsCalibration()
        {
            double val = 0;
            bool ok = Imaging.TwainGetCapCurrentNumeric((GdPicture12.TwainCapabilities)0xBE00, ref val);
            return (Convert.ToBoolean(val) && ok);
        }

        /// <summary>
        /// In AS4L mode without AutoScan no worker is running, so the finish callback is raised
        /// directly. Otherwise cancellation is requested, DoWork's exit signal is awaited for up to
        /// ten seconds, and the loop pumps messages until IsBusy drops. IsBusy stays true until
        /// RunWorkerCompleted has run on the UI thread, so this must not be called from the worker
        /// itself.
        /// </summary>
        public void StopAutoScanning()
        {
            if (m_bAS4LMode)
            {
                if (!AutoScan)
                {
                    if (FinishScanCallback != null)
                        FinishScanCallback();
                }
                else
                {
                    m_backgroundWorker.CancelAsync();
                    m_autoResetEvent.WaitOne(10000);
                    while (m_backgroundWorker.IsBusy)
                    {
                        Thread.Sleep(500);
                        Application.DoEvents();
                    }
                }
            }
            else
            {
                m_backgroundWorker.CancelAsync();
                m_autoResetEvent.WaitOne(10000);
                while (m_backgroundWorker.IsBusy)
                {
                    Thread.Sleep(500);
                    Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread. Progress value 1 triggers a scan attempt; switching to 3 first
        /// stops DoWork from posting more ticks while TimeCheck is busy.
        /// </summary>
        void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int actionNo = e.ProgressPercentage;

            switch (actionNo)
            {
                case 1:
                    //perform a scheduled scan attempt
                    m_iBWOperation = 3; //scanning
                    TimeCheck();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Acts only when a page arrived, a ready-to-save mark was set or the batch was marked
        /// modified. It restarts the completion timer in image-detect mode, stamps the drop-out
        /// time so the next idle interval counts from now, and marks a recent page for the second
        /// look. If IsReadyToSave agrees it raises FinalizeImagesCallback. m_bScanSucceeded is
        /// cleared last because IsReadyToSave reads it, and when no page arrived IsReadyToSave
        /// returns true, so such calls always finalize.
        /// </summary>
        private void UpdateReadyToSave()
        {
            if ((m_bScanSucceeded || m_bReadyToSave) || m_bModified)
            {
                if (m_bCompletedDueToImageDetect)
                {
                    m_dblStripTotal = 0;
                    m_dtLastExternalWriteForApp = DateTime.Now;
                }
                m_dtLastDropOut = DateTime.Now;
                if (m_bScanSucceeded)
                    m_bDoubledPageDetectedInFeeder = true;
                m_bReadyToSave = false;
                if (IsReadyToSave())
                {
                    m_dblStripTotal = -1;
                    m_bModified = false;
                    if (FinalizeImagesCallback != null)
                    {
                        if (!AutoScan)
                            FinalizeImagesCallback(true, true);
                        else
                            FinalizeImagesCallback(true, false);
                    }
                }
                m_bScanSucceeded = false;
            }
        }
        /// <summary>
        /// Set when the worker starts and after each idle reconnect in TimeCheck.
        /// </summary>
        System.DateTime m_dtLastManualScanTime;
        /// <summary>
        /// Runs only when more than m_iScanTime seconds have passed since m_dtLastDropOut; with the
        /// default 8 that is 8000 ms, so 9000 ms runs the body and anything above 16000 ms also
        /// triggers the second look. It then handles the idle reconnect, the completion timer and
        /// any resume request, scans, and checks whether the batch is ready.
        /// </summary>
        private void TimeCheck()
        {
            DateTime dtNow = DateTime.Now;
            TimeSpan difference = dtNow - m_dtLastDropOut;
            TimeSpan timeSinceManualScan = dtNow - m_dtLastManualScanTime;
            double msDifference = difference.TotalMilliseconds;
            int maxDiff = m_iScanTime * 1000;
            if (msDifference > maxDiff)
            {
                {
                    int timeElapsed = timeSinceManualScan.Minutes; //how long since Scan.exe has been hanging open with nothing being done
                    // After five or more minutes on the manual-scan timer, the source is closed,
                    // the thread waits one second, the same source is reopened by name and the
                    // timer restarts.
                    if (timeElapsed >= 5)//close the device so the scanner does not think idle - many issues with doing this when the device remain open and the system is left checking for a scan
                    {
                        string currentSource = m_sCurrentSource;
                        CloseSource();
                        Thread.Sleep(1000);
                        OpenSource(currentSource);
                        m_dtLastManualScanTime = DateTime.Now;
                    }

                    //second look for ready to save - for non RTS driver and those that don't support duplex rts capability on some scan command
                    if (msDifference > (maxDiff * 2))
                    {
                        // The ready mark needs both a page seen earlier and images still held; the
                        // recent-page marker is cleared either way, so a second quiet interval
                        // cannot set it again.
                        if (m_bDoubledPageDetectedInFeeder && m_oCurrentImages.Count > 0)
                            m_bReadyToSave = true;
                        m_bDoubledPageDetectedInFeeder = false;
                    }
                    if (m_bCompletedDueToImageDetect)
                    {
                        // While the timer runs, the total is the number of seconds since the last
                        // page; for example with a window of 8, a page 10.5 seconds ago gives 10.5
                        // > 8 and marks the batch modified.
                        if (m_dblStripTotal >= 0)
                        {
                            TimeSpan diff = DateTime.Now - m_dtLastExternalWriteForApp;
                            m_dblStripTotal = diff.TotalSeconds;

                            if (m_dblStripTotal > m_iCompleteScanCount) m_bModified = true;
                            m_bDoubledPageDetectedInFeeder = false;
                        }
                    }
                    if (m_bResume)
                    {
                        CloseSource();
                        OpenSource(CurrentSetting);
                        m_bResume = false;
                    }
                    // Scan returns true when the feeder is simply empty, so only a failed open, a
                    // failed acquisition or an exception cancels the worker and leads
                    // RunWorkerCompleted to raise FinishScanCallback.
                    if (!Scan())
                    {
                        m_bResumedScanOnClose = true;
                        m_backgroundWorker.CancelAsync();
                    }
                    if ((m_bScanSucceeded || m_bModified) || m_bReadyToSave)
                        UpdateReadyToSave();
                }
            }
            // Reset even when the interval had not elapsed, so DoWork resumes posting ticks.
            m_iBWOperation = 1; //waiting
        }

        /// <summary>
        /// Always closes the source and turns AutoScan off; FinishScanCallback is raised only when
        /// the worker was stopped because Scan failed in TimeCheck.
        /// </summary>
        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            CloseSource();
            AutoScan = false;
            if (m_bResumedScanOnClose)
            {
                m_bResumedScanOnClose = false;
                if (FinishScanCallback != null)
                {
                    FinishScanCallback();
                }
            }
        }

        public void DetectFace(System.Drawing.Bitmap src, ref System.Drawing.Bitmap dest, ref long rectArea)
        {
            // Hands the bitmap to ZalteTor, which fills dest with the face image and rectArea with
            // the size that DecodeSingleImage uses to pick the largest face.
            m_ImageProcessing.DetectFace(src, ref dest, ref rectArea);
        }


        /// <summary>
        /// Runs on the worker thread and makes no TWAIN calls; it only posts a tick about once a
        /// second while not scanning, so all scanner work happens in ProgressChanged on the UI
        /// thread. The event is signalled on exit for StopAutoScanning.
        /// </summary>
        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            m_iBWOperation = 1; //waiting
            BackgroundWorker worker = sender as BackgroundWorker;
            m_dtLastManualScanTime = DateTime.Now;
            while (!worker.CancellationPending)
            {
                //this worker does the updates when there are no screen wrapping dialogs manipulating data on the thread
                if (m_iBWOperation != 3) //not scanning
                    worker.ReportProgress(m_iBWOperation);
                Thread.Sleep(1000); //check for idle status once per second

                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                }
            }
            m_autoResetEvent.Set();
        }

        /// <summary>
        /// Wraps the GdPicture handle, uses the disk-cache choice in force at this moment, and
        /// appends it so the list keeps scan order.
        /// </summary>
        private void AddToVisualImages(int img)
        {
            LanreviaImage oImage = new LanreviaImage(Imaging);
            oImage.CreateImage(img, m_bCacheToDisk);
            m_oCurrentImages.Add(oImage);
        }

        /// <summary>
        /// Check state of sheets through scanner to determine the status of what has passed through
        /// </summary>
        /// <returns></returns>
        public bool IsReadyToSave()
        {
            // Needs CurrentSetting to be set. With no page since the last finalize the batch
            // counts as ready; otherwise it keeps waiting on m_bModified only while all four
            // layout tests hold, and any failing test makes it ready.
            if (!ScanSucceeded) return true;
            bool bReady;
            // Example: PAGE_SINGLE with UseRowsCols, a 2 x 2 grid, image-detect off and 3 images
            // passes all four tests (3 < 4), so it waits; a fourth image fails the count test and
            // it is ready. PAGE_SINGLE without rows and columns fails the second test and is ready
            // after every scan, and PAGE_MULTI waits only with AutoAddPages and a recent page.
            if ((CurrentSetting.PageLayout != QuickScanSettings.PAGE_MULTI || (CurrentSetting.AutoAddPages && m_bDoubledPageDetectedInFeeder)) && //false blank page - doubled page in the feeder  - don't make a page.
                (CurrentSetting.PageLayout != QuickScanSettings.PAGE_SINGLE || CurrentSetting.UseRowsCols) &&
                (CurrentSetting.PageLayout != QuickScanSettings.PAGE_SINGLE || GetCurrentImageCount() < CurrentSetting.Rows * CurrentSetting.Columns) &&
                (CurrentSetting.PageLayout != QuickScanSettings.PAGE_SINGLE || !m_bCompletedDueToImageDetect || m_bDoubledPageDetectedInFeeder))
                bReady = m_bModified;
            else
                bReady = true;
            return bReady;
        }

        public void SetAS4LMode(bool as4l)
        {
            m_bAS4LMode = as4l;
        }

        /// <summary>
        /// start scanning timer
        /// </summary>
        public void StartScan()
        {
            // Does nothing while the worker is busy. In AS4L mode without AutoScan it runs one
            // synchronous Scan and then StopAutoScanning, which raises FinishScanCallback; every
            // other case resets the timing state and starts the worker.
            if (m_bAS4LMode)
            {
                if (!m_backgroundWorker.IsBusy)
                {
                    // A drop-out time one day back makes the first TimeCheck pass clear the idle
                    // interval and scan at once.
                    m_dtLastDropOut = System.DateTime.Now.AddDays(-1);
                    if (!AutoScan)
                    {
                        Scan();
                        StopAutoScanning();
                    }
                    else
                    {
                        m_dblStripTotal = -1;
                        m_dtLastExternalWriteForApp = System.DateTime.Now.AddSeconds(-1000); //-1000 seconds at the start => expires the next time interval check
                        m_bReadyToSave = false;
                        m_bModified = false;
                        m_backgroundWorker.RunWorkerAsync();
                    }
                }
            }
            else
            {
                if (!m_backgroundWorker.IsBusy)
                {
                    m_bResumedScanOnClose = false;
                    m_dtLastDropOut = System.DateTime.Now.AddDays(-1);
                    m_dblStripTotal = -1;
                    m_dtLastExternalWriteForApp = System.DateTime.Now.AddSeconds(-1000); //-1000 seconds at the start => expires the next time interval check
                    m_bReadyToSave = false;
                    m_bModified = false;
                    m_backgroundWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Acquire the pages waiting in the scanner with the current settings
        /// </summary>
        /// <returns></returns>
        public bool Scan()
        {
            m_sLastError = "";
            try
            {
                int img = 0;
                bool opened = OpenSource(m_oQuickSettings);
                if (!opened)
                    return false;
                int iPage = 0;
                GdPicture12.TwainStatus twainState;
                do
                {
                    Imaging.TwainSetIndicators(false);
                    Imaging.TwainSetAutoSourceClose(false);
                    // When the feeder is empty and no page has arrived since the last finalize,
                    // there is nothing to do, and the call counts as success rather than failure.
                    if (!Imaging.TwainIsFeederLoaded() && !m_bScanSucceeded)
                    {
                        GdPicture12.TwainStatus feederState = Imaging.TwainGetState();
                        return true;
                    }
                    if (iPage == 0)
                        DoScanSettings(m_oQuickSettings);
                    // A handle of 0 or below ends the call with false, but pages already added
                    // during this call stay in m_oCurrentImages.
                    img = Imaging.TwainAcquireToGdPictureImage(m_iDisplayContext);
                    if (img > 0)
                    {
                        AddToVisualImages(img);
                        m_bScanSucceeded = true;
                    }
                    else
                    {
                        return false;
                    }
                    // With RotateDuplex, the second page of the call (index 1) is turned 180
                    // degrees; Angle is then applied to every page, including that one.
                    if (m_oQuickSettings.RotateDuplex && iPage == 1)
                    {
                        m_ImageProcessing.Rotate(img, 180f);
                    }
                    if (m_oQuickSettings.Angle != 0)
                    {
                        m_ImageProcessing.Rotate(img, m_oQuickSettings.Angle);
                    }
                    iPage++;
                    twainState = Imaging.TwainGetState();
                } while (twainState > GdPicture12.TwainStatus.TWAIN_SOURCE_ENABLED);
                return true;
            }
            catch (Exception oe)
            {
                m_sLastError = oe.ToString();
                return false;
            }
        }

        //LanreviaDriver properties
        public int ScanEvery
        {
            get { return m_iScanTime; }
            set { m_iScanTime = value; }
        }
        /// <summary>
        /// Stored on the ZalteTor instance rather than here.
        /// </summary>
        public bool AllowServiceToWrite
        {
            get
            {
                return m_ImageProcessing.AllowServiceToWrite;
            }
            set
            {
                m_ImageProcessing.AllowServiceToWrite = value;
            }
        }

        /// <summary>
        /// With GDI+'s row-vector convention, each output channel is 0.3 R + 0.59 G + 0.11 B, and
        /// alpha passes through; for example pure red (255, 0, 0) becomes about 76 in all three
        /// channels.
        /// </summary>
        static Bitmap MakeGrayscale(Bitmap orig)
        {
            //create a blank bitmap the same size as original
            Bitmap newBitmap = new Bitmap(orig.Width, orig.Height);

            //get a graphics object from the new image
            Graphics g = Graphics.FromImage(newBitmap);

            //create the grayscale ColorMatrix
            System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix(
               new float[][] 
      {
         new float[] {.3f, .3f, .3f, 0, 0},
         new float[] {.59f, .59f, .59f, 0, 0},
         new float[] {.11f, .11f, .11f, 0, 0},
         new float[] {0, 0, 0, 1, 0},
         new float[] {0, 0, 0, 0, 1}
      });

            //create some image attributes
            ImageAttributes attributes = new ImageAttributes();

            //set the color matrix attribute
            attributes.SetColorMatrix(colorMatrix);

            //draw the original image on the new image
            //using the grayscale color matrix
            g.DrawImage(orig, new System.Drawing.Rectangle(0, 0, orig.Width, orig.Height),
               0, 0, orig.Width, orig.Height, GraphicsUnit.Pixel, attributes);

            //dispose the Graphics object
            g.Dispose();
            return newBitmap;
        }

        /// <summary>
        /// Writes a gray ramp where entry i is (i, i, i), so for an 8-bit palette each pixel byte
        /// equals its gray level; the palette returned is the same object, and the caller must
        /// assign it back to the bitmap.
        /// </summary>
        static ColorPalette CreateGrayscalePalette(ColorPalette monochromePalette)
        {
            Color[] entries = monochromePalette.Entries;
            for (int i = 0; i < entries.Length; i++)
            {
                entries[i] = Color.FromArgb(i, i, i);
            }
            return monochromePalette;
        }

        static int CalcGreyscaleIndex(Color color)
        {
            // Each weighted channel is truncated before summing; for example white (255, 255, 255)
            // gives 76 + 149 + 29 = 254.
            int red = (int)(0.2989 * color.R);
            int green = (int)(0.587 * color.G);
            int blue = (int)(0.114 * color.B);
            int greyValue = red + green + blue;
            if (greyValue > 255)
                greyValue = 255;
            return greyValue;
        }

        /// <summary>
        /// Produces an 8-bit indexed image with a 256-level gray palette, not a two-level one: the
        /// source is cloned to 32bpp ARGB, read as raw bytes, and each pixel's gray value is
        /// written as its palette index.
        /// </summary>
        static Bitmap FormatColoredImageAsBlackAndWhite(Bitmap original)
        {
            Rectangle rect = new Rectangle(Point.Empty, original.Size);
            System.Drawing.Imaging.PixelFormat fmt = System.Drawing.Imaging.PixelFormat.Format8bppIndexed;
            Bitmap result = new Bitmap(rect.Width, rect.Height, fmt);

            using (Bitmap tempBMP = original.Clone(rect, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {

                // Write data directly to color bits
                BitmapData dataResult = result.LockBits(rect, ImageLockMode.WriteOnly, fmt);
                BitmapData dataOriginal = tempBMP.LockBits(rect, ImageLockMode.ReadOnly, tempBMP.PixelFormat);

                // Result rows can be padded, so the output is addressed with Stride; 32bpp source
                // rows have no padding, so the source offset is simply 4 bytes per pixel.
                int nRawResult = dataResult.Stride * dataResult.Height;
                // Format 8bpp so each byte is one pixel
                byte[] pixelsResult = new byte[nRawResult];

                int nRawOriginal = dataOriginal.Stride * dataOriginal.Height;
                byte[] pixelsOriginal = new byte[nRawOriginal];
                Marshal.Copy(dataOriginal.Scan0, pixelsOriginal, 0, nRawOriginal);
                tempBMP.UnlockBits(dataOriginal);

                result.Palette = CreateGrayscalePalette(result.Palette);


                for (int y = result.Height; y-- > 0;)
                {
                    for (int x = result.Width; x-- > 0;)
                    {
                        int i = (y * result.Width + x);
                        int k = 4 * i;
                        // 32bpp ARGB bytes sit in memory as B, G, R, A, so offsets k + 3, k + 2, k
                        // + 1 and k give alpha, red, green and blue.
                        int r = CalcGreyscaleIndex(Color.FromArgb(pixelsOriginal[k + 3], pixelsOriginal[k + 2], pixelsOriginal[k + 1], pixelsOriginal[k]));
                        pixelsResult[y * dataResult.Stride + x] = (byte)r;

                    }
                }
                Marshal.Copy(pixelsResult, 0, dataResult.Scan0, nRawResult);
                result.UnlockBits(dataResult);
            }
            return result;
        }

        void FindBarcode(System.Drawing.Bitmap original, ref string barcodePayload, ref int successfulRotationAngle)
        {
            // On an exception, barcodePayload keeps the caller's value, and the angle is only
            // written when ORIENTATION metadata is present.
            string barcodeString = string.Empty;
            try
            {
                // The 2D codes an ID carries; the reader also tries the page turned, and reports
                // the turn at which it read the code in the ORIENTATION metadata.
                ZXing.BarcodeReader reader = new ZXing.BarcodeReader { AutoRotate = true };
                reader.Options.TryHarder = true;
                reader.Options.PossibleFormats = new List<ZXing.BarcodeFormat> { ZXing.BarcodeFormat.PDF_417, ZXing.BarcodeFormat.QR_CODE, ZXing.BarcodeFormat.DATA_MATRIX, ZXing.BarcodeFormat.AZTEC };
                ZXing.Result result = reader.Decode(original);
                barcodeString = result == null ? NO_BARCODE : result.Text;
                object orientation;
                if (result != null && result.ResultMetadata != null && result.ResultMetadata.TryGetValue(ZXing.ResultMetadataType.ORIENTATION, out orientation))
                    successfulRotationAngle = (int)orientation;
                barcodePayload = barcodeString;
            }
            catch (Exception oe)
            {
                LogHandler.LogError(oe);
            }
        }

        /// <summary>
        /// Pairs a QuickScanSettings layout ID with the text getPaperSizes shows for it;
        /// SetPaperSize reads only the ID.
        /// </summary>
        public class PaperSizeInfo
        {
            public PaperSizeInfo(int layoutID, string displayName)
            {
                LayoutID = layoutID;
                DisplayName = displayName;
            }
            public int LayoutID { get; set; }
            public string DisplayName { get; set; }
        }
    }
}
