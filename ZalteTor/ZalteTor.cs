/*
 * Wraps one GdPicture imaging object to deskew, auto-crop, stretch contrast, rotate, load, save,
 * print and tile images, and uses an Accord Haar cascade to find faces in bitmaps. Images are
 * integer handles issued by Imaging, and 0 marks a failed load or import. Deskew, AutoCrop and
 * Print work on cloned handles and release them when done. Save and SaveMultiPagePDF write to the
 * requested path first; only when that fails and AllowServiceToWrite is set do they write under
 * the user's Personal folder and ask the service client to copy the file back. Most public methods
 * clear LastError on entry, and catch blocks store the exception text there.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using GdPicture12;
using Accord.Vision.Detection;
using Accord.Vision.Detection.Cascades;
using LanreviaNuanceSearchablePDF;
using AssemblyLoading;

namespace ZalteTor
{
    /// <summary>
    /// The constructor registers the imaging licence and opens a service client for each instance;
    /// every method then shares the Imaging object and the LastError text.
    /// </summary>
    public class ZalteTor
    {

        /// <summary>
        /// These are bit flags: callers combine them with | and Deskew tests each with &amp;, so
        /// IP_NONE (0) skips both optional filters.
        /// </summary>
        public const int IP_DESPECKLE = 1;//	Apply despeckle
        public const int IP_EDGE = 2;//	Apply edge enhancement
        public const int IP_NONE = 0;//	no fixes

        /// <summary>
        /// InternalSave switches on single values, so FILE_SEARCHABLE_PDF or a combined value
        /// matches no case there and returns false; searchable output goes through
        /// SaveNuanceSearchablePDF instead.
        /// </summary>
        public const int FILE_JPG = 1;
        public const int FILE_TIF = 2;
        public const int FILE_PDF = 4;
        public const int FILE_SEARCHABLE_PDF = 8;

        public const int BACKGROUND_BLACK = 1;
        public const int BACKGROUND_WHITE = 2;
        /// <summary>
        /// Target length of the longer side in Resize, e.g. 1600x1200 becomes 400x300.
        /// </summary>
        private const int RESIZE_WIDTH = 400;

        #region Public member variables...

        /// <summary>
        /// Handles returned by this object are plain ints; Load and ConvertToGrayscale treat 0 as
        /// failure.
        /// </summary>
        public GdPicture12.GdPictureImaging Imaging = new GdPicture12.GdPictureImaging();

        /// <summary>
        /// Holds the full ex.ToString() text from the most recent caught exception, or "" after a
        /// call that reset it.
        /// </summary>
        private string _sLastError = "";
        /// <summary>
        /// While false (the default), Save and SaveMultiPagePDF return false right after a failed
        /// direct write, without trying the fallback folder.
        /// </summary>
        private bool _bAllowServiceToWrite = false;
        /// <summary>
        /// Read from the string table once per process and handed to each instance's service
        /// client.
        /// </summary>
        private static readonly string ServiceLocalAddress = StringTable.GetString( 189 );

        private const int MAX_ANGLES_TO_CHECK_FOR_DESKEW = 2;

        /// <summary>
        /// Its only use here is copying a fallback file from the Personal folder back to the path
        /// the caller asked for.
        /// </summary>
        private ServiceClientHelper _serviceContractClient = null;
        #endregion

        #region Constructor...
        /// <summary>
        /// Licence registration comes first so that later imaging calls run licensed; its boolean
        /// result is kept in bLR.
        /// </summary>
        public ZalteTor()
        {
            _bAllowServiceToWrite = false;
            _sLastError = "";
            LicenseManager lm = new GdPicture12.LicenseManager();
            bool bLR = lm.RegisterKEY( StringTable.GetString( 112 ) );

            //Use for local execution
            _serviceContractClient = new ServiceClientHelper( ServiceLocalAddress );
        }
        #endregion

        /// <summary>
        /// Callers may also overwrite the text; the methods only reset it at their start or set it
        /// in a catch.
        /// </summary>
        public string LastError
        {
            get
            {
                return _sLastError;
            }
            set
            {
                _sLastError = value;
            }
        }

        /// <summary>
        /// Scales the handle in place so its longer side becomes RESIZE_WIDTH while keeping the
        /// aspect ratio; square images take the else branch, and the return value is not read by
        /// Deskew.
        /// </summary>
        private double Resize( int img )
        {
            int w = Imaging.GetWidth( img );
            int h = Imaging.GetHeight( img );

            int nw, nh;
            double xFactor = 0;
            double ratio = (double)w / h;
            if( w > h )
            {
                nw = RESIZE_WIDTH;
                // Truncation to int: 1600x1200 gives ratio 1.333 and nh = (int)(400 / 1.333) =
                // 300; a portrait 1000x2000 goes to the else branch and gives nw = (int)(400 *
                // 0.5) = 200.
                nh = (int)( nw / ratio );
                xFactor = ( (double)nw / RESIZE_WIDTH );
            }
            else
            {
                nh = RESIZE_WIDTH;
                nw = (int)( nh * ratio );
                xFactor = ( (double)nh / RESIZE_WIDTH );
            }

            Imaging.Resize( img, nw, nh, InterpolationMode.HighQualityBicubic );
            return xFactor;
        }

        /// <summary>
        /// Measures skew on a shrunk, grayscale, filtered clone and rotates the caller's image by
        /// the result, so the caller's image keeps its size. level is an IP_ bitmask that defaults
        /// to both filters. Returns true in every path.
        /// </summary>
        public bool Deskew( int image, int maxAngle, int level = IP_DESPECKLE | IP_EDGE )
        {
            _sLastError = "";

            // The clone takes all preprocessing and is released at the end, so only the final
            // RotateAngle touches the caller's handle.
            int img = Imaging.CreateClonedGdPictureImage( image );
            // Measuring on a copy whose longer side is 400 pixels keeps the skew search cheap;
            // scaling both sides by one factor keeps line angles, so the result needs no
            // rescaling.
            Resize( img );

            Imaging.FxGrayscale( img );

            if( ( level & IP_DESPECKLE ) == IP_DESPECKLE )
                Imaging.FxDespeckle( img );

            // The Gaussian filter with parameter 5 runs whatever level says; only despeckle and
            // edge enhancement depend on the flags.
            Imaging.FxGaussian( img, 5 );

            if( ( level & IP_EDGE ) == IP_EDGE )
            {
                Imaging.FxEdgeEnhance( img );
            }

            // The chosen value becomes the second argument of the final GetSkewAngle call below.
            int angle = FindBestDelta( img );

            float fSkewAngle = (float)Imaging.GetSkewAngle( img, angle, 0.25F, true );
            // Maps the reading to 360 minus it before folding: a reading of 3 becomes 357 and then
            // -3, while -3 becomes 363, drops one whole turn to 3, and stays 3.
            fSkewAngle = 360 - fSkewAngle;
            if( fSkewAngle > 360 )
            {
                // n counts whole turns, truncated by the int cast, so 725 loses 720 and becomes 5.
                int n = (int)fSkewAngle / 360;
                fSkewAngle -= ( n * 360 );
            }
            // Folds the angle to a small correction near an axis: 320 becomes -40, 272 becomes 2,
            // 300 becomes 30, 93 becomes 3 and 50 becomes -40; values from 0 to 45 pass through
            // unchanged.
            if( fSkewAngle >= 315 )
                fSkewAngle -= 360;
            else if( fSkewAngle >= 270 )
                fSkewAngle -= 270;
            else if( fSkewAngle > 45 )
                fSkewAngle -= 90;
            else if( fSkewAngle < -45 )
                fSkewAngle += 90;


            // Corrections larger than maxAngle are discarded rather than clamped: with maxAngle 5
            // a folded -7 becomes 0, and the rotation below is then by zero degrees.
            if( Math.Abs( fSkewAngle ) > maxAngle )
                fSkewAngle = 0;

            // The caller's handle is rotated, not the analysed clone.
            Imaging.RotateAngle( image, fSkewAngle );

            Imaging.ReleaseGdPictureImage( img );
            return true;
        }

        /// <summary>
        /// Tries GetSkewAngle with 10, 30, 50, 70 and 90 and keeps the value that gave the largest
        /// absolute angle. Only a strictly larger angle replaces the current pick, so ties keep the
        /// earlier value. For example, readings 0, 1.2, 0.8, 1.2, 0 select 30.
        /// </summary>
        private int FindBestDelta( int img )
        {
            float maxDiff = 0;

            float f;
            float fSkew = 0F;
            int iSelectedDelta = 0;

            for( int delta = 10; delta <= 100; delta += 20 )
            {
                fSkew = (float)Imaging.GetSkewAngle( img, delta );
                f = Math.Abs( fSkew );
                if( f > maxDiff )
                {
                    iSelectedDelta = delta;
                    maxDiff = f;
                }
            }
            // Runs only when every first-pass reading was exactly 0, because maxDiff stays 0 and
            // nothing beats it; if the second pass is also all zero, 5 is returned.
            if( iSelectedDelta == 0 )
            {
                for( int delta = 20; delta <= 100; delta += 20 )
                {
                    fSkew = (float)Imaging.GetSkewAngle( img, delta );
                    f = Math.Abs( fSkew );
                    if( f > maxDiff )
                    {
                        iSelectedDelta = delta;
                        maxDiff = f;
                    }
                }
            }

            if( iSelectedDelta == 0 )
                iSelectedDelta = 5;

            return iSelectedDelta;
        }

        /// <summary>
        /// Writes one handle in the format picked by type. modifier goes only to SaveAsJPEG, TIFF
        /// uses automatic compression, and the PDF gets empty metadata except a subject from the
        /// string table. Returns false on an empty path, an unmatched type, a non-OK status or an
        /// exception, which is stored in LastError.
        /// </summary>
        public bool InternalSave( int image, string path, int type, int modifier )
        {
            // Returns before LastError is cleared, so an empty path leaves the previous error text
            // in place.
            if( path.Length == 0 ) return false;

            _sLastError = "";
            try
            {
                var success = false;
                switch( type )
                {
                    case FILE_JPG:
                        if( Imaging.SaveAsJPEG( image, path, modifier ) == GdPictureStatus.OK ) success = true;
                        break;
                    case FILE_TIF:
                        if( Imaging.SaveAsTIFF( image, path, TiffCompression.TiffCompressionAUTO ) == GdPictureStatus.OK )  success = true;
                        break;
                    case FILE_PDF:
                        {
                            string author = "";
                            string creator = "";
                            string keywords = "";
                            string title = "";
                            string subject = StringTable.GetString( 51 );
                            GdPictureStatus stat = Imaging.SaveAsPDF( image, path, true, author, creator, keywords, title, subject );
                            if( stat == GdPictureStatus.OK )
                            {
                                success = true;
                            }
                            break;
                        }
                }
                return success;
            }
            catch( Exception ex )
            {
                _sLastError = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Tries a direct write and returns true if it works. Otherwise it builds a fallback path
        /// under the Personal folder. Only with AllowServiceToWrite set does it write there and
        /// have the service copy the file to the original path, returning the result of that copy.
        /// </summary>
        public bool Save( int image, string path, int type, int modifier )
        {
            if( path.Length == 0 ) return false;

            _sLastError = "";

            try
            {
                string dir = System.IO.Path.GetDirectoryName( path );
                string pathToUse = path;
                bool success = InternalSave( image, path, type, modifier );
                if( !success )
                {
                    //Try to save it in the Personal folder of the current user...
                    string d = Environment.GetFolderPath( Environment.SpecialFolder.Personal ) + StringTable.GetString( 70 );
                    // File.Exists is false for a directory, so CreateDirectory runs on every
                    // fallback; it returns without error when the folder already exists.
                    if( !System.IO.File.Exists( d ) )
                    {
                        System.IO.Directory.CreateDirectory( d );
                    }

                    // Joined by plain concatenation, not Path.Combine, so whether the file lands
                    // inside the folder depends on the string-table suffix ending in a separator.
                    pathToUse = d + System.IO.Path.GetFileName( path );
                }
                else
                    return true;

                bool copySuccess = false;
                if( _bAllowServiceToWrite )
                {
                    copySuccess = InternalSave( image, pathToUse, type, modifier );

                    if( copySuccess && !success )
                    {
                        // The service copies from the fallback path to the path the caller asked
                        // for, and its result becomes the method's result.
                        copySuccess = _serviceContractClient.CopySourceFileToDestination( pathToUse, path );
                    }
                }

                return copySuccess;
            }
            catch( Exception ex )
            {
                _sLastError = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Adds a white strip below the image, 4 pixels taller than the measured text, and draws
        /// the text in black in it, centred horizontally; it changes the handle in place and
        /// returns false on any exception. Example: text 200x15 on an 800x1000 image gives a
        /// 19-pixel strip, new height 1019, y = 1019 - 19 + 2 = 1002 and x = (800 - 200) / 2 = 300.
        /// </summary>
        bool BurnTextInImage( ref int img, string textToBurn )
        {
            try
            {
                string fontfamily = StringTable.GetString( 101 );
                GdPicture12.FontStyle fontStyle = GdPicture12.FontStyle.FontStyleRegular;
                float fFontSize = 12;

                //Get image dimensions..
                int width, height;
                height = Imaging.GetHeight( img );
                width = Imaging.GetWidth( img );

                //measure the text in pixels...
                float heightForText = Imaging.GetTextHeight( img, textToBurn, fontfamily, fFontSize, fontStyle );
                float textWidth = Imaging.GetTextWidth( img, textToBurn, fontfamily, fFontSize, fontStyle );

                //Expand the image to handle the text...
                int newHeight = ( int )heightForText + 4;
                Imaging.AddBorderBottom( img, newHeight, System.Drawing.Color.White );

                height = Imaging.GetHeight( img );
                // y is placed 2 pixels below the top of the new strip, measured from the new total
                // height.
                int y = height - newHeight + 2;

                // Text wider than the image gives a negative x, which is clamped to 0; the text
                // then starts at the left edge and runs past the right one.
                int x = ( int )( ( (double)width - textWidth ) / 2 );
                if( x < 0 ) x = 0;

                Imaging.DrawText( img, textToBurn, x, y, fFontSize, fontStyle, System.Drawing.Color.Black, fontfamily, true );

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true whatever status the clipboard copy gives.
        /// </summary>
        public bool CopyToClipboard( int image )
        {
            Imaging.CopyToClipboard( image );
            return true;
        }

        /// <summary>
        /// Optionally selects a printer by name (empty keeps the current one; a failed selection
        /// returns false before any clone is made). It then prints a clone carrying an optional
        /// caption strip, either scaled to the page (bPrintFit) or at physical size from dpi,
        /// centred, and releases the clone.
        /// </summary>
        public bool Print( int image, string printer, int dpi, bool bShowPrintDialog, bool bPrintFit, string text )
        {
            bool retVal = true;
            if( printer.Length > 0 )
            {
                retVal = Imaging.PrintSetActivePrinter( printer );
                if( !retVal )
                    return false;
            }


            // The caption strip is added to this clone, so the caller's image keeps its size.
            int img = Imaging.CreateClonedGdPictureImage( image );

            if( text != null )
            {
                if( text.Length > 0 )
                {
                    BurnTextInImage( ref img, text );
                }
            }

            int width = Imaging.GetWidth( img );
            int height = Imaging.GetHeight( img );

            // Pixels divided by dpi gives inches: 2400x3000 pixels at 300 dpi prints as 8x10
            // inches.
            float widthToPrint = (float)width / dpi;  //Convert pixels to inches...
            float heightToPrint = (float)height / dpi;

            if( bShowPrintDialog )
            {
                if( bPrintFit )
                    Imaging.PrintDialogFit( img );
                else
                {
                    Imaging.PrintSetAlignment( PrintAlignment.PrintAlignmentCenter );
                    // The dialog path passes 0.5F for the first two size arguments, while the
                    // direct path below passes 0.
                    Imaging.PrintDialogBySize( img, 0.5F, 0.5F, widthToPrint, heightToPrint );
                }
            }
            else
            {
                // The progress window is turned off so a print without a dialog shows no window.
                Imaging.PrintSetShowPrintingProgress( false );
                if( bPrintFit )
                    Imaging.PrintFit( img );
                else
                {
                    Imaging.PrintSetAlignment( PrintAlignment.PrintAlignmentCenter );
                    Imaging.PrintBySize( img, 0, 0, widthToPrint, heightToPrint );
                }

            }
            Imaging.ReleaseGdPictureImage( img );

            // retVal can only be true at this point; the print calls' own results do not reach the
            // caller.
            return retVal;
        }

        /// <summary>
        /// Imports the bitmap into a handle, converts it to 8-bit grayscale and returns a new
        /// Bitmap built from the result. Returns null if the import gives 0 or the conversion
        /// fails; the handle is released on both conversion paths.
        /// </summary>
        public Bitmap ConvertToGrayscale( Bitmap bmp )
        {
            GdPictureStatus stat = GdPictureStatus.OK;
            int img = Imaging.CreateGdPictureImageFromBitmap( bmp );
            if( img != 0 )
            {
                stat = Imaging.ConvertTo8BppGrayScale( img );
                if( stat == GdPictureStatus.OK )
                {
                    // The new Bitmap is built before the handle is released, so the returned
                    // object does not depend on that handle.
                    Bitmap newBmp = new Bitmap( Imaging.GetBitmapFromGdPictureImage( img ) );

                    Imaging.ReleaseGdPictureImage( img );
                    return newBmp;
                }
                else
                {
                    Imaging.ReleaseGdPictureImage( img );
                    return null;
                }
            }
            else
                return null;
        }
        /// <summary>
        /// Pages are gathered into one multipage TIFF, which is then converted to a PDF. Each
        /// LanreviaImage is cleared as soon as it is appended, so the list cannot be reused after
        /// this call even on failure. If the first page gives no TIFF, later pages are skipped,
        /// stat stays OK and true is returned without a file.
        /// </summary>
        public bool InternalSaveMultiPagePDF( List<LanreviaImage> images, string path )
        {
            // Cleared here because every failure path below either sets it or returns false.
            _sLastError = "";

            try
            {
                var success = false;
                string author = "";
                string creator = "";
                string keywords = "";
                string title = "";
                string subject = StringTable.GetString( 51 );
                int imgTiff = 0;
                // An empty list returns false before any file work.
                if( images.Count == 0 ) return false;

                for( int i = 0; i < images.Count; i++ )
                {
                    int image = images[ i ].GetImage();
                    if( i == 0 )
                        imgTiff = Imaging.TiffCreateMultiPageFromGdPictureImage( image );
                    else
                    {
                        if( imgTiff != 0 )
                        {
                            Imaging.TiffAppendPageFromGdPictureImage( imgTiff, image );
                        }
                    }
                    images[ i ].ClearImage();
                }

                //De tif a PDF

                GdPictureStatus stat = GdPictureStatus.OK;
                // The multipage TIFF handle is released only after the PDF has been built from it.
                if( imgTiff != 0 )
                {
                    stat = Imaging.PdfCreateFromMultipageTIFF( imgTiff, path, false, author, creator, keywords, title, subject );
                    Imaging.ReleaseGdPictureImage( imgTiff );
                }
                if( stat == GdPictureStatus.OK )
                {
                    success = true;
                }
                return success;
            }
            catch( Exception ex )
            {
                _sLastError = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Writes an image PDF to path and converts that file to a searchable PDF in place. If the
        /// conversion fails, the file is deleted so no image-only PDF is left, and false is
        /// returned. There is no fallback folder here, and an exception, including one from Delete,
        /// is stored in LastError.
        /// </summary>
        public bool SaveNuanceSearchablePDF( List<LanreviaImage> images, string path )
        {
            try
            {
                if( images.Count == 0 ) return false;

                var success = InternalSaveMultiPagePDF( images, path );
                if( !success ) return false;
                // Must follow the save, because the conversion reads and rewrites the file that
                // was just written.
                success = NuanceSearchablePDF.ConvertToSearchablePDFInPlace( path );
                if( !success )
                {
                    System.IO.File.Delete( path );
                    return false;
                }
            }
            catch( Exception ex )
            {
                _sLastError = ex.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same direct-then-fallback flow as Save, with InternalSaveMultiPagePDF doing each write
        /// and the service copy bringing the fallback file back to path.
        /// </summary>
        public bool SaveMultiPagePDF( List<LanreviaImage> images, string path )
        {
            if( path.Length == 0 ) return false;

            _sLastError = "";

            try
            {
                string dir = System.IO.Path.GetDirectoryName( path );
                string pathToUse = path;
                bool success = InternalSaveMultiPagePDF( images, path );
                if( !success )
                {
                    //Try to save it in the Personal folder of the current user...
                    string d = Environment.GetFolderPath( Environment.SpecialFolder.Personal ) + StringTable.GetString( 70 );
                    if( !System.IO.File.Exists( d ) )
                        System.IO.Directory.CreateDirectory( d );
                    pathToUse = d + System.IO.Path.GetFileName( path );
                }
                else
                    return true;

                bool copySuccess = false;
                if( _bAllowServiceToWrite )
                {
                    copySuccess = InternalSaveMultiPagePDF( images, pathToUse );

                    if( copySuccess && !success )
                    {
                        copySuccess = _serviceContractClient.CopySourceFileToDestination( pathToUse, path );
                    }
                }

                return copySuccess;
            }
            catch( Exception ex )
            {
                _sLastError = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Loads a file into a new handle returned through image; a load result of 0 is stored and
        /// gives false, while an exception leaves image unchanged because the assignment never
        /// happens.
        /// </summary>
        public bool Load( ref int image, string path )
        {
            _sLastError = "";

            try
            {
                image = Imaging.CreateGdPictureImageFromFile( path );
                if( image != 0 )
                {
                    return true;
                }
                return false;
            }
            catch( Exception ex )
            {
                _sLastError = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Bitmap.Clone copies the given rectangle; called with the full bounds it yields a working
        /// copy that can be rotated without touching the caller's bitmap, and a rectangle outside
        /// the bounds throws OutOfMemoryException.
        /// </summary>
        private static Bitmap CropBitmap( Bitmap bitmap, Rectangle cropRectangle )
        {
            //Do the actual cropping
            return bitmap.Clone( cropRectangle, bitmap.PixelFormat );
        }
        /// <summary>
        /// Draws the whole source stretched into a new bitmap of size s with bicubic interpolation;
        /// the result has the default Bitmap pixel format.
        /// </summary>
        private Bitmap ResizeBitmap( Bitmap sourceBMP, Size s )
        {
            Bitmap result = new Bitmap( s.Width, s.Height );
            using( Graphics g = Graphics.FromImage( result ) )
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage( sourceBMP, 0, 0, s.Width, s.Height );
            }
            return result;
        }

        /// <summary>
        /// Builds a fresh Haar face detector on each call (minimum size 30, no overlap, scale step
        /// 1.5, larger to smaller) and returns the largest detected rectangle by area; ties keep
        /// the first one. When nothing is found, rectFace is X = Y = -1 with zero size.
        /// </summary>
        private void getFace( Bitmap srcImage, ref Rectangle rectFace, bool bIsPassport )
        {
            Accord.Vision.Detection.HaarObjectDetector detector;

            HaarCascade c = new FaceHaarCascade();
            detector = new HaarObjectDetector( c, 30, ObjectDetectorSearchMode.NoOverlap, 1.5f, ObjectDetectorScalingMode.GreaterToSmaller );

            detector.UseParallelProcessing = true;

            // The 180-degree rotation changes srcImage itself and stays in effect after return,
            // which DetectFace relies on when it picks the orientation to crop from.
            if( bIsPassport ) srcImage.RotateFlip( RotateFlipType.Rotate180FlipNone );


            // Channel 0 is used for 8-bit indexed bitmaps and channel 1 for every other format.
            detector.Channel = ( srcImage.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed ) ? 0 : 1;

            Rectangle[] faces = detector.ProcessFrame( srcImage );
            int bestArea = 0;
            rectFace = new Rectangle();
            // X = -1 is the "not found" marker that callers test with X > 0.
            rectFace.X = rectFace.Y = -1;

            for( int i = 0; i < faces.Length; i++ )
            {
                int area = faces[ i ].Width * faces[ i ].Height;
                if( area > bestArea )
                {
                    rectFace = faces[ i ];
                    bestArea = area;
                }
            }
        }

        /// <summary>
        /// Runs detection on an upright and a 180-degree-rotated copy, crops the larger face into
        /// dest and stores its area. When neither detection finds a face, dest and rectArea are
        /// left untouched. After the second getFace the working copy is upside down.
        /// </summary>
        public void DetectFace( Bitmap src, ref Bitmap dest, ref long rectArea )
        {
            Rectangle rect = new Rectangle();
            rect.X = rect.Y = 0;
            rect.Width = src.Width;
            rect.Height = src.Height;

            Bitmap copyOfSrc = CropBitmap( src, rect );

            Rectangle rectFace = new Rectangle();
            getFace( copyOfSrc, ref rectFace, false );


            Rectangle rectFacePlusCard = new Rectangle();
            getFace( copyOfSrc, ref rectFacePlusCard, true );

            int areaFace = 0, areaFaceAndCard = 0;
            // X > 0 rejects the -1 marker, and it also discards a face whose box starts at column
            // 0.
            if( rectFace.X > 0 )
                areaFace = rectFace.Width * rectFace.Height;

            if( rectFacePlusCard.X > 0 )
                areaFaceAndCard = rectFacePlusCard.Width * rectFacePlusCard.Height;

            if( areaFaceAndCard > 0 || areaFace > 0 )
            {
                // Equal areas go to the upright box.
                if( areaFaceAndCard > areaFace )
                {
                    // The copy is still rotated, matching the coordinates of rectFacePlusCard, so
                    // it is cropped as it is.
                    dest = CropBitmap( copyOfSrc, rectFacePlusCard );
                    rectArea = areaFaceAndCard;
                }
                else
                {
                    // Turns the copy back upright so that rectFace, found before the rotation,
                    // lines up again.
                    copyOfSrc.RotateFlip( RotateFlipType.Rotate180FlipNone );
                    dest = CropBitmap( copyOfSrc, rectFace );
                    rectArea = areaFace;
                }
            }

            copyOfSrc.Dispose();
        }

        /// <summary>
        /// Runs the same two detections but returns a padded rectangle in the source's own
        /// coordinates instead of a cropped bitmap. The result is true only when the upright
        /// detection found a face with X &gt; 0, even if the rotated box was the one used.
        /// </summary>
        public bool DetectFace( Bitmap srcImage, ref Rectangle rectFace )
        {
            // With a factor of 1, the multiplications and +0.5 below leave the integer coordinates
            // unchanged.
            float zoomFactor = 1f;

            Bitmap copyOfSrc = CropBitmap( srcImage, new Rectangle( 0, 0, srcImage.Width, srcImage.Height ) );

            Rectangle rectFaceOnly = new Rectangle();
            getFace( copyOfSrc, ref rectFaceOnly, false );

            Rectangle rectFacePlusCard = new Rectangle();
            getFace( copyOfSrc, ref rectFacePlusCard, true );

            int areaFace = 0, areaFaceAndCard = 0;
            if( rectFaceOnly.X > 0 )
                areaFace = rectFaceOnly.Width * rectFaceOnly.Height;
            if( rectFacePlusCard.X > 0 )
                areaFaceAndCard = rectFacePlusCard.Width * rectFacePlusCard.Height;

            if( areaFaceAndCard > 0 || areaFace > 0 )
            {
                if( areaFaceAndCard > areaFace )
                {
                    // Maps a box from the rotated copy back to the source: with width 1000 and a
                    // rotated box X=100, Width=200 (columns 100-299), X becomes 1000 - 300 = 700,
                    // covering columns 700-899.
                    rectFace.X = srcImage.Width - (int)( ( rectFacePlusCard.X + rectFacePlusCard.Width ) * zoomFactor + 0.5 );
                    rectFace.Y = srcImage.Height - (int)( ( rectFacePlusCard.Y + rectFacePlusCard.Height ) * zoomFactor + 0.5 );
                    rectFace.Width = (int)( rectFacePlusCard.Width * zoomFactor + 0.5 );
                    rectFace.Height = (int)( rectFacePlusCard.Height * zoomFactor + 0.5 );
                }
                else
                {
                    rectFace.X = (int)( rectFaceOnly.X * zoomFactor + 0.5 );
                    rectFace.Y = (int)( rectFaceOnly.Y * zoomFactor + 0.5 );
                    rectFace.Width = (int)( rectFaceOnly.Width * zoomFactor + 0.5 );
                    rectFace.Height = (int)( rectFaceOnly.Height * zoomFactor + 0.5 );
                }

                // Padding always uses the upright face's size, so when that detection failed the
                // padding is zero. Example: a 120x150 face at (200,100) becomes a 180x250 box at
                // (170,50), with 30 pixels added left and right and 50 above and below.
                rectFace.Y = rectFace.Y - rectFaceOnly.Height / 3;
                rectFace.X -= rectFaceOnly.Width / 4;
                rectFace.Height = rectFace.Height + 2 * rectFaceOnly.Height / 3;
                rectFace.Width = rectFace.Width + rectFaceOnly.Width / 2;

                // Keeps the box inside the image with a one-pixel margin: height 400, Y 300 and
                // Height 150 give 451 >= 400, so Height becomes 99 and the bottom edge ends at row
                // 399.
                if( rectFace.Y < 0 ) rectFace.Y = 0;
                if( rectFace.Height + rectFace.Y + 1 >= srcImage.Height ) rectFace.Height = srcImage.Height - rectFace.Y - 1;

                if( rectFace.X < 0 ) rectFace.X = 0;
                if( rectFace.Width + rectFace.X + 1 >= srcImage.Width ) rectFace.Width = srcImage.Width - rectFace.X - 1;
            }
            copyOfSrc.Dispose();

            return ( rectFaceOnly.X > 0 );
        }

        /// <summary>
        /// Denoises a grayscale clone and uses a second clone cropped of black borders to give the
        /// starting width and height. It picks the darkest corner of the original as the reference
        /// point, lets CropBorders find x, y, width and height on the denoised clone, clamps them
        /// and crops the caller's image. Both clones are released, and the method returns true.
        /// </summary>
        public bool AutoCrop( int image, float level = 75.0F, int border = 1 )
        {
            _sLastError = "";

            int width, height, x = 0, y = 0;
            int imgDenoised = Imaging.CreateClonedGdPictureImage( image );

            Imaging.FxGrayscale( imgDenoised );
            Imaging.FxDespeckleMore( imgDenoised );
            Imaging.FxGaussian( imgDenoised, 3 );


            int imgBlackBordersCropped = Imaging.CreateClonedGdPictureImage( imgDenoised );
            Imaging.CropBlackBorders( imgBlackBordersCropped, level );

            width = Imaging.GetWidth( imgBlackBordersCropped );
            height = Imaging.GetHeight( imgBlackBordersCropped );

            int heightOriginal = Imaging.GetHeight( image );
            int widthOriginal = Imaging.GetWidth( image );

            // The sample square's side is half the shorter side, e.g. 400 for a 1200x800 image;
            // the initial 10 is overwritten in both branches.
            int sizeAreaToCompare = 10;
            if( heightOriginal < widthOriginal )
                sizeAreaToCompare = heightOriginal / 2;
            else
                sizeAreaToCompare = widthOriginal / 2;

            int currentAverageColour;
            // Corners are sampled from the original image, not the denoised clone. They are
            // compared in the order top-left, top-right, bottom-right, bottom-left, and only a
            // strictly darker average takes over, so ties keep the earlier corner.
            int averageToCompare = getAverageColour( image, 0, 0, sizeAreaToCompare );
            ReferencePoint refPoint = ReferencePoint.ReferencePointTopLeft;

            currentAverageColour = getAverageColour( image, widthOriginal - sizeAreaToCompare - 1, 0, sizeAreaToCompare );
            if( currentAverageColour < averageToCompare )
            {
                refPoint = ReferencePoint.ReferencePointTopRight;
                averageToCompare = currentAverageColour;
            }
            currentAverageColour = getAverageColour( image, widthOriginal - sizeAreaToCompare - 1, heightOriginal - sizeAreaToCompare - 1, sizeAreaToCompare );
            if( currentAverageColour < averageToCompare )
            {
                refPoint = ReferencePoint.ReferencePointBottomRight; //3
                averageToCompare = currentAverageColour;
            }
            currentAverageColour = getAverageColour( image, 0, heightOriginal - sizeAreaToCompare - 1, sizeAreaToCompare );
            if( currentAverageColour < averageToCompare )
            {
                refPoint = ReferencePoint.ReferencePointBottomLeft; //2
                averageToCompare = currentAverageColour;
            }


            // width and height enter holding imgBlackBordersCropped's size after CropBlackBorders
            // and are overwritten by CropBorders.
            Imaging.CropBorders( imgDenoised, level, refPoint, ref x, ref y, ref width, ref height );

            //Con esto nos aseguramos de no aumentar el tamano de la imagen original por si fuera que en la operacion anterior intento corregir las medidas erroneamente
            if( x + width >= widthOriginal ) width = widthOriginal - x - 1;
            if( y + height >= heightOriginal ) height = heightOriginal - y - 1;

            // Width and height are shortened by one more pixel here: width 1000, x 20 and
            // CropBorders width 990 give 1010 >= 1000, which clamps width to 979 and crops 978
            // columns.
            Imaging.Crop( image, x, y, width - 1, height - 1 );

            Imaging.ReleaseGdPictureImage( imgDenoised );
            Imaging.ReleaseGdPictureImage( imgBlackBordersCropped );

            return true;
        }

        /// <summary>
        /// Averages the raw bytes of a square read from the given corner, allowing 3 bytes per
        /// pixel at 24 bits or more and 1 byte otherwise. Colour channels are therefore mixed with
        /// equal weight, and the integer division truncates, e.g. a sum of 1003 over 4 bytes gives
        /// 250.
        /// </summary>
        private int getAverageColour( int img, int xImageRect, int yImageRect, int sizeOfImageRect )
        {
            int totalPixels = sizeOfImageRect * sizeOfImageRect;
            int depth = Imaging.GetBitDepth( img );
            if( depth >= 24 )
                totalPixels = totalPixels * 3;  //Because of the three colours..
            byte[] arrbytPixels = new byte[ totalPixels ];

            Imaging.GetPixelArrayByte( img, ref arrbytPixels, xImageRect, yImageRect, sizeOfImageRect, sizeOfImageRect );

            long colourSum = 0;
            for( int i = 0; i < totalPixels; i++ )
                colourSum += arrbytPixels[ i ];

            return (int)( colourSum / totalPixels );
        }


        /// <summary>
        /// Tiles the images row by row onto a black canvas. The first pass measures each row's
        /// width as the sum of its image widths and its height as its tallest image, which makes
        /// the canvas the widest row by the sum of row heights. The second pass copies the pixels.
        /// Bit depth comes from the first image, and the method returns true.
        /// </summary>
        public bool AssembleImages( List<LanreviaImage> images, int rows, int cols, ref int totalImage )
        {
            _sLastError = "";

            // Zero rows or columns fall back to 2 and 1.
            if( rows == 0 ) rows = 2;  //Defaults...
            if( cols == 0 ) cols = 1;

            //Assign default values if necessary
            if( rows * cols != images.Count )
            {
                // When the grid does not match the count, rows become the ceiling of count / cols:
                // 5 images with cols 2 give 5 / 2 = 2 remainder 1, so 3 rows, and the last row has
                // one empty cell.
                int resultRows = images.Count / cols;
                int mod = images.Count % cols;
                if( mod == 0 )
                    rows = resultRows;
                else
                    rows = resultRows + 1;
            }

            int nImage = 0;
            int totalWidth = 0;
            int totalHeight = 0;
            short bitDepth = 0;

            for( int y = 0; y < rows; y++ )
            {
                int width = 0;
                int currMaxHeight = 0;
                for( int x = 0; x < cols; x++ )
                {
                    if( nImage < images.Count )
                    {
                        int img = images[ nImage ].GetImage();
                        if( img != 0 )
                        {
                            int xi = Imaging.GetWidth( img );
                            int yi = Imaging.GetHeight( img );
                            if( nImage == 0 )
                            {
                                // Depth is taken only when the first entry has a non-zero handle;
                                // otherwise it stays 0 for the canvas.
                                bitDepth = (short)Imaging.GetBitDepth( img );
                            }
                            width = width + xi;
                            if( yi > currMaxHeight ) currMaxHeight = yi;
                        }
                        images[ nImage ].ClearImage();
                        if( width > totalWidth ) totalWidth = width;
                    }
                    nImage++;
                }
                totalHeight = totalHeight + currMaxHeight;
            }


            totalImage = Imaging.CreateNewGdPictureImage( totalWidth, totalHeight, bitDepth, System.Drawing.Color.Black );
            nImage = 0;
            totalHeight = 0;

            for( int y = 0; y < rows; y++ )
            {
                int xpos = 0;
                int maxy = 0;
                for( int x = 0; x < cols; x++ )
                {
                    if( nImage < images.Count )
                    {
                        int img = images[ nImage ].GetImage();
                        if( img != 0 )
                        {
                            int width = Imaging.GetWidth( img );
                            int height = Imaging.GetHeight( img );
                            if( nImage == 0 )
                            {
                                bitDepth = (short)Imaging.GetBitDepth( img );
                            }
                            // Only 24-bit images are copied at 3 bytes per pixel; every other
                            // depth is copied at one byte per pixel.
                            int pixLen = 1;
                            if( bitDepth == 24 )
                                pixLen = 3;

                            byte[] buf = new byte[ width * height * pixLen ];
                            Imaging.GetPixelArrayByte( img, ref buf, 0, 0, width, height );
                            // Each image goes at the top of its row, to the right of the earlier
                            // ones, so shorter images leave black canvas below them.
                            Imaging.SetPixelArrayByte( totalImage, buf, xpos, totalHeight, width, height );

                            xpos = xpos + width;
                            if( height > maxy ) maxy = height;
                        }
                        images[ nImage ].ClearImage();
                    }
                    nImage++;
                }
                totalHeight = totalHeight + maxy;
            }
            return true;
        }

        /// <summary>
        /// Stretches contrast in place and reports whether the imaging call returned OK.
        /// </summary>
        public bool AutoCorrect( int image )
        {
            _sLastError = "";

            GdPictureStatus stat = Imaging.FxStretchContrast( image );
            if( stat == GdPictureStatus.OK )
                return true;
            else
                return false;
        }

        /// <summary>
        /// Rotates the handle in place by angle; unlike most methods here it leaves LastError
        /// unchanged.
        /// </summary>
        public bool Rotate( int image, float angle )
        {
            GdPictureStatus status = Imaging.RotateAngle( image, angle );
            if( status == GdPictureStatus.OK )
                return true;
            return false;
        }

        /// <summary>
        /// Gates the fallback write and service copy in Save and SaveMultiPagePDF.
        /// </summary>
        public bool AllowServiceToWrite { get => _bAllowServiceToWrite; set => _bAllowServiceToWrite = value; }
    }
}
