//-------------------------------------------------------------------------
//
//  Name:   QuickScan Settings Source File
//
//  Purpose: Contains the source code for the QuickScanSettings Class
//
//-------------------------------------------------------------------------------
using System;
using System.IO;


namespace PritaTra
{
  /// <summary>
  ///   QuickScan settings class, holds the settings
  ///   of a single QuickScan profile.
  ///
  /// </summary>
  public class QuickScanSettings
  {
    /// <summary>
    /// Document-type codes form a contiguous run from 0 to 11. No property in this class stores or
    /// checks them, so callers decide which value receives them and how they are read.
    /// </summary>
    public const int                DOC_A4               = 0;
    public const int                DOC_A5               = 1;
    public const int                DOC_A6               = 2;
    public const int                DOC_ATHENA           = 3;
    public const int                DOC_BUS_CARD         = 4;
    public const int                DOC_CHECK            = 5;
    public const int                DOC_CREDIT_CARD      = 6;
    public const int                DOC_ID               = 7;
    public const int                DOC_LEGAL            = 8;
    public const int                DOC_LETTER           = 9;
    public const int                DOC_PHOTO            = 10;
    public const int                DOC_RECEIPT          = 11;
    /// <summary>
    /// Color codes start at 1, not 0. The Color property starts at COLOR_COLOR (1), so a Color of 0
    /// matches none of these three codes.
    /// </summary>
    public const int                COLOR_COLOR          = 1;
    public const int                COLOR_GRAYSCALE      = 2;
    public const int                COLOR_BW             = 3;
    /// <summary>
    /// Layout codes run from 0 to 14. The Layout property starts at 0, which equals LAYOUT_NONE.
    /// A5, A6 and ISOB5 come after STATEMENT at 12 to 14, so numeric order does not follow paper
    /// size.
    /// </summary>
    public const int                LAYOUT_NONE          = 0;    
    public const int                LAYOUT_MAXSIZE       = 1;
    public const int                LAYOUT_A1            = 2;   
    public const int                LAYOUT_A2            = 3;    
    public const int                LAYOUT_A3            = 4;   
    public const int                LAYOUT_A4            = 5;  
    public const int                LAYOUT_BUS_CARD      = 6;
    public const int                LAYOUT_EXECUTIVE     = 7;
    public const int                LAYOUT_LEDGER        = 8;
    public const int                LAYOUT_LEGAL         = 9;
    public const int                LAYOUT_LETTER        = 10;
    public const int                LAYOUT_STATEMENT     = 11;
    public const int                LAYOUT_A5            = 12;
    public const int                LAYOUT_A6            = 13;
    public const int                LAYOUT_ISOB5         = 14;
    /// <summary>
    /// DPI codes are indices, not resolutions. GetActualDPI turns each one into dots per inch; for
    /// example, DPI_150 is stored as 2 and becomes 150.
    /// </summary>
    public const int                DPI_DEFAULT          = 0;
    public const int                DPI_100              = 1;
    public const int                DPI_150              = 2;
    public const int                DPI_200              = 3;
    public const int                DPI_300              = 4;
    public const int                DPI_600              = 5;
    /// <summary>
    /// The two FILE_ groups reuse the same numbers. FILE_FIXED and FILE_PDF are both 0, and
    /// FILE_ASCENDING and FILE_JPG are both 2, so a stored number alone does not tell which group
    /// it came from.
    /// </summary>
    public const int                FILE_FIXED           = 0;
    public const int                FILE_DATE            = 1;
    public const int                FILE_ASCENDING       = 2;
    public const int                FILE_PROMPTED        = 3;
    /// <summary>
    /// The output-format codes do not follow the order they are declared in: PDF is 0, TIF is 1,
    /// JPG is 2 and searchable PDF is 3.
    /// </summary>
    public const int                FILE_JPG             = 2;
    public const int                FILE_TIF             = 1;  
    public const int                FILE_PDF             = 0;
    public const int                FILE_SEARCHABLE_PDF  = 3;
    public const int                PAGE_SINGLE          = 0; 
    public const int                PAGE_MULTI           = 1; 

    //
    //  Upload Face Image - radio button index
    //                      from radio button position
    //
    public const int                UPLOAD_FACE_IMAGE_NO  = 1;
    public const int                UPLOAD_FACE_IMAGE_YES = 2;
    public const int                UPLOAD_FACE_IMAGE_PROMPTED = 3;



