using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.GUI.HTML;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using SeltaDex.LCA;
using SeltaDex.Utilities;

namespace SeltaDex.GUI
{
    public class Param_SeltaDex_GUI : GH_PersistentParam<GH_SeltaDex>
    {
        public Param_SeltaDex_GUI() : base("LCA Object", "LCA", "LCA Profiles, Materials and Constructions", "SeltaDex", "SeltaDex")
        {
            Server.CheckFilenameExists();
        }

        /// <summary>
        /// Reports success without changing the list, so prompting for several values never adds
        /// data.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_SeltaDex> values)
        {
            return GH_GetterResult.success;
        }

        /// <summary>
        /// Reports success without assigning a value, so prompting for one value leaves the
        /// parameter unchanged.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref GH_SeltaDex value)
        {
            return GH_GetterResult.success;
        }
        // This method returns the unique id of this component. 
        // DO NOT CHANGE THE GUID.
        public override Guid ComponentGuid
        {
            get { return new Guid("{9e0cd196-e781-497b-bdf4-2e0dc2440931}"); }
        }

        // Casts the values users input to an LCA object.
        protected override GH_SeltaDex PreferredCast(object data)
        {

            
            // A raw ISeltaDex is wrapped directly without going through goo.
            if (data is ISeltaDex)
                return new GH_SeltaDex((ISeltaDex)data);
            
            if (data is IGH_Goo)
            {
                // Gives null unless the goo's type derives from GH_Goo<object>. Generic classes
                // are invariant, so a GH_Goo of another type argument is null here too.
                GH_Goo<object> goo = data as GH_Goo<object>;
                
                if (!(data is GH_Goo<object>))
                {
                    ErrorLogger.LogError(string.Format("The provided input is not an LCA object. Data: {0}", data), null);
                    throw new ArgumentException("The provided input is not an LCA object");
                }

                // Throws InvalidCastException if the wrapped value is not an ISeltaDex. A null
                // value passes the cast and gets wrapped as null.
                return new GH_SeltaDex((ISeltaDex)goo.Value);
            }
            // Any other input throws instead of returning null.
            throw new Exception("Cast impossible.");
        }

        // This sets the position of the of the component on grasshopper.
        // no need to change this 
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        // Creates an icon for this parameter manager on the grasshopper.
        protected override Bitmap Icon
        {
            get { return Properties.Resources.V03_LCA_Parameter; }
        }
        // Documentation for this component
        protected override string HtmlHelp_Source()
        {
            var formatter = new GH_HtmlFormatter(this)
            {
                Title = Name,
                Description = "<p>" + Description + "<br><br><br><b>More information in Customer Support Center:</b></p>",
                WebPageURI = Utilities.Server.HelpURL
            };
            return formatter.HtmlFormat();
        }
    }

}
