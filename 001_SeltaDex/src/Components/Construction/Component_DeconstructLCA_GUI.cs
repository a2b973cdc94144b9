/*
 * A Grasshopper switcher component that declares no inputs or outputs of its own and passes each
 * solve to one of three sub-components. RegisterEvaluationUnits fills the list and lets each
 * sub-component register its units with the manager. SolveInstance then finds the sub-component
 * whose name matches the active unit, runs it, and turns any warning it returns into a runtime
 * message. List order matters, because the first entry names the default unit.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using SeltaDex.Utilities;
using SeltaDex.LCA;
using SeltaDex.UIWidgets;


namespace SeltaDex.GUI
{
    public class Component_DeconstructLCA_GUI : GH_SwitcherComponent
    {
        /// <summary>
        /// Filled in RegisterEvaluationUnits. DefaultEvaluationUnit reads index 0, so it would
        /// throw if the list were still empty.
        /// </summary>
        private List<SubComponent> subcomponents_ = new List<SubComponent>();

        #region Constructors and Registration
        public Component_DeconstructLCA_GUI() : base("Analyze LCA", "Analyze",
            "Analyzes the properties of LCA objects.",
            "SeltaDex", "SeltaDex")
        {
            Server.CheckFilenameExists();

            // Turns off the canvas preview for this component.
            Hidden = true;
        }

        public override IEnumerable<string> Keywords => new[] { "analyze", "lca" };



        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }


        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            // Added first, so the Construction sub-component becomes the default unit.
            subcomponents_.Add(new Subcomponent_DeconstructConstruction_GUI());
            subcomponents_.Add(new Subcomponent_DeconstructMaterial_GUI());
            subcomponents_.Add(new Subcomponent_DeconstructLCAProfile_GUI());

            foreach (SubComponent comp in subcomponents_)
                comp.registerEvaluationUnits(mngr);

        }
        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {
            // With no active unit, the solve returns without setting any outputs.
            if (unit == null)
                return;

            foreach (SubComponent comp in subcomponents_)
            {
                // Matching uses an exact, case-sensitive name comparison, and only the first match
                // runs.
                if (unit.Name.Equals(comp.name()))
                {
                    string warningMessage;
                    GH_RuntimeMessageLevel level;
                    comp.SolveInstance(DA, out warningMessage, out level);
                    // An empty message means no warning. The suffix is joined with no separator,
                    // so the returned text must supply its own trailing space or punctuation.
                    if (warningMessage != "")
                        AddRuntimeMessage(level, warningMessage + "It may cause errors.");

                    return;
                }
            }

            // Reached only when no sub-component's name equals the unit's name.
            throw new Exception("Invalid sub-component");
        }

        public override string UnitMenuName => "Type of Component";

        protected override string DefaultEvaluationUnit => subcomponents_[0].name();

        #endregion

        #region Insert widget logic here






        #endregion

        #region Extra methods


        #endregion

        #region Additional interface Overrides


        /// <summary>
        /// Saved Grasshopper documents find this component by this GUID, so changing it breaks
        /// existing definitions.
        /// </summary>
        public override Guid ComponentGuid => new Guid("9d19394d-c81e-4dd9-a47f-3d56352bdf6c");

        public override GH_Exposure Exposure => GH_Exposure.quarternary;


        //Webpage make it possible to set:
        //Title, Description, WebPageURI,
        protected override string HtmlHelp_Source()
        {
            // The help page is built from the component's Name and Description, with
            // Server.HelpURL as the linked page.
            var html_formatter = new Grasshopper.GUI.HTML.GH_HtmlFormatter(this)
            {
                Title = Name,
                Description = "<p>" + Description + "<br><br><br><b>More information in Customer Support Center:</b></p>",
                WebPageURI = Server.HelpURL
            };
            return html_formatter.HtmlFormat();
        }


        #endregion


    }

}