    /// <summary>
    /// Both constructors call initVariables, which overwrites these initializers. Some values
    /// differ between the two places: m_FileType is 0 here but 2 there, m_Path is null here but ""
    /// there, and m_EmailPort is 25 here but 0 there. A new object ends with the initVariables
    /// values.
    /// </summary>
    private String                  m_name                          = "";
    private Boolean                 m_duplex                        = false;
    private int                     m_DPI                           = QuickScanSettings.DPI_300;
    private int                     m_color                         = QuickScanSettings.COLOR_COLOR;
    private String                  m_groupName                     = "";
    private int                     m_layout                        = 0;
    private int                     m_Icon                          = 0;
    private bool                    m_ScanSelected                  = false;
    private bool                    m_SettingsSelected              = false;
    private String                  m_ImageName                     = "";
    private int                     m_FileType                      = 0;
    private int                     m_FileExtension                 = 0;
    private int                     m_PageLayout                    = 0;
    /// <summary>
    /// Rows and Columns start at 1. Their setters store any int they are given, so zero or negative
    /// counts are kept as assigned.
    /// </summary>
    private int                     m_Rows                          = 1;
    private int                     m_Columns                       = 1;
    private String                  m_Path                          = null;
    private bool                    m_Deskew                        = false;
    private bool                    m_AutoCrop                      = false;
    private String                  m_Source                        = "";
    private bool                    m_ShowUI                        = false;
    /// <summary>
    /// Change flag. Most setters set it when a new value differs from the stored one, and only the
    /// Dirty setter clears it. The default constructor and Duplicate clear it through that setter.
    /// ScanSelected, SettingsSelected and Source never touch it.
    /// </summary>
    private bool                    m_Dirty                         = false;
    private bool                    m_UseRowsCols                   = false;
    private bool                    m_AutoCorrect                   = false;
    private bool                    m_BlankPageRemoval              = false;
    private bool                    m_RotateDuplex                  = false;
    private int                     m_Angle                         = 0;
    private bool                    m_NoLimit                       = false;
    private bool                    m_AutoPrint                     = false;
    private String                  m_Printer                       = "";
    private bool                    m_FTP                           = false;
    private bool                    m_AutoAddPages                  = false;
    private String                  m_EmailAddress                  = "";
    private bool                    m_UseEmail                      = false;
    private int                     m_EmailPort                     = 25;
    private bool                    m_EmailUseSSL                   = false;
    private string                  m_EmailSubject                  = "";
    private bool                    m_Barcode2dPerform              = false;
    private bool                    m_Barcode2dDisplay              = false;
    private bool                    m_Barcode2dDatabase             = false;
    private bool                    m_Barcode2dCSV                  = false;
    private bool                    m_Detect2dBarcodesOnly          = false;
    private bool                    m_FaceImgSizeOppBarcodeSide     = false;
    private bool                    m_Barcode2dFaceDetect           = false;
    private bool                    m_UsersDocumentDirectory        = false;
    private bool                    m_CopyToClipboard               = false;
    /// <summary>
    /// The patient pair starts with Current false and Prompted true. Each setter changes only its
    /// own flag and leaves the other as it is.
    /// </summary>
    private bool                    m_PatientCurrent                = false;
    private bool                    m_PatientPrompted               = true;
    /// <summary>
    /// The document-class pair starts with Automatic false and Prompted true. No code here keeps
    /// the two flags in step.
    /// </summary>
    private bool                    m_DocumentClassAutomatic        = false;
    private bool                    m_DocumentClassPrompted         = true;
    private string                  m_DocumentClassChosen           = String.Empty;
    /// <summary>
    /// Of the three LeaveInReview flags, only No starts true. Each setter changes one flag and
    /// never clears the other two.
    /// </summary>
    private bool                    m_LeaveInReviewNo               = true;
    private bool                    m_LeaveInReviewYes              = false;
    private bool                    m_LeaveInReviewPrompted         = false;
    /// <summary>
    /// Holds one of the UPLOAD_FACE_IMAGE codes and starts at YES (2). The setter accepts any int,
    /// not only 1 to 3.
    /// </summary>
    private int                     m_uploadFaceImage               = UPLOAD_FACE_IMAGE_YES;
    private bool                    m_KeepLocalCopy                 = false;
    private bool                    m_AutoRotate                    = false;
    private bool                    m_EnableAthena                  = false;
    private bool                    _colorSizeOption                = true;
    
    /// <summary>
    ///  QuickScanSettings Default Constructor
    /// </summary>
    /// <param></param>
    public QuickScanSettings()
    {
      // initVariables writes the fields directly rather than through the setters, so it never sets
      // m_Dirty. Every setting ends at its initVariables value.
      initVariables();

      // m_Dirty is already false from its initializer, so this assignment only confirms that a
      // fresh object reports no changes.
      Dirty = false;
    }

