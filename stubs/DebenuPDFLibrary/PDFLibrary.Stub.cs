// Stand-in for the rest of the Debenu PDF Library's wrapper class (not served): the loader that
// binds the engine's functions, the constructor, and the members DebenuUtility calls. It is
// compiled into the library beside PDFLibrary.cs; the engine it loads is the stand-in engine
// (Engine.cs, built as DebenuPDFLibraryDLL1011.dll).
using System;
using System.IO;
using System.Reflection;

namespace DebenuPDFLibraryDLL1011
{
    /// <summary>
    /// The engine's entry points, bound from the engine assembly by name. The hashed slots are the
    /// ones PDFLibrary.cs invokes; only those the library reaches are bound.
    /// </summary>
    internal class PDFLibraryLoader
    {
        public Func<int, string, double, double, double, int> c0728f6161daf272f87e3579a3d1a8c7c;
        public Func<int, int> c1832a76289974d8a924abaeaefcbeb25;
        public Func<int, double, double, int> c1c74aeabacd3caf35fc6a3f94509599c;
        public Func<int, string, int, int, int> c26057deafb8a08313028bfb1b3f0cb6e;
        public Func<int, string, string, string, string, string, string, string, string, string, int> c26efa579de13c24e7a81c4d8f0f839a2;
        public Func<int, double, int> c32be2b6cc75195e19aef33185decfee2;
        public Func<int, double, int> c337f152ca1209122def3473613e59019;
        public Func<int, string, double, int> c364befcdc6a62f8980e23252904118e4;
        public Func<int, double, double, double, int> c36e6be376cce731e9f11ba12b1f5cd9f;
        public Func<int, int, int> c3b59dd16de1d4c034459005a8804fd3d;
        public Func<int, int, IntPtr> c3ca2dd5b23a84fc6d387c2ae79414419;
        public Func<int, string, string, int, int, int> c461d44e3bccbb398895e6b6497b53962;
        public Func<int, IntPtr, int> c476c60f54bbe7c21f0a5da73bd7292ab;
        public Func<int, int, int, int> c4816b2734f47dc541a95e24cb3528788;
        public Func<int, int, int> c4910cf07e2b8785d5b44ab6448990570;
        public Func<int, string, int, int> c516c9dd9206888f3f969b0088c902222;
        public Func<int, string, double, int> c55c6c17e603208ee4f321a5e167bebeb;
        public Func<int, double, double, double, int> c596e390fad65a50c7aa018890dd525b5;
        public Func<int, double, double, double, double, int> c5cfdf4d360e0c71d9eed07bba771cdb2;
        public Func<int, double, int> c6375cf1983fe37ff93b3c6c6db59aeba;
        public Func<int, string, string, string, int, int, int> c6fca2520e1c92b9839ca15c5be5212ca;
        public Func<int, int, int> c717fa52b2b0afc9664ac22d230e3b65a;
        public Func<int, int, int> c76c0545bd012f396218a8e8eb7725ea2;
        public Func<int, string, double, int> c7e1bf908ec4c83e0ef6733a96aec5531;
        public Func<int, string, int, int> c969de668595479af326cc80c4f23a1e8;
        public Func<int, int> c986c5cbbefb1dadaa99a9acc08e96f04;
        public Func<int, double, int> c9b68f23d56f77dd334faf7f7a251123a;
        public Func<int, string, string, int> c9bb1195f7746645ab766ee51a88d391a;
        public Func<int, double, int> c9cd9fbd2501b0ccf765fcd4c598e56e2;
        public Func<int, double, int> c9eb36ee15c2a435601fd78881e1c2065;
        public Func<int, string, int> ca2003df902d8221be5c2f95ec25e2ebf;
        public Func<int, IntPtr, int, int> ca391ea298be86b6070baef5fad19e063;
        public Func<int, int, int> ca39b145b1f0590b0e11b04e30378a408;
        public Func<int, int> ca88458fe967c60783a6a44eef7540410;
        public Func<int, int, double, double, int> cac53ac89072e843ca573f7458dd1f91c;
        public Func<int, int, int> cb6119b7b14e9635aa7e5bcaff781c804;
        public Func<int, string, IntPtr, int, int, int> cbf97992d17d3f761bcfafd8e935cb78e;
        public Func<int, string, double, int> cbff62d6641cec0e57edf9b16f36e171e;
        public Func<int, string, int> cc3a6fe76467cbd98574bf6b5afa7a042;
        public Func<int, int, int> cce94fb886bdcc7b1173a8f77d9d722af;
        public Func<int, double, int> cdc7eb30b5609666d4ae61e5bd8fda5c6;
        public Func<int, double, double, double, double, int> ce268172b3e4f35e110314ad053c88342;
        public Func<int, double, double, int> ce3114523e22351a6c9c87f40b33030e4;
        public Func<int, int, int> ce3f9a391dacbdcf8369bda7a6d72c3f9;
        public Func<int, int, int, int> cea56a3ca970de08f19974e35364ad9d1;
        public Func<int, double, int> cf45c71c4438c7feb271b95db3759fd85;
        public Func<int, IntPtr, IntPtr, int, int> cf5e914f1c3d721462ec7b2d3dd112e4a;
        public Func<int, int, int> cffa0a464bff1d08402633366f6093674;
        public Func<int> CreateLibrary;
        public Func<int, string, int, int> AddImageFromFile;
        public Func<int, int, int> SelectImage;
        public Func<int, int> ImageHorizontalResolution;
        public Func<int, int> ImageVerticalResolution;
        public Func<int, int> ImageWidth;
        public Func<int, int> ImageHeight;
        public Func<int, double, double, int> SetPageDimensions;
        public Func<int, int, int> SetOrigin;
        public Func<int, double, double, double, double, int> DrawImage;
        public Func<int, byte[]> SaveToString;
        public Func<int, string, string, int> LoadFromFile;
        public Func<int, int> PageCount;
        public Func<int, double, int, int, byte[]> RenderPageToString;

