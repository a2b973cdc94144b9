/*
 * A Grasshopper switcher component that builds a Material from an LCA profile and optional
 * geometry. The two unit choices, SI and Imperial, are handled by separate sub-components that
 * share the same input and output parameters. Each sub-component registers its evaluation unit and
 * receives a reference back to this component. During a solve, the sub-component whose name
 * matches the selected unit does the work, and any warning it reports becomes a runtime message.
 * The first sub-component added supplies the default unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using SeltaDex.Utilities;
using SeltaDex.LCA;
using SeltaDex.UIWidgets;

namespace SeltaDex.GUI
{
    public class Component_DefineMaterialSwitcher_GUI : GH_SwitcherComponent
    {
        /// <summary>
        /// Order matters, because DefaultEvaluationUnit takes the name at index 0.
        /// </summary>
        private List<SubComponent> subcomponents_ = new List<SubComponent>();

        #region Constructors and Registration
        public Component_DefineMaterialSwitcher_GUI() : base("Define Material", "Material",
            "Defines a Material. Materials are made up of a LCA Profile and a Quantity value, which can be obtained from the 3D model.",
            "SeltaDex", "SeltaDex")
        {
            Server.CheckFilenameExists();

            Hidden = true;
        }

        public override IEnumerable<string> Keywords => new[] { "analyze", "lca" };


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input index 0, which sub-components read by position. The order of these
            // AddParameter calls fixes every index.
            pManager.AddParameter(new Param_SeltaDex_GUI(), "LCA Profile", "LCA Profile", "LCA Profile for Life Cycle Analysis.", GH_ParamAccess.item);
            // A profile is required, so the component does not solve without one.
            pManager[0].Optional = false;
            
            pManager.AddGeometryParameter("Geometry", "Geometry", "Rhino Geometry attached to this building material.", GH_ParamAccess.item);
            // Geometry may be left unconnected.
            pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The single output at index 0 carries the constructed Material.
            pManager.AddParameter(new Param_SeltaDex_GUI(), "Material", "Material", "LCA Material constructed from rhino geometry.", GH_ParamAccess.item);
            
        }


        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            // SI is added first, which makes it the default unit.
            subcomponents_.Add(new Subcomponent_DefineMaterialSwitcherSI_GUI());
            subcomponents_.Add(new Subcomponent_DefineMaterialSwitcherImperial_GUI());


            foreach (SubComponent comp in subcomponents_)
            {
                comp.registerEvaluationUnits(mngr);
                // Gives each sub-component a reference to this component, set after its units are
                // registered.
                comp.Parent_Component = this;
            }
        }
        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {
            // With no selected unit, nothing is solved and the Material output stays empty.
            if (unit == null)
                return;

            foreach (SubComponent comp in subcomponents_)
            {
                // Only the first sub-component whose name exactly equals the unit name runs.
                if (unit.Name.Equals(comp.name()))
                {
                    string warningMessage;
                    GH_RuntimeMessageLevel level;
                    comp.SolveInstance(DA, out warningMessage, out level);
                    // An empty string means the sub-component reported nothing. Otherwise its
                    // level and text are passed on with a fixed suffix.
                    if (warningMessage != "")
                        AddRuntimeMessage(level, warningMessage + "It may cause errors.");

                    return;
                }
            }

            // Raised when the selected unit name matches neither sub-component.
            throw new Exception("Invalid sub-component");
        }

        /// <summary>
        /// The label shown on the menu for choosing between SI and Imperial.
        /// </summary>
        public override string UnitMenuName => "Material Units";

        protected override string DefaultEvaluationUnit => subcomponents_[0].name();

        #endregion

        #region Insert widget logic here






        #endregion

        #region Extra methods


        #endregion

        #region Additional interface Overrides


        /// <summary>
        /// Existing definitions locate this component by its GUID, so it must stay unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("4b782477-3c3e-451f-ab12-278f18d6080e");

        public override GH_Exposure Exposure => GH_Exposure.secondary;


        //Webpage make it possible to set:
        //Title, Description, WebPageURI,
        protected override string HtmlHelp_Source()
        {
            // The help page combines Name and Description, and its link points to Server.HelpURL.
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
