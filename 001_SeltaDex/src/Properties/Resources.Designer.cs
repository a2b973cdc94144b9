using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace SeltaDex.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("SeltaDex.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap co2_cloud => (Bitmap)ResourceManager.GetObject("co2_cloud", resourceCulture);

        internal static Bitmap CreateConstruction => (Bitmap)ResourceManager.GetObject("CreateConstruction", resourceCulture);

        internal static Bitmap DefineMaterial_V2 => (Bitmap)ResourceManager.GetObject("DefineMaterial_V2", resourceCulture);

        internal static Bitmap LCA_DisassembleElement => (Bitmap)ResourceManager.GetObject("LCA_DisassembleElement", resourceCulture);

        internal static Bitmap LCA_Parameter => (Bitmap)ResourceManager.GetObject("LCA_Parameter", resourceCulture);

        internal static Bitmap SeltaDex_1200x600_1 => (Bitmap)ResourceManager.GetObject("SeltaDex_1200x600_1", resourceCulture);

        internal static Icon SeltaDex_Logo => (Icon)ResourceManager.GetObject("SeltaDex_Logo", resourceCulture);

        internal static Bitmap SeltaDex_Logo_Bitmap => (Bitmap)ResourceManager.GetObject("SeltaDex_Logo_Bitmap", resourceCulture);

        internal static Bitmap RunLCA => (Bitmap)ResourceManager.GetObject("RunLCA", resourceCulture);

        internal static Bitmap SelectProfile => (Bitmap)ResourceManager.GetObject("SelectProfile", resourceCulture);

        internal static Bitmap V03_LCA_AssembleComponent => (Bitmap)ResourceManager.GetObject("V03_LCA_AssembleComponent", resourceCulture);

        internal static Bitmap V03_LCA_Calculate => (Bitmap)ResourceManager.GetObject("V03_LCA_Calculate", resourceCulture);

        internal static Bitmap V03_LCA_ConstructElement => (Bitmap)ResourceManager.GetObject("V03_LCA_ConstructElement", resourceCulture);

        internal static Bitmap V03_LCA_DisassembleComponent => (Bitmap)ResourceManager.GetObject("V03_LCA_DisassembleComponent", resourceCulture);

        internal static Bitmap V03_LCA_DisassembleElement => (Bitmap)ResourceManager.GetObject("V03_LCA_DisassembleElement", resourceCulture);

        internal static Bitmap V03_LCA_DisassembleResource => (Bitmap)ResourceManager.GetObject("V03_LCA_DisassembleResource", resourceCulture);

        internal static Bitmap V03_LCA_Parameter => (Bitmap)ResourceManager.GetObject("V03_LCA_Parameter", resourceCulture);

        internal static Bitmap V03_LCA_SelectResource => (Bitmap)ResourceManager.GetObject("V03_LCA_SelectResource", resourceCulture);

        internal static Bitmap V03_ModelView => (Bitmap)ResourceManager.GetObject("V03_ModelView", resourceCulture);

        internal static Bitmap V04_LCA_Calculate => (Bitmap)ResourceManager.GetObject("V04_LCA_Calculate", resourceCulture);

        internal static Bitmap VisualizeResults => (Bitmap)ResourceManager.GetObject("VisualizeResults", resourceCulture);
    }
}
