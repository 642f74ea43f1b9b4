/*
 * Holds the library DLL file name and unlock key that the PritaTra classes use to load and unlock
 * PDFLibrary.
 */
namespace PritaTra
{
    public class PdfTask
    { 
        public const string DebenuPDFLibraryDLL = "DebenuPDFLibraryDLL1011.dll";
        public static readonly string DebenuPDFLibraryUnlockKey = "YOUR-PDF-LIBRARY-LICENSE-KEY";

        #region ================[ GLOBAL PRIVATE DECLARATION ]================
        public PdfTask()
        {
        }
        #endregion 
    }
}
