/*
 * Defines the SI Grasshopper sub-component that builds a material from an LCA profile, and holds
 * the static helpers the imperial variant also calls. Setup registers a thickness input in
 * millimetres, a units drop-down seeded with a placeholder, and an explicit quantity input. Each
 * solve reads the profile with GetProfile and refreshes the drop-down from the profile's allowed
 * units. DefineMaterial then reads geometry, thickness and quantity. When no quantity is given, it
 * derives one through GetGeometry and GeometryQuantity, then outputs the material or an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using SeltaDex.LCA;
using SeltaDex.Properties;
using SeltaDex.UIWidgets;

namespace SeltaDex.GUI
{
    public class Subcomponent_DefineMaterialSwitcherSI_GUI : SubComponent
    {
        public override string name() { return "SI"; }
        public override string display_name() { return "SI"; }

        #region interface implementation methods

        public override void registerEvaluationUnits(EvaluationUnitManager mngr)
        {
            var item = new EvaluationUnit(name(), display_name(), "Define Materials SI.");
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
            unit.RegisterInputParam(new Param_Number(), "Thickness [mm]", "Thickness", "Extrude element along dimension A to calculate quantity.");
            unit.Inputs[0].Parameter.Optional = true;

            GH_ExtendableMenu unitsmenu = new GH_ExtendableMenu(0, "units");
            unitsmenu.Name = "Units";
            unitsmenu.Header = "Set units.";

            MenuPanel unitsPanel = new MenuPanel(0, "Units");
            unitsPanel.ShowToolTip = true;
            unitsPanel.Description = "Set Units.";
            unitsPanel.Name = "Set Units.";

            _unitsDrop = new MenuDropDown(0, "units_drop", "Units");
            _unitsDrop.ValueChanged += new ValueChangeEventHandler(this._unitsDrop__valueChanged);
            _unitsDrop.Header = "Select Units.\n";
            _unitsDrop.Name = "Units";
            _unitsDrop.Description = "";
            // Placeholder so the drop-down has an item before any profile arrives; the first
            // UpdateUnits call with a non-empty unit list clears it.
            _unitsDrop.AddItem("Empty", "Empty");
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
            this.setModelProps();
        }

        protected void setModelProps()
        {
            Parent_Component.ExpireSolution(true);
        }
        /// <summary>
        /// Units currently loaded in the drop-down, in item order; each new profile's list is
        /// compared against it.
        /// </summary>
        List<string> _unitsList = new List<string>();

        // Update dropdown menu with new units, if they are different from the old ones
        private void UpdateUnits(List<string> units)
        {
            // An unchanged list keeps the drop-down and its selection; since the list starts
            // empty, a profile with no allowed units leaves the placeholder in place.
            if ((_unitsList != null) && (units.SequenceEqual(_unitsList))) { return; }
            _unitsDrop.Clear();
            _unitsList = new List<string>();
            foreach (string s in units)
            {
                _unitsDrop.AddItem(s, s);
                _unitsList.Add(s);
            }

            // Restores the selection by matching LastValidText against the rebuilt item names.
            int i = _unitsDrop.Items.Select(x => x.name).ToList().IndexOf(_unitsDrop.LastValidText);
            _unitsDrop.Value = i;
        }

        public override void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            LCAProfile lca_profile = GetProfile(DA, out msg, out level);

            if (lca_profile == null)
                return;

            UpdateUnits(lca_profile.AllowedUnits);

            // Thickness in mm
            string units = _unitsDrop.Items[_unitsDrop.Value].name;
            // The drop-down name serves as both the material's units and the metric unit. 0.001
            // turns mm into metres (200 mm → 0.2 m), and the conversion is 1.
            DefineMaterial(DA, lca_profile, units, units, UnitTypes.SI, 0.001, 1, ref msg, ref level);
        }

        // The LCA Profile of input 0, else the message that it is missing
        internal static LCAProfile GetProfile(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level)
        {
            msg = "";
            // level is Error on every return; only msg distinguishes success (empty) from a
            // missing profile.
            level = GH_RuntimeMessageLevel.Error;

            GH_SeltaDex lca_gh = null;
            DA.GetData(0, ref lca_gh);
            // A null goo and one whose value is not an LCAProfile both yield null.
            LCAProfile lca_profile = lca_gh?.Value as LCAProfile;

            if (lca_profile == null)
                msg = "Provide valid LCA Profile.";

            return lca_profile;
        }

        // Sets the material of the profile in the given units: the explicit quantity wins over the quantity of the geometry,
        // which is modelled in metres and taken in the metric units, then converted
        internal static void DefineMaterial(IGH_DataAccess DA, LCAProfile lca_profile, string units, string metricUnits, UnitTypes unitTypes,
                                            double thicknessToMetres, double conversion, ref string msg, ref GH_RuntimeMessageLevel level)
        {
            IGH_GeometricGoo geometricGoo = null;
            // Inputs are read by index: 0 profile, 1 geometry, 2 thickness, 3 explicit quantity;
            // an unset geometry leaves geometricGoo null.
            DA.GetData(1, ref geometricGoo);

            Material material = new Material(lca_profile);
            material.Units = units;
            material.GeometryBase = GetGeometry(geometricGoo);
            material.UnitTypes = unitTypes;

            double quantity = 0;
            double thickness = 0;
            // hasThickness records whether a thickness was supplied, since 0 is also the default.
            bool hasThickness = DA.GetData(2, ref thickness);

            if (DA.GetData(3, ref quantity))
            {
                // An explicit quantity is taken as given, in the displayed units, with no
                // conversion.
                material.Quantity = quantity;
                // Thickness only counts for m2 materials or for deriving a volume, so with an
                // explicit non-m2 quantity it is reported as ignored through the ref message and
                // level.
                if (hasThickness && metricUnits != "m2")
                {
                    msg = "Thickness will be ignored.";
                    level = GH_RuntimeMessageLevel.Warning;
                }
            }
            else
            {
                // Geometry in metres yields m2 or m3, which the conversion then scales; any other
                // unit, such as kg, yields 0 here and so needs an explicit quantity.
                material.Quantity = GeometryQuantity(material.GeometryBase, metricUnits, thickness * thicknessToMetres) * conversion;
            }

            // For m2 materials the thickness is stored as entered, in mm or inches, not in metres.
            if (hasThickness && metricUnits == "m2")
                material.Thickness = thickness;

            // A zero quantity covers no geometry, an unsupported geometry, a non-area or
            // non-volume unit without an explicit quantity, or an open shape in m3 without
            // thickness; no output is set then.
            if (material.Quantity == 0 || material.Units == "")
            {
                msg = "Missing input parameters. Provide Rhino geometry or explicit quantity.";
                level = GH_RuntimeMessageLevel.Error;
                return;
            }

            DA.SetData(0, material);
        }

        // The Rhino geometry held by the geometry input
        internal static GeometryBase GetGeometry(IGH_GeometricGoo goo)
        {
            // Tries Brep, then Surface, then Mesh; any other goo type or null yields null.
            return (goo as GH_Brep)?.Value ?? (goo as GH_Surface)?.Value ?? (GeometryBase)(goo as GH_Mesh)?.Value;
        }

        // Quantity in m2 or m3 of geometry modelled in metres: the area, the volume of a closed one or its area x thickness [m]
        internal static double GeometryQuantity(GeometryBase geometry, string units, double thickness)
        {
            // A Surface is turned into a Brep so one area and volume path serves both.
            Brep brep = geometry is Surface ? ((Surface)geometry).ToBrep() : geometry as Brep;
            Mesh mesh = geometry as Mesh;

            if (brep == null && mesh == null)
                return 0;

            // Area is computed for every supported geometry, even when a volume is wanted, because
            // it is the m3 fallback.
            double area = brep != null ? AreaMassProperties.Compute(brep).Area : AreaMassProperties.Compute(mesh).Area;

            switch (units.ToLower())
            {
                case "m2":
                    return area;
                case "m3":
                    // A solid Brep or closed Mesh gives its true volume; otherwise an open shape
                    // gets depth from the thickness, e.g. 10 m² × 0.2 m = 2 m³, and zero thickness
                    // gives 0.
                    if (brep != null && brep.IsSolid)
                        return VolumeMassProperties.Compute(brep).Volume;
                    if (mesh != null && mesh.IsClosed)
                        return VolumeMassProperties.Compute(mesh).Volume;
                    return area * thickness;
                // Units that are neither area nor volume cannot be derived from geometry.
                default:
                    return 0;
            }
        }

    }
}
