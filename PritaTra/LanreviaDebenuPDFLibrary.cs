/*
 * Creates a PDFLibrary from the DLL beside the executing assembly and calls UnlockKey on it when
 * it loads, then hands the instance to the caller.
 */
using DebenuPDFLibraryDLL1011;
using System.Reflection;
using System.IO;

namespace PritaTra
{
    public class LanreviaDebenuPDFLibrary
    {
        #region ================[ GLOBAL PRIVATE DECLARATION ]================
        PDFLibrary objPDFLibrary;
        string strDebenuDllPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), PdfTask.DebenuPDFLibraryDLL);
        #endregion

        #region ================[ FUNCTIONS/METHODS   ]================

        #endregion

        public LanreviaDebenuPDFLibrary()
        {
        }

        public PDFLibrary GetPDFLibrary()
        {
            // Each call replaces objPDFLibrary with a new instance; an instance that failed to
            // load is still returned, without UnlockKey.
            objPDFLibrary = new PDFLibrary(this.strDebenuDllPath);
            if (objPDFLibrary.LibraryLoaded())
            {
                int iResult = objPDFLibrary.UnlockKey(PdfTask.DebenuPDFLibraryUnlockKey);
            }
            return objPDFLibrary;
        }
    }
}
