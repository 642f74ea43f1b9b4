/*
 * Wraps native PDF library operations as instance methods, each forwarding its arguments to a
 * delegate stored on the object held in c1a320ebeae1faa895227c87397575b12. Every method first
 * checks that field for null and returns 0 if it is, so a 0 result can mean either that nothing is
 * bound or that the native call itself returned 0. Otherwise the value in
 * cd39d2af6a6bbcdf315136ec6e3fb9b91 is passed as the first argument, followed by the caller's
 * arguments in declared order, and the delegate's result is returned unchanged. The two byte-array
 * methods instead stage the array through a native buffer in a fixed order: allocate, copy, call,
 * release.
 */
using System;
using System.Runtime.InteropServices;

namespace DebenuPDFLibraryDLL1011
{
    public partial class PDFLibrary
    {
        /// <summary>
        /// Forwards OptionID then NewValue to c4816b2734f47dc541a95e24cb3528788 and returns its
        /// result.
        /// </summary>
        public int SetTextExtractionOptions(int OptionID, int NewValue)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c4816b2734f47dc541a95e24cb3528788.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, OptionID, NewValue);
        }

        /// <summary>
        /// Passes Options, Horizontal and Vertical in that order to
        /// cac53ac89072e843ca573f7458dd1f91c; the doubles are not range-checked here.
        /// </summary>
        public int SetTextExtractionScaling(int Options, double Horizontal, double Vertical)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.cac53ac89072e843ca573f7458dd1f91c.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Options, Horizontal, Vertical);
        }

        /// <summary>
        /// NewWordGap goes unchecked to cf45c71c4438c7feb271b95db3759fd85, whose result is
        /// returned.
        /// </summary>
        public int SetTextExtractionWordGap(double NewWordGap)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.cf45c71c4438c7feb271b95db3759fd85.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, NewWordGap);
        }

        /// <summary>
        /// Highlight is forwarded as an int to c76c0545bd012f396218a8e8eb7725ea2; no value is
        /// rejected here.
        /// </summary>
        public int SetTextHighlight(int Highlight)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c76c0545bd012f396218a8e8eb7725ea2.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Highlight);
        }

        /// <summary>
        /// The three color components go to c596e390fad65a50c7aa018890dd525b5 as given, with no
        /// clamping in this wrapper.
        /// </summary>
        public int SetTextHighlightColor(double Red, double Green, double Blue)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c596e390fad65a50c7aa018890dd525b5.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Red, Green, Blue);
        }

        /// <summary>
        /// The four components go to c5cfdf4d360e0c71d9eed07bba771cdb2 in C, M, Y, K order,
        /// unchecked.
        /// </summary>
        public int SetTextHighlightColorCMYK(double C, double M, double Y, double K)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c5cfdf4d360e0c71d9eed07bba771cdb2.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, C, M, Y, K);
        }

        /// <summary>
        /// ColorName and Tint go to c55c6c17e603208ee4f321a5e167bebeb; ColorName is not checked for
        /// null or empty here.
        /// </summary>
        public int SetTextHighlightColorSep(string ColorName, double Tint)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c55c6c17e603208ee4f321a5e167bebeb.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, ColorName, Tint);
        }

        /// <summary>
        /// TextMode is forwarded unchanged to cce94fb886bdcc7b1173a8f77d9d722af.
        /// </summary>
        public int SetTextMode(int TextMode)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.cce94fb886bdcc7b1173a8f77d9d722af.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, TextMode);
        }

        /// <summary>
        /// Rise goes to c9cd9fbd2501b0ccf765fcd4c598e56e2; negative values are not rejected here.
        /// </summary>
        public int SetTextRise(double Rise)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c9cd9fbd2501b0ccf765fcd4c598e56e2.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Rise);
        }

        /// <summary>
        /// ScalePercentage is passed as is to c9b68f23d56f77dd334faf7f7a251123a, with no conversion
        /// applied in this wrapper.
        /// </summary>
        public int SetTextScaling(double ScalePercentage)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c9b68f23d56f77dd334faf7f7a251123a.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, ScalePercentage);
        }

        /// <summary>
        /// ShaderName is forwarded to cc3a6fe76467cbd98574bf6b5afa7a042 without a null check.
        /// </summary>
        public int SetTextShader(string ShaderName)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.cc3a6fe76467cbd98574bf6b5afa7a042.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, ShaderName);
        }

        /// <summary>
        /// TextSize goes unchanged to c9eb36ee15c2a435601fd78881e1c2065.
        /// </summary>
        public int SetTextSize(double TextSize)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c9eb36ee15c2a435601fd78881e1c2065.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, TextSize);
        }

        /// <summary>
        /// Spacing is forwarded to c32be2b6cc75195e19aef33185decfee2 as given.
        /// </summary>
        public int SetTextSpacing(double Spacing)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c32be2b6cc75195e19aef33185decfee2.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Spacing);
        }

        /// <summary>
        /// Underline is passed to cb6119b7b14e9635aa7e5bcaff781c804 unchanged.
        /// </summary>
        public int SetTextUnderline(int Underline)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.cb6119b7b14e9635aa7e5bcaff781c804.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Underline);
        }

        /// <summary>
        /// Red, Green and Blue reach c36e6be376cce731e9f11ba12b1f5cd9f in that order, with no
        /// clamping here.
        /// </summary>
        public int SetTextUnderlineColor(double Red, double Green, double Blue)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c36e6be376cce731e9f11ba12b1f5cd9f.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Red, Green, Blue);
        }

        /// <summary>
        /// C, M, Y and K go to ce268172b3e4f35e110314ad053c88342 in that order, unchecked.
        /// </summary>
        public int SetTextUnderlineColorCMYK(double C, double M, double Y, double K)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.ce268172b3e4f35e110314ad053c88342.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, C, M, Y, K);
        }

        /// <summary>
        /// ColorName then Tint are forwarded to c7e1bf908ec4c83e0ef6733a96aec5531.
        /// </summary>
        public int SetTextUnderlineColorSep(string ColorName, double Tint)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c7e1bf908ec4c83e0ef6733a96aec5531.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, ColorName, Tint);
        }

        /// <summary>
        /// DashPattern is passed on as a string, not parsed here, together with DashPhase to
        /// cbff62d6641cec0e57edf9b16f36e171e.
        /// </summary>
        public int SetTextUnderlineCustomDash(string DashPattern, double DashPhase)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.cbff62d6641cec0e57edf9b16f36e171e.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, DashPattern, DashPhase);
        }

        /// <summary>
        /// DashOn then DashOff go to c1c74aeabacd3caf35fc6a3f94509599c; both are doubles, so
        /// swapping them at a call site is not caught.
        /// </summary>
        public int SetTextUnderlineDash(double DashOn, double DashOff)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c1c74aeabacd3caf35fc6a3f94509599c.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, DashOn, DashOff);
        }

        /// <summary>
        /// UnderlineDistance is forwarded to c6375cf1983fe37ff93b3c6c6db59aeba as given.
        /// </summary>
        public int SetTextUnderlineDistance(double UnderlineDistance)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c6375cf1983fe37ff93b3c6c6db59aeba.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, UnderlineDistance);
        }

        /// <summary>
        /// UnderlineWidth goes unchanged to c337f152ca1209122def3473613e59019.
        /// </summary>
        public int SetTextUnderlineWidth(double UnderlineWidth)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c337f152ca1209122def3473613e59019.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, UnderlineWidth);
        }

        /// <summary>
        /// WordSpacing is forwarded to cdc7eb30b5609666d4ae61e5bd8fda5c6.
        /// </summary>
        public int SetTextWordSpacing(double WordSpacing)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.cdc7eb30b5609666d4ae61e5bd8fda5c6.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, WordSpacing);
        }

        /// <summary>
        /// Transparency is passed as an int to c717fa52b2b0afc9664ac22d230e3b65a, with no range
        /// check here.
        /// </summary>
        public int SetTransparency(int Transparency)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c717fa52b2b0afc9664ac22d230e3b65a.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Transparency);
        }

        /// <summary>
        /// Option then NewValue go to cea56a3ca970de08f19974e35364ad9d1 unchanged.
        /// </summary>
        public int SetViewerPreferences(int Option, int NewValue)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.cea56a3ca970de08f19974e35364ad9d1.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Option, NewValue);
        }

        /// <summary>
        /// XFAFieldName and NewAccess go to c516c9dd9206888f3f969b0088c902222; the field name is
        /// not validated here.
        /// </summary>
        public int SetXFAFormFieldAccess(string XFAFieldName, int NewAccess)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c516c9dd9206888f3f969b0088c902222.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, XFAFieldName, NewAccess);
        }

        /// <summary>
        /// XFAFieldName, followed by the three color doubles, goes to
        /// c0728f6161daf272f87e3579a3d1a8c7c.
        /// </summary>
        public int SetXFAFormFieldBorderColor(string XFAFieldName, double Red, double Green, double Blue)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c0728f6161daf272f87e3579a3d1a8c7c.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, XFAFieldName, Red, Green, Blue);
        }

        /// <summary>
        /// XFAFieldName and NewPresence are forwarded to c969de668595479af326cc80c4f23a1e8.
        /// </summary>
        public int SetXFAFormFieldBorderPresence(string XFAFieldName, int NewPresence)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c969de668595479af326cc80c4f23a1e8.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, XFAFieldName, NewPresence);
        }

        /// <summary>
        /// XFAFieldName and BorderWidth go to c364befcdc6a62f8980e23252904118e4.
        /// </summary>
        public int SetXFAFormFieldBorderWidth(string XFAFieldName, double BorderWidth)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c364befcdc6a62f8980e23252904118e4.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, XFAFieldName, BorderWidth);
        }

        /// <summary>
        /// Both strings go to c9bb1195f7746645ab766ee51a88d391a, field name first.
        /// </summary>
        public int SetXFAFormFieldValue(string XFAFieldName, string NewValue)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c9bb1195f7746645ab766ee51a88d391a.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, XFAFieldName, NewValue);
        }

        /// <summary>
        /// Unlike the plain wrappers, the bytes are not passed directly: they are copied into a
        /// buffer made by the delegates, and only that buffer's ID reaches
        /// ca391ea298be86b6070baef5fad19e063.
        /// </summary>
        public int SetXFAFromString(byte[] Source, int Options)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            // Pins Source so its address stays fixed while it is copied; Source must not be null,
            // because its Length sizes the buffer.
            GCHandle hSource = GCHandle.Alloc(Source, GCHandleType.Pinned);
            // Asks c3ca2dd5b23a84fc6d387c2ae79414419 for a buffer of Source.Length bytes and keeps
            // the returned IntPtr as that buffer's ID for the next three calls.
            IntPtr bufferID = c1a320ebeae1faa895227c87397575b12.c3ca2dd5b23a84fc6d387c2ae79414419.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Source.Length);
            // Copies Source.Length bytes from the pinned address into the buffer; this must come
            // before the next call, which reads the buffer.
            c1a320ebeae1faa895227c87397575b12.cf5e914f1c3d721462ec7b2d3dd112e4a.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, bufferID, hSource.AddrOfPinnedObject(), Source.Length);
            // The result is stored because the buffer is released before the method returns.
            int iResult = c1a320ebeae1faa895227c87397575b12.ca391ea298be86b6070baef5fad19e063.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, bufferID, Options);
            // Releases the buffer through c476c60f54bbe7c21f0a5da73bd7292ab only after the call
            // that used it has returned.
            c1a320ebeae1faa895227c87397575b12.c476c60f54bbe7c21f0a5da73bd7292ab.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, bufferID);
            // Unpins Source once no call still reads from its address.
            hSource.Free();
            return iResult;
        }

        /// <summary>
        /// CustomPrinterName, Setting and NewValue go to c26057deafb8a08313028bfb1b3f0cb6e in that
        /// order.
        /// </summary>
        public int SetupCustomPrinter(string CustomPrinterName, int Setting, int NewValue)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c26057deafb8a08313028bfb1b3f0cb6e.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, CustomPrinterName, Setting, NewValue);
        }

        /// <summary>
        /// All nine strings go to c26efa579de13c24e7a81c4d8f0f839a2 in declared order; since they
        /// share one type, a misordered argument is not caught at compile time.
        /// </summary>
        public int SignFile(string InputFileName, string OpenPassword, string SignatureFieldName, string OutputFileName, string PFXFileName, string PFXPassword, string Reason, string Location, string ContactInfo)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c26efa579de13c24e7a81c4d8f0f839a2.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, InputFileName, OpenPassword, SignatureFieldName, OutputFileName, PFXFileName, PFXPassword, Reason, Location, ContactInfo);
        }

        /// <summary>
        /// Options is forwarded to c4910cf07e2b8785d5b44ab6448990570.
        /// </summary>
        public int SplitPageText(int Options)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c4910cf07e2b8785d5b44ab6448990570.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Options);
        }

        /// <summary>
        /// StartX then StartY go to ce3114523e22351a6c9c87f40b33030e4.
        /// </summary>
        public int StartPath(double StartX, double StartY)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.ce3114523e22351a6c9c87f40b33030e4.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, StartX, StartY);
        }

        /// <summary>
        /// Key, FileName, Location and Options are forwarded to c461d44e3bccbb398895e6b6497b53962;
        /// the file is not opened in this wrapper.
        /// </summary>
        public int StoreCustomDataFromFile(string Key, string FileName, int Location, int Options)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c461d44e3bccbb398895e6b6497b53962.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Key, FileName, Location, Options);
        }

        /// <summary>
        /// Stages NewValue like SetXFAFromString: pin, allocate NewValue.Length bytes, copy, call,
        /// release, unpin; NewValue must not be null.
        /// </summary>
        public int StoreCustomDataFromString(string Key, byte[] NewValue, int Location, int Options)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            GCHandle hValue = GCHandle.Alloc(NewValue, GCHandleType.Pinned);
            IntPtr bufferID = c1a320ebeae1faa895227c87397575b12.c3ca2dd5b23a84fc6d387c2ae79414419.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, NewValue.Length);
            c1a320ebeae1faa895227c87397575b12.cf5e914f1c3d721462ec7b2d3dd112e4a.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, bufferID, hValue.AddrOfPinnedObject(), NewValue.Length);
            // Key comes before the buffer ID, followed by Location and Options.
            int iResult = c1a320ebeae1faa895227c87397575b12.cbf97992d17d3f761bcfafd8e935cb78e.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Key, bufferID, Location, Options);
            c1a320ebeae1faa895227c87397575b12.c476c60f54bbe7c21f0a5da73bd7292ab.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, bufferID);
            hValue.Free();
            return iResult;
        }

        /// <summary>
        /// Passes only cd39d2af6a6bbcdf315136ec6e3fb9b91 and returns what
        /// c986c5cbbefb1dadaa99a9acc08e96f04 reports.
        /// </summary>
        public int StringResultLength()
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c986c5cbbefb1dadaa99a9acc08e96f04.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91);
        }

        /// <summary>
        /// Same no-argument form, returning the result of c1832a76289974d8a924abaeaefcbeb25.
        /// </summary>
        public int TestTempPath()
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c1832a76289974d8a924abaeaefcbeb25.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91);
        }

        /// <summary>
        /// The input file name, password, output file name and the two ints go to
        /// c6fca2520e1c92b9839ca15c5be5212ca in declared order.
        /// </summary>
        public int TransformFile(string InputFileName, string Password, string OutputFileName, int TransformType, int Options)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c6fca2520e1c92b9839ca15c5be5212ca.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, InputFileName, Password, OutputFileName, TransformType, Options);
        }

        /// <summary>
        /// LicenseKey is forwarded to ca2003df902d8221be5c2f95ec25e2ebf; the PritaTra callers make
        /// this call after LibraryLoaded and do not check its result.
        /// </summary>
        public int UnlockKey(string LicenseKey)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.ca2003df902d8221be5c2f95ec25e2ebf.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, LicenseKey);
        }

        /// <summary>
        /// Returns the result of ca88458fe967c60783a6a44eef7540410, or 0 when nothing is bound.
        /// </summary>
        public int Unlocked()
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.ca88458fe967c60783a6a44eef7540410.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91);
        }

        /// <summary>
        /// Index goes to ca39b145b1f0590b0e11b04e30378a408.
        /// </summary>
        public int UpdateAndFlattenFormField(int Index)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.ca39b145b1f0590b0e11b04e30378a408.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Index);
        }

        /// <summary>
        /// Index goes to cffa0a464bff1d08402633366f6093674.
        /// </summary>
        public int UpdateAppearanceStream(int Index)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.cffa0a464bff1d08402633366f6093674.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Index);
        }

        /// <summary>
        /// Kern is forwarded to c3b59dd16de1d4c034459005a8804fd3d.
        /// </summary>
        public int UseKerning(int Kern)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.c3b59dd16de1d4c034459005a8804fd3d.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Kern);
        }

        /// <summary>
        /// SafetyLevel is forwarded unchanged to ce3f9a391dacbdcf8369bda7a6d72c3f9.
        /// </summary>
        public int UseUnsafeContentStreams(int SafetyLevel)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.ce3f9a391dacbdcf8369bda7a6d72c3f9.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, SafetyLevel);
        }
    }
}