    /// <summary>
    ///  QuickScanSettings Constructor
    ///  
    ///  This will duplicate the passed in QuickScanSettings object
    /// </summary>
    /// <param name="dup"></param>
    public QuickScanSettings(QuickScanSettings dup)
    {
      // Resetting to defaults first matters because Duplicate does not copy ScanSelected or
      // SettingsSelected. A copy therefore keeps false for both instead of any leftover value.
      initVariables();

      // If dup is null, the first property read inside Duplicate throws NullReferenceException.
      // Otherwise the copy ends with Dirty false, even though its setters marked it changed along
      // the way.
      Duplicate(dup);
    }


    /// <summary>
    /// Both constructors call this before anything else. Because it is private, an existing object
    /// cannot be reset to defaults through it.
    /// </summary>
    private void initVariables()
    {
      //
      //  Prepared properties with default values
      //
      m_name                      = "";
      m_duplex                    = false;
      m_DPI                       = QuickScanSettings.DPI_300;
      m_color                     = QuickScanSettings.COLOR_COLOR;
      m_groupName                 = "";
      m_layout                    = 0;
      m_Icon                      = 0;
      m_ScanSelected              = false;
      m_SettingsSelected          = false;
      m_ImageName                 = "";
      m_FileType                  = 2;
      m_FileExtension             = 0;
      m_PageLayout                = 0;
      m_Rows                      = 1;
      m_Columns                   = 1;
      // An empty string, not null, is stored here, so the lazy resource lookup in the Path getter
      // does not run for a new object.
      m_Path                      = "";
      m_Deskew                    = false;
      m_AutoCrop                  = false;
      m_Source                    = "";
      m_ShowUI                    = false;
      m_UseRowsCols               = false;
      m_AutoCorrect               = false;
      m_BlankPageRemoval          = false;
      m_RotateDuplex              = false;
      m_Angle                     = 0;
      m_NoLimit                   = false;
      m_AutoPrint                 = false;
      m_Printer                   = "";
      m_FTP                       = false;
      m_EmailAddress              = "";
      m_UseEmail                  = false;
      m_EmailPort                 = 0;
      m_EmailUseSSL               = false;
      m_EmailSubject              = "";
      m_AutoAddPages              = false;
      m_Barcode2dPerform          = false;
      m_Barcode2dDisplay          = false;
      m_Barcode2dDatabase         = false;
      m_Barcode2dCSV              = false;
      m_Barcode2dFaceDetect       = false;
      m_Detect2dBarcodesOnly      = false;
      m_FaceImgSizeOppBarcodeSide = false;
      m_UsersDocumentDirectory    = false;
      m_CopyToClipboard           = false;
      m_PatientCurrent            = false;
      m_PatientPrompted           = true;
      m_DocumentClassAutomatic    = false;
      m_DocumentClassPrompted     = true;
			m_DocumentClassChosen       = String.Empty;
			m_LeaveInReviewNo           = true;
			m_LeaveInReviewYes          = false;
      m_LeaveInReviewPrompted     = false;
      m_uploadFaceImage           = UPLOAD_FACE_IMAGE_YES;
      m_AutoRotate                = false;
      m_KeepLocalCopy             = false;
      m_EnableAthena              = false;
      _colorSizeOption            = true;
    }



