using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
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
            unitsPanel.Desciption = "Set Units.";
            unitsPanel.Name = "Set Units.";

            _unitsDrop = new MenuDropDown(0, "units_drop", "Units");
            _unitsDrop.ValueChanged += _unitsDrop__valueChanged;
            _unitsDrop.Header = "Select Units.\n";
            _unitsDrop.Name = "Units";
            _unitsDrop.Desciption = "";

            unitsPanel.AddControl(_unitsDrop);
            unitsmenu.AddControl(unitsPanel);
            unitsmenu.Expand();
            unit.AddMenu(unitsmenu);

            GH_ExtendableMenu overwritemenu = new GH_ExtendableMenu(0, "overwrite");
            overwritemenu.Name = "Explicit Quantity";
            overwritemenu.Header = "Set quantity manually.";

            unit.RegisterInputParam(new Param_Number(), "Set Quantity", "Quantity", "Set quantity manually.");
            unit.Inputs[1].Parameter.Optional = true;
            overwritemenu.RegisterInputPlug(unit.Inputs[1]);
            overwritemenu.Expand();
            unit.AddMenu(overwritemenu);

        }

        MenuDropDown _unitsDrop;

        private void _unitsDrop__valueChanged(object sender, EventArgs e)
        {
            MenuDropDown ddl = (MenuDropDown)sender;
            this.setModelProps();
        }

        protected void setModelProps()
        {
            base.Parent_Component.ExpireSolution(true);
        }
        List<string> _unitsList = new List<string>();

        // Update dropdown menu with new units, if they are different from the old ones
        private void UpdateUnits(List<string> units)
        {
            if ((_unitsList != null) && (units.SequenceEqual(_unitsList))) { return; }
            _unitsDrop.Clear();
            _unitsList = new List<string>();
            foreach (string s in units)
            {
                string imperialUnit = _imperialunitdictionary[s.ToUpper()];
                _unitsDrop.AddItem(imperialUnit, imperialUnit);
                _unitsList.Add(s);
            }

            int i = _unitsDrop.Items.Select(x => x.name).ToList().IndexOf(_unitsDrop.LastValidText);
            _unitsDrop.Value = i;
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            level = GH_RuntimeMessageLevel.Error;

            GH_SeltaDex lca_gh = null;
            DA.GetData(0, ref lca_gh);
            LCAProfile lca_profile = lca_gh?.Value as LCAProfile;

            if (lca_profile == null)
            {
                msg = "Provide valid LCA Profile.";
                return;
            }

            UpdateUnits(lca_profile.AllowedUnits);

            IGH_GeometricGoo geometricGoo = null;
            DA.GetData(1, ref geometricGoo);

            // The drop-down shows the imperial names of the profile's metric units
            Material material = new Material(lca_profile);
            material.Units = _unitsDrop.Items[_unitsDrop.Value].name;
            material.GeometryBase = Subcomponent_DefineMaterialSwitcherSI_GUI.GetGeometry(geometricGoo);
            material.UnitTypes = UnitTypes.Imperial;
            string metricUnits = _unitsList[_unitsDrop.Value].ToLower();

            double quantity = 0;
            double thickness = 0;
            bool hasThickness = DA.GetData(2, ref thickness);

            // The explicit quantity wins; the model's quantities are metric (thickness in inches)
            if (DA.GetData(3, ref quantity))
            {
                material.Quantity = quantity;
                if (hasThickness && metricUnits != "m2")
                {
                    msg = "Thickness will be ignored.";
                    level = GH_RuntimeMessageLevel.Warning;
                }
            }
            else
            {
                material.Quantity = Subcomponent_DefineMaterialSwitcherSI_GUI.GeometryQuantity(material.GeometryBase, metricUnits, thickness * 0.0254) * _imperialconversiondictionary[metricUnits];
            }

            if (hasThickness && metricUnits == "m2")
                material.Thickness = thickness;

            if (material.Quantity == 0 || material.Units == "")
            {
                msg = "Missing input parameters. Provide Rhino geometry or explicit quantity.";
                level = GH_RuntimeMessageLevel.Error;
                return;
            }

            DA.SetData(0, material);
        }


        static Dictionary<string, string> _imperialunitdictionary = new Dictionary<string, string>()
        {
          { "M", "ft"  } ,
          { "M2", "sq ft" },
          { "M3", "cu ft" },
          { "KG", "lbs" },
          { "TON", "US ton" },
          { "UNIT", "unit" },
        };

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
