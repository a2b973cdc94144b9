/*
 * Exposes the SeltaDex life cycle analysis as a Grasshopper component. Base inputs carry the
 * constructions, a Run switch and a Login switch. An evaluation unit adds cloud, floor-area and
 * database-update inputs in collapsible menus. On each solve, Login wins and ends the solve;
 * otherwise an optional database update runs, then, if Run is set, the construction tree is
 * checked, rebuilt as a list and passed to either the local or the web CO2 calculation. The
 * resulting list and total are written to the outputs.
 */
using Grasshopper.GUI.HTML;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using SeltaDex.HelperLibraries;
using SeltaDex.LCA;
using SeltaDex.UIWidgets;
using SeltaDex.Utilities;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;


namespace SeltaDex.GUI
{
    public class Component_RunLCA_GUI : GH_SwitcherComponent
    {
        public Component_RunLCA_GUI() : base("Run LCA", "LCA", "Runs the LCA and CO2e values are assigned to provided Constructions.", "SeltaDex", "SeltaDex")
        {
            Server.CheckFilenameExists();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Tree access and Optional let the component solve with nothing connected, for example
            // just to log in; a missing tree is turned into a warning in SolveInstance rather than
            // a Grasshopper error.
            pManager.AddParameter(new Param_SeltaDex_GUI(), "Construction", "Construction", "Components for Life Cycle Analysis.", GH_ParamAccess.tree);
            pManager[0].Optional = true;
            pManager.AddBooleanParameter("Run LCA", "Run", "Run Life Cycle Analysis with SeltaDex.", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager.AddBooleanParameter("Login", "Login", "Log in to the SeltaDex server.", GH_ParamAccess.item);
            pManager[2].Optional = true;

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Returns the flattened list of constructions after the calculation, so the branch
            // structure of the input tree is not carried to this output.
            pManager.AddParameter(new Param_SeltaDex_GUI(), "Construction", "Construction", "Constructions with results from Life Cycle Analysis.", GH_ParamAccess.list);
            pManager.AddNumberParameter("kg CO2e", "CO2e", "Total amount of CO2e of complete building for lifecycle stage A1-A3", GH_ParamAccess.item);
        }

        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {

            EvaluationUnit unit = new EvaluationUnit("LCA in Cloud", "Cloud", "Run LCA on the Web of SeltaDex.");
            mngr.RegisterUnit(unit);

            GH_ExtendableMenu cloudExtMenu = new GH_ExtendableMenu(0, "Web");
            cloudExtMenu.Name = "Run LCA in Cloud";
            cloudExtMenu.Header = "Run LCA in Cloud";
            cloudExtMenu.Expand();

            // SolveInstance reads these three unit inputs at indices 3, 4 and 5, after the three
            // base inputs, so adding or reordering inputs here or in RegisterInputParams shifts
            // those indices.
            unit.RegisterInputParam(new Param_Boolean(), "Run in Cloud", "Run in Cloud", "Run LCA on the Web of SeltaDex.", GH_ParamAccess.item);
            unit.Inputs[0].Parameter.Optional = true;
            unit.RegisterInputParam(new Param_Number(), "Gross Internal Floor Area", "GIA", "Gross Internal Floor Area in [m²] or [sq ft].", GH_ParamAccess.item);
            unit.Inputs[1].Parameter.Optional = true;

            cloudExtMenu.RegisterInputPlug(unit.Inputs[0]);
            cloudExtMenu.RegisterInputPlug(unit.Inputs[1]);
            unit.AddMenu(cloudExtMenu);

            GH_ExtendableMenu dbExtMenu = new GH_ExtendableMenu(1, "Update Database");
            dbExtMenu.Name = "Update Database";
            dbExtMenu.Header = "Update";
            dbExtMenu.Expand();

            // Defaults to false so the database is refreshed only when the user sets this input
            // explicitly.
            unit.RegisterInputParam(new Param_Boolean(), "Update Database", "Update", "Update to the current database after logging in.", GH_ParamAccess.item, new GH_Boolean(false));
            unit.Inputs[2].Parameter.Optional = true;
            dbExtMenu.RegisterInputPlug(unit.Inputs[2]);
            unit.AddMenu(dbExtMenu);
        }

        private void _webCheck__valueChanged(object sender, EventArgs e)
        {
            ExpireSolution(true);
        }

        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {
            List<string> errors = new List<string>();
            bool login = false;
            // Login is handled first and returns at once, so in that solve no update, no
            // calculation and no outputs happen.
            DA.GetData(2, ref login);

            //Login
            if (login)
            {
                Server.EtoLogin(this);
                return;
            }

            bool update = false;
            // The update is checked before the Run switch, so it runs even when Run is false.
            DA.GetData(5, ref update);
            if (update)
            {
                string updateMsg = "";
                // UpdateMaterials reports problems through the ref string; a non-empty string
                // becomes a warning, but the solve continues.
                ResourceCollection.UpdateMaterials(ref updateMsg, true);
                if (updateMsg != "")
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, updateMsg);
                }
            }

