/*
 * Defines a Grasshopper sub-component that builds a material from an LCA profile in imperial
 * units, reusing the SI sub-component's static profile reading and material building. Setup
 * registers a thickness input in inches, a units drop-down and an explicit quantity input.
 * SolveInstance refreshes the drop-down from the profile's allowed metric units, showing their
 * imperial names. It then passes the selected metric unit, the inch-to-metre factor and the
 * matching imperial factor to DefineMaterial. Changing the drop-down expires the parent component
 * so the solve runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using SeltaDex.LCA;
using SeltaDex.Properties;
using SeltaDex.UIWidgets;

namespace SeltaDex.GUI
{
    public class Subcomponent_DefineMaterialSwitcherImperial_GUI : SubComponent
    {
        public override string name() { return "Imperial"; }
        public override string display_name() { return "Imperial"; }

        #region interface implementation methods

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            var item = new EvaluationUnit(name(), display_name(), "Define Material Imperial.");
            item.Icon = Resources.DefineMaterial_V2;
            // The unit is registered with the manager before Setup adds its inputs and menus.
            mngr.RegisterUnit(item);
            Setup(item);
        }

        public override void OnComponentLoaded()
        {

        }

        #endregion

        protected void Setup(EvaluationUnit unit)
        {
            unit.RegisterInputParam(new Param_Number(), "Thickness [in]", "Thickness", "Extrude element along dimension A to calculate quantity.");
            unit.Inputs[0].Parameter.Optional = true;

            GH_ExtendableMenu unitsmenu = new GH_ExtendableMenu(0, "units");
            unitsmenu.Name = "Units";
            unitsmenu.Header = "Set units.";

            MenuPanel unitsPanel = new MenuPanel(0, "Units");
            unitsPanel.ShowToolTip = true;
            unitsPanel.Description = "Set Units.";
            unitsPanel.Name = "Set Units.";

            // The drop-down starts with no items; only UpdateUnits fills it once a profile
            // arrives, so SolveInstance calls UpdateUnits before reading the selection.
            _unitsDrop = new MenuDropDown(0, "units_drop", "Units");
            _unitsDrop.ValueChanged += _unitsDrop__valueChanged;
            _unitsDrop.Header = "Select Units.\n";
            _unitsDrop.Name = "Units";
            _unitsDrop.Description = "";

            unitsPanel.AddControl(_unitsDrop);
            unitsmenu.AddControl(unitsPanel);
            unitsmenu.Expand();
            unit.AddMenu(unitsmenu);

            GH_ExtendableMenu overwritemenu = new GH_ExtendableMenu(0, "overwrite");
            overwritemenu.Name = "Explicit Quantity";
            overwritemenu.Header = "Set quantity manually.";

            // Registered second, so it is Inputs[1], the plug attached to the Explicit Quantity
            // menu.
            unit.RegisterInputParam(new Param_Number(), "Set Quantity", "Quantity", "Set quantity manually.");
            unit.Inputs[1].Parameter.Optional = true;
            overwritemenu.RegisterInputPlug(unit.Inputs[1]);
            overwritemenu.Expand();
            unit.AddMenu(overwritemenu);

        }

        MenuDropDown _unitsDrop;

        private void _unitsDrop__valueChanged(object sender, EventArgs e)
        {
            this.setModelProps();
        }

        protected void setModelProps()
        {
            // Expiring the parent reruns its solution, so SolveInstance picks up the newly
            // selected unit.
            base.Parent_Component.ExpireSolution(true);
        }
        /// <summary>
        /// Holds the profile's metric unit names in the same order as the drop-down's imperial
        /// items, so one index picks matching entries in both.
        /// </summary>
        List<string> _unitsList = new List<string>();

        // Update dropdown menu with new units, if they are different from the old ones
        private void UpdateUnits(List<string> units)
        {
            // Raw metric names are compared, so an unchanged profile keeps the current items and
            // selection; the initial empty list means the first non-empty unit list always
            // rebuilds.
            if ((_unitsList != null) && (units.SequenceEqual(_unitsList))) { return; }
            _unitsDrop.Clear();
            _unitsList = new List<string>();
            foreach (string s in units)
            {
                // Each allowed unit, upper-cased, must be a key of the dictionary, e.g. "m2" shows
                // as "sq ft"; a unit without an entry makes the indexer throw.
                string imperialUnit = _imperialunitdictionary[s.ToUpper()];
                _unitsDrop.AddItem(imperialUnit, imperialUnit);
                _unitsList.Add(s);
            }

            // Re-selects the item whose name equals the drop-down's LastValidText, so a chosen
            // unit survives a rebuild when it is still offered.
            int i = _unitsDrop.Items.Select(x => x.name).ToList().IndexOf(_unitsDrop.LastValidText);
            _unitsDrop.Value = i;
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            // When the profile is missing, msg already holds the error and the solve returns
            // before touching the drop-down.
            LCAProfile lca_profile = Subcomponent_DefineMaterialSwitcherSI_GUI.GetProfile(DA, out msg, out level);

            if (lca_profile == null)
                return;

            UpdateUnits(lca_profile.AllowedUnits);

            // The drop-down shows the imperial names of the profile's metric units; thickness in inches
            string metricUnits = _unitsList[_unitsDrop.Value].ToLower();
            // Example for m3 with a 10 m² open surface and 4 in thickness: 4 × 0.0254 = 0.1016 m,
            // 10 × 0.1016 = 1.016 m³, × 35.3147 ≈ 35.88 cu ft. The material's units are set to the
            // imperial name.
            Subcomponent_DefineMaterialSwitcherSI_GUI.DefineMaterial(DA, lca_profile, _unitsDrop.Items[_unitsDrop.Value].name, metricUnits, UnitTypes.Imperial,
                                                                    0.0254, _imperialconversiondictionary[metricUnits], ref msg, ref level);
        }


        /// <summary>
        /// Keys are upper-case metric names; values are the imperial labels shown in the drop-down.
        /// </summary>
        static Dictionary<string, string> _imperialunitdictionary = new Dictionary<string, string>()
        {
          { "M", "ft"  } ,
          { "M2", "sq ft" },
          { "M3", "cu ft" },
          { "KG", "lbs" },
          { "TON", "US ton" },
          { "UNIT", "unit" },
        };

        /// <summary>
        /// Factors that turn a quantity in the lower-cased metric unit into the matching imperial
        /// unit.
        /// </summary>
        static Dictionary<string, double> _imperialconversiondictionary = new Dictionary<string, double>()
        {
            { "m", 3.280839895 } ,
            { "m2", 10.7639 } ,
            { "m3", 35.3147 } ,
            { "kg", 2.20462 },
            { "ton", 1.10231 },
            { "unit", 1.0 },
        };

    }


}
