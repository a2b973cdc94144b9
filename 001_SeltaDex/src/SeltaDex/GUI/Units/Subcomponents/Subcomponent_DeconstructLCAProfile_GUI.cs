using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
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

    }
}