            bool button = false;
            DA.GetData(1, ref button);
            //Run LCA
            if (!button)
            {
                // Without Run the outputs stay unset and only this warning is shown.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Start calculation to get results");

            }
            else
            {
                GH_Structure<GH_SeltaDex> constructions = new GH_Structure<GH_SeltaDex>();
                List<Construction> OneClickConstructions = new List<Construction>();
                // A false return from GetDataTree ends the solve with a warning, as does any null
                // item in the tree.
                if (DA.GetDataTree(0, out constructions))
                {
                    if (!constructions.Any(x => x == null))
                    {
                        // Flattens every branch into one list, casting each wrapper's Value to
                        // Construction and building a new Construction from it.
                        OneClickConstructions = constructions.Select(x =>
                                                new Construction((Construction)x.Value)).ToList();

                        // Constructions that are all metric or all imperial pass; one of each
                        // stops the solve before any calculation.
                        if (OneClickConstructions.Any(x => x.UnitTypes == UnitTypes.Imperial)
                            && OneClickConstructions.Any(x => x.UnitTypes == UnitTypes.Metric))
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Provide Materials with consistent units.");
                            return;
                        }
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Provide valid Constructions.");
                        return;
                    }
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Provide valid Constructions.");
                    return;
                }

                double CO2 = 0;

                bool runCloud = false;
                // Run in Cloud and GIA default to false and 0 when left unconnected.
                DA.GetData(3, ref runCloud);

                if (!runCloud)
                {
                    // Both calculations take the list and the error list by ref, so they can
                    // change the constructions written to output 0 and append messages.
                    CO2 = Component_RunLCA.GetCO2Results(ref OneClickConstructions, ref errors);
                }
                else
                {
                    double GIA = 0;
                    DA.GetData(4, ref GIA);
                    CO2 = Component_RunLCA.GetCO2ResultsFromWeb(ref OneClickConstructions, GIA, ref errors);
                }

                // Errors become one warning each, but the outputs are still set from whatever the
                // calculation returned.
                if (errors.Count > 0)
                {
                    foreach (string err in errors)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, err);
                    }
                }
                DA.SetDataList(0, OneClickConstructions);
                DA.SetData(1, CO2);
            }

        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary; }
        }
        protected override Bitmap Icon
        {
            get { return SeltaDex.Properties.Resources.RunLCA; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("aeb1da8f-17cc-4389-b3fc-036002794b07"); }
        }

        protected override string HtmlHelp_Source()
        {
            // The help page shows the description plus a support heading and links to
            // Server.HelpURL.
            var formatter = new GH_HtmlFormatter(this)
            {
                Title = Name,
                Description = "<p>" + Description + "<br><br><br><b>More information in Customer Support Center:</b></p>",
                WebPageURI = Server.HelpURL
            };
            return formatter.HtmlFormat();
        }
    }
}
