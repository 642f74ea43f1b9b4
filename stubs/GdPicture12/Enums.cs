// Stand-in for the GdPicture 12 imaging SDK (not served): the status values and enums that the
// library's code names. Values follow the TWAIN specification where it has one.
namespace GdPicture12
{
    public enum GdPictureStatus
    {
        OK = 0,
        InvalidParameter = 2
    }

    public enum TiffCompression
    {
        TiffCompressionAUTO = -1
    }

    public enum PrintAlignment
    {
        PrintAlignmentTopLeft = 0,
        PrintAlignmentCenter = 1
    }

    public enum ReferencePoint
    {
        ReferencePointTopLeft = 0,
        ReferencePointTopRight = 1,
        ReferencePointBottomLeft = 2,
        ReferencePointBottomRight = 3
    }

    public enum FontStyle
    {
        FontStyleRegular = 0
    }

    public enum TwainStatus
    {
        TWAIN_SM_OPENED = 3,
        TWAIN_SOURCE_OPEN = 4,
        TWAIN_SOURCE_ENABLED = 5,
        TWAIN_TRANSFER_READY = 6
    }

    public enum TwainCapabilities
    {
        ICAP_UNITS = 0x0102,
        ICAP_PHYSICALWIDTH = 0x1111
    }

    public enum TwainItemTypes
    {
        TWTY_UINT16 = 4,
        TWTY_BOOL = 6
    }

    public enum TwainPixelType
    {
        TWPT_BW = 0,
        TWPT_GRAY = 1,
        TWPT_RGB = 2
    }

    public enum TwainPaperSize
    {
        NONE = 0,
        A4 = 1,
        USLETTER = 3,
        USLEGAL = 4,
        A5 = 5,
        USEXECUTIVE = 10,
        A6 = 13,
        ISOB5 = 43,
        USSTATEMENT = 52,
        BUSINESSCARD = 53,
        MAXSIZE = 54
    }

    /// <summary>
    /// Registration of the SDK's licence key. The stand-in accepts no key.
    /// </summary>
    public class LicenseManager
    {
        public bool RegisterKEY(string key)
        {
            return false;
        }
    }
}
