/*
 * Exposes the descriptive fields of an LCA Profile, such as name, allowed units, EPD program, data
 * domain, country and material type, as separate outputs of one selectable unit.
 * registerEvaluationUnits registers the unit and Setup attaches one input and seven outputs;
 * SolveInstance unwraps the input and writes each field to the output whose position Setup
 * assigned.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using SeltaDex.LCA;
using SeltaDex.Properties;
using SeltaDex.UIWidgets;

namespace SeltaDex.GUI
{
    public class Subcomponent_DeconstructLCAProfile_GUI : SubComponent
    {
        public override string name() { return "LCA Profiles"; }
        public override string display_name() { return "LCA Profiles"; }

        #region interface implementation methods

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            var item = new EvaluationUnit(name(), display_name(), "Analyze LCA Profiles.");
            item.Icon = Resources.LCA_DisassembleElement;
            mngr.RegisterUnit(item);
            Setup(item);
        }

        public override void OnComponentLoaded()
        {

        }

        #endregion

        /// <summary>
        /// Outputs 1 and 3 are registered with list access because SolveInstance fills them with
        /// SetDataList; each other output takes one value.
        /// </summary>
        protected void Setup(EvaluationUnit unit)
        {

            unit.RegisterInputParam(new Param_SeltaDex_GUI(), "LCA Profile", "LCA Profile", "profile for life cycle analysis.");

            unit.RegisterOutputParam(new Param_String(), "Name", "Name", "full name of profile.");
            unit.RegisterOutputParam(new Param_String(), "Allowed Units", "Units", "allowed units of profile.", GH_ParamAccess.list);
            unit.RegisterOutputParam(new Param_String(), "EPD Program", "EPD", "epd program related to profile.");
            unit.RegisterOutputParam(new Param_String(), "Data Domain", "Domain", "data domain related to profile.", GH_ParamAccess.list);
            unit.RegisterOutputParam(new Param_String(), "Country", "Country", "countries in which the profile is available.");
            unit.RegisterOutputParam(new Param_String(), "Material", "Material", "material subtype related to profile.");
            unit.RegisterOutputParam(new Param_String(), "Type", "Type", "material type related to profile.");

        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;

            GH_SeltaDex lca_gh = null;
            DA.GetData(0, ref lca_gh);
            // Null results both when no input arrives and when the wrapped object is not an
            // LCAProfile, which the check below reports as a warning.
            LCAProfile profile = lca_gh?.Value as LCAProfile;

            if (profile == null)
            {
                msg = "Provide a valid LCA Profile.";
                return;
            }

            // Indices must track the registration order in Setup.
            DA.SetData(0, profile.FullName);
            DA.SetDataList(1, profile.AllowedUnits);
            DA.SetData(2, profile.EPD_Program);
            // The Data collection feeds the Data Domain output.
            DA.SetDataList(3, profile.Data);
            DA.SetData(4, profile.Country);
            DA.SetData(5, profile.SubType);
            DA.SetData(6, profile.Type);
        }

    }
}
