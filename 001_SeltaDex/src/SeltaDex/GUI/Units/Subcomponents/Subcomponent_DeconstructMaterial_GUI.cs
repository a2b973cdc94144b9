/*
 * Exposes an LCA Material's assigned profile, base geometry, quantity, units and thickness as
 * outputs of one selectable unit. The unit is registered through registerEvaluationUnits, Setup
 * attaches the single input and five outputs, and SolveInstance unwraps the input and copies each
 * property to the output at the matching position.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using SeltaDex.LCA;
using SeltaDex.Properties;
using SeltaDex.UIWidgets;

namespace SeltaDex.GUI
{
    public class Subcomponent_DeconstructMaterial_GUI : SubComponent
    {
        public override string name() { return "Materials"; }
        public override string display_name() { return "Materials"; }

        #region interface implementation methods

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            var item = new EvaluationUnit(name(), display_name(), "Analyze Materials.");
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

            unit.RegisterInputParam(new Param_SeltaDex_GUI(), "Material", "Material", "Material for Life Cycle Analysis.");

            // Output 0 uses the SeltaDex parameter type, the same type the LCA Profiles unit takes
            // as its input.
            unit.RegisterOutputParam(new Param_SeltaDex_GUI(), "LCA Profile", "Profile", "Profile assigned to Material.");
            unit.RegisterOutputParam(new Param_Geometry(), "Base Geometry", "Geometry", "Geometry related to Material.");
            unit.RegisterOutputParam(new Param_Number(), "Quantity", "Quantity", "Quantity attribute of Material.");
            unit.RegisterOutputParam(new Param_String(), "Units", "Units", "Units attribute of Material.");
            unit.RegisterOutputParam(new Param_Number(), "Thickness", "Thickness", "Thickness attribute of Material.");

        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;

            GH_SeltaDex lca_gh = null;
            DA.GetData(0, ref lca_gh);
            // Anything other than a Material, including an empty input, ends as null and is
            // reported below with outputs left unset.
            Material material = lca_gh?.Value as Material;

            if (material == null)
            {
                msg = "Provide a valid LCA Material.";
                return;
            }

            // The Resource property feeds the LCA Profile output; indices follow the registration
            // order in Setup.
            DA.SetData(0, material.Resource);
            DA.SetData(1, material.GeometryBase);
            DA.SetData(2, material.Quantity);
            DA.SetData(3, material.Units);
            DA.SetData(4, material.Thickness);
        }

    }
}
