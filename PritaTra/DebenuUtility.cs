/*
 * Converts between image files and PDFs with the PDFLibrary wrapper. One path draws a single image
 * onto a page sized to fit it and returns the saved PDF bytes. The other renders each PDF page at
 * 300 dpi, stacks the pages top to bottom into one bitmap, and can then encode that bitmap as
 * JPEG. Both methods that load the library build it from the DLL beside the executing assembly and
 * call UnlockKey first. They catch any exception and return null, which is also the result when
 * the library does not load.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.IO;

using DebenuPDFLibraryDLL1011;
using System.Drawing.Imaging;

namespace PritaTra
{
    public class DebenuUtility
    {
        public DebenuUtility()
        {

        }

        #region Image(JPEG) to PDF
        /// <summary>
        /// Converts image into PDF.
        /// </summary>
        /// <param name="strFileName">Provide image file name along with path to convert it into PDF</param>
        /// <returns>Byte() of PDF</returns>        
        public static byte[] ConvertJpegToPdf(string strFileName)
        {
            byte[] pdfBytes = null;
            try
            {
                // The DLL path is the executing assembly's folder joined with
                // PdfTask.DebenuPDFLibraryDLL, so the DLL must sit beside this assembly.
                PDFLibrary objPDFLibrary = new PDFLibrary(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), PdfTask.DebenuPDFLibraryDLL));

                // When the library does not load, pdfBytes stays null and that null is returned.
                if (objPDFLibrary.LibraryLoaded())
                {
                    objPDFLibrary.UnlockKey(PdfTask.DebenuPDFLibraryUnlockKey);

                    int iImageID = objPDFLibrary.AddImageFromFile(strFileName, 0);

                    objPDFLibrary.SelectImage(iImageID);

                    int iImageHRes = objPDFLibrary.ImageHorizontalResolution();
                    int iImageVRes = objPDFLibrary.ImageVerticalResolution();

                    // A reported resolution of 0 is replaced by 72, which avoids dividing by zero
                    // below and makes one pixel equal one point.
                    if (iImageHRes == 0)
                        iImageHRes = 72;

                    if (iImageVRes == 0)
                        iImageVRes = 72;

                    // Calculate the size of the image in postscript points

                    double dblImageWidthPoints = ((double)objPDFLibrary.ImageWidth() / iImageHRes) * 72;
                    // Points are pixels divided by dpi, times 72. For example, 2550 x 3300 pixels
                    // at 300 dpi gives 612 x 792 points, and the page is set to that size.
                    double dblImageHeightPoints = ((double)objPDFLibrary.ImageHeight() / iImageVRes) * 72;


                    objPDFLibrary.SetPageDimensions(dblImageWidthPoints, dblImageHeightPoints);
                    objPDFLibrary.SetOrigin(1);
                    // Drawing at 0,0 with the full page width and height makes the image fill the
                    // page exactly.
                    objPDFLibrary.DrawImage(0, 0, dblImageWidthPoints, dblImageHeightPoints);

                    pdfBytes = objPDFLibrary.SaveToString();

                }
                return pdfBytes;
            }
            catch (Exception)
            {
                // Any exception returns null, the same as an unloaded library, so callers cannot
                // tell the two apart.
                return null;
            }
        }

        #endregion


        #region ================[ Convert PDF to Image(JPEG) ]================

        /// <summary>
        /// To Convert given PDF file to a single JPEG image with all pages stacked vertically
        /// </summary>
        /// <param name="strFileName">Provide PDF file name along with path to convert it into JPEG</param>
        /// <returns>Byte() of Image</returns>
        public static byte[] ConvertPdfToJpeg(string strFileName)
        {
            byte[] imageBytes = null;
            // A null bitmap from ConvertPdfToBitmap skips encoding, and null is returned.
            Bitmap bmpOutputImage = ConvertPdfToBitmap(strFileName);
            if (bmpOutputImage != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    bmpOutputImage.Save(ms, ImageFormat.Jpeg);
                    imageBytes = ms.ToArray();
                }
                // The bitmap is disposed once encoded, since the caller only receives the JPEG
                // bytes.
                bmpOutputImage.Dispose();
            }
            return imageBytes;
        }
        #endregion


        #region ================[ Convert PDF to Bitmap ]================

        /// <summary>
        /// To Convert given PDF file to a single Bitmap, rendering every page at 300 dpi
        /// </summary>
        /// <param name="strFileName">Provide PDF file name along with path to convert it into Bitmap</param>
        /// <returns>Bitmap of all pages</returns>
        public static Bitmap ConvertPdfToBitmap(string strFileName)
        {
            Bitmap bmpImage = null;

            try
            {
                string strDebenuDll = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), PdfTask.DebenuPDFLibraryDLL);

                List<Bitmap> lstBitmap = new List<Bitmap>();

                PDFLibrary objLibrary = new PDFLibrary(strDebenuDll);

                if (objLibrary.LibraryLoaded())
                {
                    int iResult = objLibrary.UnlockKey(PdfTask.DebenuPDFLibraryUnlockKey);
                    // The password is empty, so a password-protected PDF will not load, and a file
                    // that does not load gives null.
                    int iErrorCode = objLibrary.LoadFromFile(strFileName, string.Empty);
                    if (iErrorCode != 1) return null;
                    // Pages are numbered from 1 to PageCount inclusive.
                    int iPageCount = objLibrary.PageCount();
                    for (int i = 1; i <= iPageCount; i++)
                    {
                        // Each page comes back as encoded image bytes rendered at 300 and is
                        // decoded into a Bitmap.
                        Bitmap objBitmap = (Bitmap)System.Drawing.Image.FromStream(new MemoryStream(objLibrary.RenderPageToString(300, i, 0)));
                        // The resolution is set to match the render, so each page and the stacked
                        // output report the same dpi.
                        objBitmap.SetResolution(300, 300);
                        lstBitmap.Add(objBitmap);
                    }
                    // With zero pages the list is empty, the combiner's width lookup fails inside
                    // its own catch, and null comes back.
                    bmpImage = GetLanreviaScanningImage(lstBitmap, 300);
                    // Page bitmaps are disposed after combining, as their pixels have already been
                    // drawn into the output.
                    foreach (Bitmap page in lstBitmap)
                        page.Dispose();
                }

                return bmpImage;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Combines page images into one image, stacked vertically
        /// </summary>
        private static Bitmap GetLanreviaScanningImage(List<Bitmap> lstBitmap, float dpi)
        {
            Bitmap outputFileImage = null;
            Graphics imageGraph = null;
            try
            {
                List<int> imageWidth = new List<int>();
                int displayPageCounter = 0;
                int imageHeight = 0;

                foreach (Image image in lstBitmap)
                {
                    imageWidth.Add(image.Width);
                    imageHeight += image.Height;
                }
                // After sorting, the last width is the widest page and sets the canvas width,
                // while the height is the sum of all page heights. For example, pages of 2550x3300
                // and 3300x2550 give a 3300 x 5850 canvas.
                imageWidth.Sort();

                outputFileImage = new Bitmap(imageWidth[imageWidth.Count - 1], imageHeight);
                outputFileImage.SetResolution(dpi, dpi);

                imageGraph = Graphics.FromImage(outputFileImage);
                // The AppWorkspace fill shows to the right of any page narrower than the widest.
                imageGraph.Clear(System.Drawing.SystemColors.AppWorkspace);

                foreach (Bitmap image in lstBitmap)
                {
                    // imageHeight is reused as the running y offset and reset to the first page's
                    // height. With heights 3300 and 2550, page two lands at y 3300 and the offset
                    // ends at 5850.
                    if (displayPageCounter == 0)
                    {
                        imageGraph.DrawImage(image, new System.Drawing.Point(0, 0));
                        displayPageCounter = displayPageCounter + 1;
                        imageHeight = image.Height;
                    }
                    else
                    {
                        imageGraph.DrawImage(image, new System.Drawing.Point(0, imageHeight));
                        imageHeight += image.Height;
                    }
                }
                imageGraph.Dispose();
                return outputFileImage;
            }
            catch (Exception)
            {
                // On failure, including an empty list where index -1 throws, the partly built
                // objects are disposed and null is returned.
                imageGraph?.Dispose();
                outputFileImage?.Dispose();
                return null;
            }
        }
        #endregion

    }
}
