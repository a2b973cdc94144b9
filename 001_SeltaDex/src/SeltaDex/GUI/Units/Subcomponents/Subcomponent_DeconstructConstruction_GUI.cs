/*
 * Exposes the parts and calculated results of an LCA Construction as separate Grasshopper outputs,
 * as one selectable unit of a larger component. registerEvaluationUnits creates the unit,
 * registers it with the manager and then calls Setup to attach one input and thirteen outputs.
 * SolveInstance later reads that input and, when it holds a Construction, copies each property to
 * the output at the position Setup gave it.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using SeltaDex.LCA;
using SeltaDex.Properties;
using SeltaDex.UIWidgets;

namespace SeltaDex.GUI
{
    public class Subcomponent_DeconstructConstruction_GUI : SubComponent
    {
        public override string name() { return "Constructions"; }
        public override string display_name() { return "Constructions"; }

        #region interface implementation methods

        /// <summary>
        /// Builds the unit from name() and display_name(), gives it an icon, registers it with the
        /// manager, then adds its parameters through Setup.
        /// </summary>
        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            var item = new EvaluationUnit(name(), display_name(), "Analyze Constructions.");
            item.Icon = Resources.LCA_DisassembleElement;
            mngr.RegisterUnit(item);
            Setup(item);
        }

        public override void OnComponentLoaded()
        {

        }

        #endregion

        /// <summary>
        /// Output order here defines the indices SolveInstance writes to: adding, removing or
        /// reordering a registration shifts every later index, so both methods must change
        /// together.
        /// </summary>
        protected void Setup(EvaluationUnit unit)
        {

            unit.RegisterInputParam(new Param_SeltaDex_GUI(), "Construction", "Construction", "Construction for Life Cycle Analysis.");

            unit.RegisterOutputParam(new Param_SeltaDex_GUI(), "LCA Material", "Material", "Materials that make up the LCA Construction.");
            unit.RegisterOutputParam(new Param_Geometry(), "Base Geometry", "Geometry", "Geometry related to LCA Construction.");
            unit.RegisterOutputParam(new Param_Number(), "Quantity", "Quantity", "Quantity attribute of LCA Construction.");
            unit.RegisterOutputParam(new Param_String(), "Units", "Units", "Units attribute of LCA Construction.");
            unit.RegisterOutputParam(new Param_String(), "Class", "Class", "Class attribute of LCA Construction.");
            unit.RegisterOutputParam(new Param_String(), "Comment", "Comment", "Comment of LCA Construction.");
            unit.RegisterOutputParam(new Param_String(), "Status", "Status", "Calculation status.");
            unit.RegisterOutputParam(new Param_Number(), "Absolute Result", "Abs CO2e", "Absolute Result kg CO2e.");
            unit.RegisterOutputParam(new Param_Number(), "Relative Result", "Rel CO2e", "Relative Result CO2e / unit.");
            unit.RegisterOutputParam(new Param_Number(), "Result Share", "Share", "Result Share.");
            unit.RegisterOutputParam(new Param_Integer(), "Intensity Quintile", "Int Quint", "Intensity Quintile for LCA Construction.");
            unit.RegisterOutputParam(new Param_Integer(), "Absolute Share Quintile", "Abs Quint", "Absolute Share Quintile for LCA Construction.");
            unit.RegisterOutputParam(new Param_String(), "Warnings", "Warnings", "Warnings from LCA Calculation.");

        }

        /// <summary>
        /// Both out values are assigned first, so every return path leaves them set; on success msg
        /// stays empty while level is still Warning.
        /// </summary>
        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Warning;

            GH_SeltaDex lca_gh = null;
            DA.GetData(0, ref lca_gh);
            // The null-conditional and the as cast give null both for a missing input and for a
            // wrapped object that is not a Construction, so one check covers both cases.
            Construction construction = lca_gh?.Value as Construction;

            if (construction == null)
            {
                msg = "Provide a valid LCA Construction.";
                // Returning here leaves all outputs unset.
                return;
            }

            // Elements is written with SetDataList, so the material output gets the whole
            // collection rather than a single item.
            DA.SetDataList(0, construction.Elements);
            DA.SetData(1, construction.GeometryBase);
            DA.SetData(2, construction.ComponentQuantity);
            DA.SetData(3, construction.ComponentUnits);
            DA.SetData(4, construction.Class);
            DA.SetData(5, construction.Comment);
            DA.SetData(6, construction.Status);
            DA.SetData(7, construction.ResultAbsolute);
            // The Relative Result output receives ResultByVolume.
            DA.SetData(8, construction.ResultByVolume);
            DA.SetData(9, construction.ResultShare);
            // The quintiles are cast to int because those outputs were registered as integer
            // parameters.
            DA.SetData(10, (int)construction.IntensityQuintile);
            DA.SetData(11, (int)construction.AbsoluteShareQuintile);
            DA.SetData(12, construction.Warnings);
        }

    }
}