        public PDFLibraryLoader(Assembly engine)
        {
            Type functions = engine.GetType("DebenuPDFLibraryDLL1011.Engine", true);
            Func<string, Type, Delegate> bind = (name, type) => Delegate.CreateDelegate(type, functions.GetMethod(name));
            // The unlock slots are bound to an engine whose UnlockKey and Unlocked both return 0,
            // so this stub never reports itself unlocked, whatever key is given. The real library
            // unlocks with a valid licence key.
            ca2003df902d8221be5c2f95ec25e2ebf = (Func<int, string, int>)bind("UnlockKey", typeof(Func<int, string, int>));
            ca88458fe967c60783a6a44eef7540410 = (Func<int, int>)bind("Unlocked", typeof(Func<int, int>));
            foreach (FieldInfo field in GetType().GetFields())
                if (field.GetValue(this) == null && functions.GetMethod(field.Name) != null)
                    field.SetValue(this, bind(field.Name, field.FieldType));
        }
    }

    public partial class PDFLibrary
    {
        private readonly PDFLibraryLoader c1a320ebeae1faa895227c87397575b12;
        private readonly int cd39d2af6a6bbcdf315136ec6e3fb9b91;

        /// <summary>
        /// Loads the engine from the file given; when it is not there the library stays unloaded
        /// and every call returns 0.
        /// </summary>
        public PDFLibrary(string dllFileName)
        {
            if (!File.Exists(dllFileName))
                return;
            try
            {
                // The engine is loaded as a .NET assembly through Assembly.LoadFrom and bound by
                // reflection. The real wrapper instead loads a native Windows DLL and binds its
                // exported functions. A native DLL passed here makes LoadFrom throw
                // BadImageFormatException, and the catch then leaves the library unloaded.
                c1a320ebeae1faa895227c87397575b12 = new PDFLibraryLoader(Assembly.LoadFrom(dllFileName));
                cd39d2af6a6bbcdf315136ec6e3fb9b91 = c1a320ebeae1faa895227c87397575b12.CreateLibrary.Invoke();
            }
            catch (Exception)
            {
                c1a320ebeae1faa895227c87397575b12 = null;
            }
        }

        public bool LibraryLoaded()
        {
            return c1a320ebeae1faa895227c87397575b12 != null;
        }

        public int AddImageFromFile(string FileName, int Options)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.AddImageFromFile.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, FileName, Options);
        }

        public int SelectImage(int ImageID)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.SelectImage.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, ImageID);
        }

        public int ImageHorizontalResolution()
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.ImageHorizontalResolution.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91);
        }

        public int ImageVerticalResolution()
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.ImageVerticalResolution.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91);
        }

        public int ImageWidth()
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.ImageWidth.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91);
        }

        public int ImageHeight()
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.ImageHeight.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91);
        }

        public int SetPageDimensions(double NewPageWidth, double NewPageHeight)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.SetPageDimensions.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, NewPageWidth, NewPageHeight);
        }

        public int SetOrigin(int Origin)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.SetOrigin.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Origin);
        }

        public int DrawImage(double Left, double Top, double Width, double Height)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.DrawImage.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, Left, Top, Width, Height);
        }

        public byte[] SaveToString()
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return new byte[0];
            return c1a320ebeae1faa895227c87397575b12.SaveToString.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91);
        }

        public int LoadFromFile(string FileName, string Password)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.LoadFromFile.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, FileName, Password);
        }

        public int PageCount()
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return 0;
            return c1a320ebeae1faa895227c87397575b12.PageCount.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91);
        }

        public byte[] RenderPageToString(double DPI, int Page, int Options)
        {
            if (c1a320ebeae1faa895227c87397575b12 == null)
                return new byte[0];
            return c1a320ebeae1faa895227c87397575b12.RenderPageToString.Invoke(cd39d2af6a6bbcdf315136ec6e3fb9b91, DPI, Page, Options);
        }
    }
}