    /// <summary>
    ///   Duplicate the passed in QuickScanSettings object
    /// 
    /// </summary>
    /// <param name="dup">reference to the object to be duplicated</param>
    public void Duplicate(QuickScanSettings dup)
    {
      //
      //  Loop through all the properties and assign them
      //  an initial value, if there is a property not
      //  captured here, it will not be duplicated.
      //
      AutoCrop = dup.AutoCrop;
      // Values are copied through the public setters, so each value that differs from this
      // object's current one sets m_Dirty. The Dirty = false at the end undoes that.
      Color = dup.Color;
      Columns = dup.Columns;
      Deskew = dup.Deskew;
      DPI = dup.DPI;
      Duplex = dup.Duplex;
      FileExtension = dup.FileExtension;
      FileType = dup.FileType;
      GroupName = dup.GroupName;
      Icon = dup.Icon;
      ImageName = dup.ImageName;
      Layout = dup.Layout;
      Name = dup.Name;
      PageLayout = dup.PageLayout;
      // Reading dup.Path runs its getter. If dup holds a null path, the getter loads the resource
      // string into dup first, so both objects end up with that string.
      Path = dup.Path;
      Rows = dup.Rows;
      ShowUI = dup.ShowUI;
      Source = dup.Source;
      UseRowsCols = dup.UseRowsCols;
      AutoCorrect = dup.AutoCorrect;
      BlankPageRemoval = dup.BlankPageRemoval;
      RotateDuplex = dup.RotateDuplex;
      Angle = dup.Angle;
      NoLimit = dup.NoLimit;
      AutoPrint = dup.AutoPrint;
      // The Printer setter tracks changes only when this object's printer is non-null. After
      // initVariables it is "", so a differing printer here still sets m_Dirty before the final
      // clear.
      Printer = dup.Printer;
      FTP = dup.FTP;
      EmailAddress = dup.EmailAddress;
      // Email copies the on/off flag stored in m_UseEmail; EmailAddress above carries the address
      // itself.
      Email = dup.Email;
      EmailPort = dup.EmailPort;
      EmailUseSSL = dup.EmailUseSSL;
      EmailSubject = dup.EmailSubject;
      AutoAddPages = dup.AutoAddPages;
      Barcode2dDatabase = dup.Barcode2dDatabase;
      Barcode2dDisplay = dup.Barcode2dDisplay;
      Barcode2dFaceDetect = dup.Barcode2dFaceDetect;
      PerformBarcode2d = dup.PerformBarcode2d;
      Barcode2dCsv = dup.Barcode2dCsv;
      Detect2dBarcodesOnly = dup.Detect2dBarcodesOnly;
      FaceImgSizeOppBarcodeSide = dup.FaceImgSizeOppBarcodeSide;
      UsersDocumentDirectory = dup.UsersDocumentDirectory;
      CopyToClipboard = dup.CopyToClipboard;
      PatientCurrent = dup.PatientCurrent;
			PatientPrompted = dup.PatientPrompted;
			DocumentClassAutomatic = dup.DocumentClassAutomatic;
			DocumentClassPrompted = dup.DocumentClassPrompted;
			DocumentClassChosen = dup.DocumentClassChosen;
			LeaveInReviewNo = dup.LeaveInReviewNo;
			LeaveInReviewYes = dup.LeaveInReviewYes;
      LeaveInReviewPrompted = dup.LeaveInReviewPrompted;
      // UploadFaceImage is copied as a raw int with no check, so any code that dup held carries
      // over unchanged.
      UploadFaceImage = dup.UploadFaceImage;
      KeepLocalCopy = dup.KeepLocalCopy;
      EnableAthena = dup.EnableAthena;      
      AutoRotate = dup.AutoRotate;
      // This must come after every setter call above. If it came earlier, the copy would report
      // itself changed whenever dup's values differed from the defaults.
      Dirty = false;
      // This value is written to the field directly, after the flag is cleared, so copying it
      // never marks the copy changed.
      _colorSizeOption = dup._colorSizeOption;
    }

    /// <summary>
    /// QuickScan Setting - Duplex indicator
    /// </summary>
    public Boolean Duplex
    {
      get
      {
        return m_duplex;
      }
      set
      {
        // Each tracked setter follows the same pattern: compare with the stored value, set m_Dirty
        // only on a real change, then store. Assigning the same value leaves the flag as it was,
        // and no setter of this kind ever clears the flag.
        if (m_duplex != value)
          m_Dirty = true;

        m_duplex = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Resolution
    /// </summary>
    public int DPI
    {
      get
      {
        return m_DPI;
      }
      set
      {
        if (m_DPI != value)
          m_Dirty = true;

        m_DPI = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Color
    /// </summary>
    public int Color
    {
      get
      {
        return m_color;
      }
      set
      {
        if (m_color != value)
          m_Dirty = true;

        m_color = value;
      }
    }

    /// <summary>
    /// This option starts true and is tracked like the other settings. Duplicate copies it through
    /// the field rather than through this setter.
    /// </summary>
    public bool ColorSizeOption
    {
      get
      {
        return _colorSizeOption;
      }
      set
      {
        if (_colorSizeOption != value)
          m_Dirty = true;

        _colorSizeOption = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Layout
    /// </summary>
    public int Layout
    {
      get
      {
        return m_layout;
      }
      set
      {
        if (m_layout != value)
          m_Dirty = true;

        m_layout = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Name
    /// </summary>
    public string Name
    {
      get
      {
        return m_name;
      }
      set
      {
        // String setters compare with ==, which compares content, so an equal string in a
        // different instance does not mark a change. Going from "" to null, or from null to "",
        // does count as a change.
        if (m_name != value)
          m_Dirty = true;

        m_name = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Group Name
    /// </summary>
    public string GroupName
    {
      get
      {
        return m_groupName;
      }
      set
      {
        if (m_groupName != value)
          m_Dirty = true;

        m_groupName = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Icon
    /// </summary>
    public int Icon
    {
      get
      {
        return m_Icon;
      }
      set
      {
        if (m_Icon != value)
          m_Dirty = true;

        m_Icon = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Scan Is Selected?
    /// </summary>
    public bool ScanSelected
    {
      get
      {
        return m_ScanSelected;
      }
      set
      {
        // Selection state is stored without change tracking, so selecting a profile does not make
        // it look edited. Duplicate does not copy this value.
        m_ScanSelected = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Settings is Selected
    /// </summary>
    public bool SettingsSelected
    {
      get
      {
        return m_SettingsSelected;
      }
      set
      {
        // Like ScanSelected, this flag is not tracked and not copied by Duplicate; a new or copied
        // object holds false.
        m_SettingsSelected = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Image Name
    /// </summary>
    public string ImageName
    {
      get
      {
        return m_ImageName;
      }
      set
      {
        if (m_ImageName != value)
          m_Dirty = true;

        m_ImageName = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - File Type
    /// </summary>
    public int FileType
    {
      get
      {
        return m_FileType;
      }
      set
      {
        // FileType starts at 2 after initVariables. Nothing here says which FILE_ group the number
        // belongs to; the setter only tracks whether it changed.
        if (m_FileType != value)
          m_Dirty = true;

        m_FileType = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - File Extension
    /// </summary>
    public int FileExtension
    {
      get
      {
        return m_FileExtension;
      }
      set
      {
        if (m_FileExtension != value)
          m_Dirty = true;

        m_FileExtension = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Page Layout
    /// </summary>
    public int PageLayout
    {
      get
      {
        return m_PageLayout;
      }
      set
      {
        if (m_PageLayout != value)
          m_Dirty = true;

        m_PageLayout = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Rows
    /// </summary>
    public int Rows
    {
      get
      {
        return m_Rows;
      }
      set
      {
        if (m_Rows != value)
          m_Dirty = true;

        m_Rows = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Columns
    /// </summary>
    public int Columns
    {
      get
      {
        return m_Columns;
      }
      set
      {
        if (m_Columns != value)
          m_Dirty = true;

        m_Columns = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Path
    /// </summary>
    public string Path
    {
      get
      {
        // This is a lazy default. A null path is replaced by resource string 35551 and stored, so
        // later reads return it without another lookup. The write goes to the field directly, so
        // it does not mark the object changed.
        if (m_Path == null)
          m_Path = App.Native.ResourceStrings.GetString(35551);

        return m_Path;
      }
      set
      {
        // Setting the path to null marks a change if a path was held before. The next read then
        // fills it again from the resource string.
        if (m_Path != value)
          m_Dirty = true;

        m_Path = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Deskew
    /// </summary>
    public bool Deskew
    {
      get
      {
        return m_Deskew;
      }
      set
      {
        if (m_Deskew != value)
          m_Dirty = true;

        m_Deskew = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Auto Crop
    /// </summary>
    public bool AutoCrop
    {
      get
      {
        return m_AutoCrop;
      }
      set
      {
        if (m_AutoCrop != value)
          m_Dirty = true;

        m_AutoCrop = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Source
    /// </summary>
    public string Source
    {
      get
      {
        return m_Source;
      }
      set
      {
        // Source is stored without change tracking, so switching the scan source alone leaves
        // Dirty as it was.
        m_Source = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - ShowUI
    /// </summary>
    public bool ShowUI
    {
      get
      {
        return m_ShowUI;
      }
      set
      {
        if (m_ShowUI != value)
          m_Dirty = true;

        m_ShowUI = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Dirty Flag!
    /// </summary>
    public bool Dirty
    {
      get
      {
        return m_Dirty;
      }
      set
      {
        // This is the only place the flag is cleared. It stores the value unconditionally; both
        // constructors and Duplicate go through it to report an unchanged object.
        m_Dirty = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Use Rows and Columns
    /// </summary>
    public bool UseRowsCols
    {
      get
      {
        return m_UseRowsCols;
      }
      set
      {
        if (m_UseRowsCols != value)
          m_Dirty = true;

        m_UseRowsCols = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Auto Correct
    /// </summary>
    public bool AutoCorrect
    {
      get
      {
        return m_AutoCorrect;
      }
      set
      {
        if (m_AutoCorrect != value)
          m_Dirty = true;

        m_AutoCorrect = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Blank Page Removal
    /// </summary>
    public bool BlankPageRemoval
    {
      get
      {
        return m_BlankPageRemoval;
      }
      set
      {
        if (m_BlankPageRemoval != value)
          m_Dirty = true;

        m_BlankPageRemoval = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Rotate Duplex
    /// </summary>
    public bool RotateDuplex
    {
      get
      {
        return m_RotateDuplex;
      }
      set
      {
        if (m_RotateDuplex != value)
          m_Dirty = true;

        m_RotateDuplex = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Angle
    /// </summary>
    public int Angle
    {
      get
      {
        return m_Angle;
      }
      set
      {
        // Any int is accepted and tracked. No range or step is enforced on the angle here.
        if (m_Angle != value)
          m_Dirty = true;

        m_Angle = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - No Limit
    /// </summary>
    public bool NoLimit
    {
      get
      {
        return m_NoLimit;
      }
      set
      {
        if (m_NoLimit != value)
          m_Dirty = true;

        m_NoLimit = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Auto Print
    /// </summary>
    public bool AutoPrint
    {
      get
      {
        return m_AutoPrint;
      }
      set
      {
        if (m_AutoPrint != value)
          m_Dirty = true;

        m_AutoPrint = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Printer
    /// </summary>
    public string Printer
    {
      get
      {
        return m_Printer;
      }
      set
      {
        // Change tracking runs only while the current printer is non-null. If m_Printer is null,
        // the assignment is stored silently. For example, setting null and then "X" marks a change
        // only on the first step, provided the old value differed from null.
        if (m_Printer != null)
        {
          if (m_Printer != value)
            m_Dirty = true;
        }
        
        m_Printer = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - FTP
    /// </summary>
    public bool FTP
    {
      get
      {
        return m_FTP;
      }
      set
      {
        if (m_FTP != value)
          m_Dirty = true;

        m_FTP = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - GetActualDPI
    /// </summary>
    public int GetActualDPI()
    {
      // 300 is the fallback. DPI_DEFAULT (0) and any value outside 0 to 5 have no case below, so
      // they give 300, the same as DPI_300.
      int DPIValue = 300;
      // The switch reads the DPI property and maps each index to its resolution; for example,
      // DPI_600 (5) returns 600. Nothing is stored back, and Dirty is not touched.
      switch (DPI)
      {
        case PritaTra.QuickScanSettings.DPI_100:
          DPIValue = 100;
          break;
        case PritaTra.QuickScanSettings.DPI_200:
          DPIValue = 200;
          break;
        case PritaTra.QuickScanSettings.DPI_150:
          DPIValue = 150;
          break;
        case PritaTra.QuickScanSettings.DPI_300:
          DPIValue = 300;
          break;
        case PritaTra.QuickScanSettings.DPI_600:
          DPIValue = 600;
          break;
      }
      return DPIValue;
    }

    /// <summary>
    /// QuickScan Setting - Auto Add Pages
    /// </summary>
    public bool AutoAddPages
    {
      get
      {
        return m_AutoAddPages;
      }
      set
      {
        if (m_AutoAddPages != value)
          m_Dirty = true;

        m_AutoAddPages = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Email Address 
    /// </summary>
    public string EmailAddress
    {
      get
      {
        return m_EmailAddress;
      }
      set
      {
        if(m_EmailAddress != value)
          m_Dirty = true;

        m_EmailAddress = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Email
    /// </summary>
    public bool Email
    {
      get
      {
        // This flag turns email on or off, separate from EmailAddress. It is backed by m_UseEmail,
        // and Duplicate copies it through this property.
        return m_UseEmail;
      }
      set
      {
        if (m_UseEmail != value)
          m_Dirty = true;

        m_UseEmail = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Email Use SSL
    /// </summary>
    public bool EmailUseSSL
    {
      get
      {
        return m_EmailUseSSL;
      }
      set
      {
        if (m_EmailUseSSL != value)
          m_Dirty = true;

        m_EmailUseSSL = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Email Port 
    /// </summary>
    public int EmailPort
    {
      get
      {
        return m_EmailPort;
      }
      set
      {
        // A new object holds port 0 because initVariables replaces the field initializer of 25.
        // The setter accepts any int.
        if (m_EmailPort != value)
          m_Dirty = true;

        m_EmailPort = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Email Subject 
    /// </summary>
    public string EmailSubject
    {
      get
      {
        return m_EmailSubject;
      }
      set
      {
        if (m_EmailSubject != value)
          m_Dirty = true;

        m_EmailSubject = value;
      }
    }

    /// <summary>
    ///  QuickScan Setting - BarCode 2D
    /// </summary>
    public bool PerformBarcode2d
    {
      get
      {
        return m_Barcode2dPerform;
      }
      set
      {
        if (m_Barcode2dPerform != value)
          m_Dirty = true;

        m_Barcode2dPerform = value;
      }
    }


    /// <summary>
    /// QuickScan Setting - Barcode 2d Display
    /// </summary>
    public bool Barcode2dDisplay
    {
      get
      {
        return m_Barcode2dDisplay;
      }
      set
      {
        if (m_Barcode2dDisplay != value)
          m_Dirty = true;

        m_Barcode2dDisplay = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Barcode 2d Database
    /// </summary>
    public bool Barcode2dDatabase
    {
      get
      {
        return m_Barcode2dDatabase;
      }
      set
      {
        if (m_Barcode2dDatabase != value)
          m_Dirty = true;

        m_Barcode2dDatabase = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Barcode 2d Csv
    /// </summary>
    public bool Barcode2dCsv
    {
      get
      {
        return m_Barcode2dCSV;
      }
      set
      {
        if (m_Barcode2dCSV != value)
          m_Dirty = true;

        m_Barcode2dCSV = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Barcode 2d Face Detection
    /// </summary>
    public bool Barcode2dFaceDetect
    {
      get
      {
        return m_Barcode2dFaceDetect;
      }
      set
      {
        if (m_Barcode2dFaceDetect != value)
          m_Dirty = true;

        m_Barcode2dFaceDetect = value;
      }
    }


    /// <summary>
    /// QuickScan Setting - Detect 2D bar codes only - discard the rest
    /// </summary>
    public bool Detect2dBarcodesOnly
    {
      get
      {
        return m_Detect2dBarcodesOnly;
      }
      set
      {
        if (m_Detect2dBarcodesOnly != value)
          m_Dirty = true;

        m_Detect2dBarcodesOnly = value;
      }
    }

    /// <summary>
    /// QuickScan Setting - Face Img size same as Bar Code Side
    /// </summary>
    public bool FaceImgSizeOppBarcodeSide
    {
      get
      {
        return m_FaceImgSizeOppBarcodeSide;
      }
      set
      {
        if (m_FaceImgSizeOppBarcodeSide != value)
          m_Dirty = true;

        m_FaceImgSizeOppBarcodeSide = value;
      }
    }

    /// <summary>
    ///  Integration - Use my users document directory
    /// </summary>
    public bool UsersDocumentDirectory
    {
      get
      {
        return m_UsersDocumentDirectory;
      }
      set
      {
        if (m_UsersDocumentDirectory != value)
          m_Dirty = true;

        m_UsersDocumentDirectory = value;
      }
    }

    /// <summary>
    /// Lanrevia Integration - Copy To Clipboard
    /// </summary>
    public bool CopyToClipboard
    {
      get
      {
        return m_CopyToClipboard;
      }
      set
      {
        if (m_CopyToClipboard != value)
          m_Dirty = true;

        m_CopyToClipboard = value;
      }
    }

    /// <summary>
    /// Lanrevia Integration - Patient Choosen as current
    /// </summary>
    public bool PatientCurrent
    {
      get
      {
        return m_PatientCurrent;
      }
      set
      {
        if (m_PatientCurrent != value)
          m_Dirty = true;

        m_PatientCurrent = value;
      }
    }
    

    /// <summary>
    /// Lanrevia Integration - Patient Prompted
    /// </summary>
    public bool PatientPrompted
    {
      get
      {
        return m_PatientPrompted;
      }
      set
      {
        if (m_PatientPrompted != value)
          m_Dirty = true;

        m_PatientPrompted = value;
      }
    }
    
    /// <summary>
    /// Lanrevia Integration - Document Class Automatic
    /// </summary>
    public bool DocumentClassAutomatic
    {
      get
      {
        return m_DocumentClassAutomatic;
      }
      set
      {
        if (m_DocumentClassAutomatic != value)
          m_Dirty = true;
				m_DocumentClassAutomatic = value;
      }
    }    

    /// <summary>
    /// Lanrevia Integration - Document Class Prompted
    /// </summary>
    public bool DocumentClassPrompted
    {
      get
      {
        return m_DocumentClassPrompted;
      }
      set
      {
        if (m_DocumentClassPrompted != value)
          m_Dirty = true;

				m_DocumentClassPrompted = value;
      }
    }

	  /// <summary>
		/// Lanrevia Integration - Document Class Chosen
		/// </summary>
	  public string DocumentClassChosen
	  {
		  get
		  {
			  return m_DocumentClassChosen;
		  }
		  set
		  {
			  // The chosen document class starts as String.Empty and is compared by content, so
			  // assigning another empty string does not mark a change.
			  if (m_DocumentClassChosen != value)
				  m_Dirty = true;

				m_DocumentClassChosen = value;
		  }
		}

		/// <summary>
		/// Integration - Document Leave In Review - No
		/// </summary>
		public bool LeaveInReviewNo
	  {
		  get
		  {
			  return m_LeaveInReviewNo;
		  }
		  set
		  {
			  // Setting No does not clear Yes or Prompted. Keeping exactly one of the three true
			  // is not enforced in this class.
			  if (m_LeaveInReviewNo != value)
				  m_Dirty = true;

				m_LeaveInReviewNo = value;
		  }
		}

		/// <summary>
		/// Integration - Document Leave In Review - Yes
		/// </summary>
		public bool LeaveInReviewYes
	  {
		  get
		  {
			  return m_LeaveInReviewYes;
		  }
		  set
		  {
			  if (m_LeaveInReviewYes != value)
				  m_Dirty = true;

				m_LeaveInReviewYes = value;
		  }
		}

		/// <summary>
		/// Integration - Document Leave In Review - Prompt
		/// </summary>
		public bool LeaveInReviewPrompted
	  {
		  get
		  {
			  return m_LeaveInReviewPrompted;
		  }
		  set
		  {
			  if (m_LeaveInReviewPrompted != value)
				  m_Dirty = true;

				m_LeaveInReviewPrompted = value;
		  }
		}

		/// <summary>
		/// Integration - Face Image Upload
		/// </summary>
		public int UploadFaceImage
    {
      get
      {
        return m_uploadFaceImage;
      }
      set
      {
        // Codes come from the UPLOAD_FACE_IMAGE constants, where the existing comment calls them
        // radio-button indices, but any int is stored and tracked.
        if (m_uploadFaceImage != value)
          m_Dirty = true;

        m_uploadFaceImage = value;
      }
    }

    /// <summary>
    /// Integration - Auto Rotate
    /// </summary>
    public bool AutoRotate
    {
      get
      {
        return m_AutoRotate;
      }
      set
      {
        if (m_AutoRotate != value)
          m_Dirty = true;

        m_AutoRotate = value;
      }
    }


    /// <summary>
    /// Integration - Keep local copy
    /// </summary>
    public bool KeepLocalCopy
    {
      get
      {
        return m_KeepLocalCopy;
      }
      set
      {
        if (m_KeepLocalCopy != value)
          m_Dirty = true;

        m_KeepLocalCopy = value;
      }
    }

    /// <summary>
    /// Athena - Enable Athena
    /// </summary>
    public bool EnableAthena
    {
      get
      {
        return m_EnableAthena;
      }
      set
      {
        // A plain tracked flag that starts false; Duplicate copies it through this setter.
        if (m_EnableAthena != value)
          m_Dirty = true;

        m_EnableAthena = value;
      }
    }

    /// <summary>
    /// PC Users Document Directory
    /// </summary>
    private string getDocumentDirectory()
    {
      // The result is the Documents folder when it exists, else the configured Path.
      string retVal = String.Empty;

      // The try covers a missing USERPROFILE variable. GetEnvironmentVariable then returns null,
      // Path.Combine throws ArgumentNullException, and the catch falls back to the configured
      // Path.
      try
      {
        // System.IO.Path is spelled out because, inside this class, the plain name Path means the
        // Path property. The result is the profile folder with "Documents" appended.
        string windowsUserDirectory = System.IO.Path.Combine(Environment.GetEnvironmentVariable("USERPROFILE"), "Documents");
        // If the profile exists but has no Documents folder, the caller gets the configured Path.
        if ( (String.IsNullOrEmpty(windowsUserDirectory) == false) && 
             (Directory.Exists(windowsUserDirectory)) )
        {
          // The folder exists, so the caller gets the profile's Documents folder instead of the
          // stored Path. The stored Path itself is not changed.
          retVal = windowsUserDirectory;
        }
        else
          retVal = Path;
      }
      catch (Exception)
      {
        // Any exception, not only a missing variable, returns the Path property. That read may
        // itself load and store the resource string if the path is null.
        return Path;
      }

      // retVal is always assigned in one of the branches above, so the String.Empty it started
      // with is never returned.
      return retVal;
    }

    /// <summary>
    /// open/get the Path variable and return the path wheter it
    /// is pointing to the Documents Folder or the passed path
    /// </summary>
    /// <returns>the Path variable</returns>
    public string getPath()
    {
      // For example, with UsersDocumentDirectory true and an existing Documents folder under the
      // profile, the result is that folder; with the flag false, the result is Path. Neither
      // branch changes the stored path, apart from the Path getter's lazy load.
      if (UsersDocumentDirectory == false)
        return Path;
      else
        return getDocumentDirectory();
    }
      
  }
}
