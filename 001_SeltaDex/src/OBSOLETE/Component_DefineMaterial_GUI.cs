/*
 * A Grasshopper component that builds a Material from an LCA profile, a unit chosen from a
 * dropdown, and a quantity. The quantity is either entered explicitly or measured as the area or
 * volume of attached Rhino geometry. Each solve refills the dropdown from the profile's allowed
 * units, and changing the selection expires the solution so it is solved again. An optional
 * explicit-quantity input is added through an extendable menu on the evaluation unit and read as
 * input 3. The component is hidden from the toolbar.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;


using Rhino;
using Rhino.Geometry;

using SeltaDex.Properties;
using SeltaDex.UIWidgets;
using SeltaDex.LCA;
using SeltaDex.GUI;
using SeltaDex.HelperLibraries;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SeltaDex.Deprecated
{
    /// <summary>
    /// Defines a Grasshopper Component.
    /// </summary>
    public class Component_DefineMaterial_GUI_OBSOLETE_UPDATE : GH_SwitcherComponent
    {
        #region Ant Process
        /// <summary>
        /// Created in RegisterEvaluationUnits and read in SolveInstance; _unitsList mirrors its
        /// item names so unit lists can be compared and looked up by index.
        /// </summary>
        private MenuDropDown _unitsDrop;
        private List<String> _unitsList = new List<String>();
        #endregion

        public Component_DefineMaterial_GUI_OBSOLETE_UPDATE()
            : base("Define Material", "Material", "Defines a Material. Materials are made up of a LCA Profile and a Quantity value, which can be obtained from the 3D model.", "SeltaDex", "SeltaDex")
        {
        }

        /// <summary>
        /// These are inputs 0 to 2; the explicit quantity registered on the evaluation unit follows
        /// as input 3.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_SeltaDex_GUI(), "LCA Profile", "LCA Profile", "LCA Profile for Life Cycle Analysis.", GH_ParamAccess.item);
            pManager[0].Optional = false;
            pManager.AddGeometryParameter("Geometry", "Geometry", "Rhino Geometry attached to this building material.", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager.AddNumberParameter("Thickness [m]", "Thickness", "Extrude element along dimension A to calculate quantity.", GH_ParamAccess.item);
            pManager[2].Optional = true;         
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_SeltaDex_GUI(), "Material", "Material", "LCA Material constructed from rhino geometry.", GH_ParamAccess.item);
        }

        #region Ant Code
        /// <summary>
        /// Builds two menus on one evaluation unit: one holds the unit dropdown, and the other
        /// exposes the optional quantity input.
        /// </summary>
        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            EvaluationUnit materialEU = new EvaluationUnit("Material", "Mat", "Material for the Life Cycle Analysis.", null);
            mngr.RegisterUnit(materialEU);
            GH_ExtendableMenu menu = new GH_ExtendableMenu(0, "units");
            menu.Name = "Units";
            menu.Header = "Set units.";

            MenuPanel setUnits = new MenuPanel(0, "Units");
            setUnits.ShowToolTip = true;
            setUnits.Description = "Set Units.";
            setUnits.Name = "Set Units.";

            _unitsDrop = new MenuDropDown(0, "units_drop", "Units");
            // Any selection change triggers a recompute through setModelProps.
            _unitsDrop.ValueChanged += _unitsDrop__valueChanged;
            _unitsDrop.Header = "Select Units.\n";
            _unitsDrop.Name = "Units";
            _unitsDrop.Description = "";
                        
            setUnits.AddControl(_unitsDrop);
            menu.AddControl(setUnits);
            menu.Expand();
            materialEU.AddMenu(menu);

            GH_ExtendableMenu menu2 = new GH_ExtendableMenu(0, "overwrite");
            menu2.Name = "Explicit Quantity";
            menu2.Header = "Set quantity manually.";

            // SolveInstance reads this optional input at index 3.
            materialEU.RegisterInputParam(new Param_Number(), "Set Quantity", "Quantity", "Set quantity manually.", GH_ParamAccess.item);
            materialEU.Inputs[0].Parameter.Optional = true;

            // The loop runs once and attaches the single registered input to the second menu.
            for (int i = 0; i < 1; i++)
            {
                menu2.RegisterInputPlug(materialEU.Inputs[i]);
            }

            menu2.Expand();
            materialEU.AddMenu(menu2);
        }

        private void _unitsDrop__valueChanged(object sender, EventArgs e)
        {
            setModelProps();
            return;
        }
       
        /// <summary>
        /// When the allowed units are unchanged the items are left alone, so the current selection
        /// survives. Otherwise the items are rebuilt and the selection is found again by matching
        /// LastValidText against the new item names.
        /// </summary>
        private void UpdateUnits(List<string> units)
        {
            if(_unitsList != null && units.SequenceEqual(_unitsList))
                return;

            _unitsDrop.Clear(); 
            _unitsList = new List<string>();

            foreach (string u in units)
            {
                _unitsDrop.AddItem(u, u);
                _unitsList.Add(u);
            }

            int index = _unitsDrop.Items.Select(x => x.name).ToList().IndexOf(_unitsDrop.LastValidText);
            _unitsDrop.Value = index; 
        }

        /// <summary>
        /// Selects the given unit if the profile allows it; otherwise it leaves the selection
        /// unchanged and sets msg.
        /// </summary>
        private void AssignUnit(string unit, ref string msg)
        {
            if (!_unitsList.Contains(unit))
            {
                msg = "Set Quantity and Units manually";
                return;
            }

            _unitsDrop.Value = _unitsList.IndexOf(unit);
        }

        protected void setModelProps()
        {
            // ExpireSolution(true) marks the component as expired and asks Grasshopper to solve
            // again.
            ExpireSolution(true);
        }

        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {

            #region Inputs
            GH_SeltaDex lca_gh = new GH_SeltaDex();
            DA.GetData(0, ref lca_gh);

            // Anything that does not cast to LCAProfile, including missing data, stops the solve
            // with an error.
            LCAProfile lca_profile = lca_gh.Value as LCAProfile;

            if (lca_profile == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Provide valid LCA Profile.");
                return;
            }

            // This must run before the selection is read below, so that the dropdown holds this
            // profile's units.
            UpdateUnits(lca_profile.AllowedUnits); 

            Material material = new Material(lca_profile);
            // The unit comes from whichever dropdown item is currently selected.
            material.Units = _unitsDrop.Items[_unitsDrop.Value].name;

            Brep brep = null;
            Mesh mesh = null;
            GH_Brep _ghBrep = null;
            IGH_GeometricGoo geometricGoo = null;

            DA.GetData(1, ref geometricGoo);

            double quantity = 0;
            double thickness = 0;

            if(geometricGoo != null)
            {
                material.GeometryBaseOLD = geometricGoo;
                material.GeometryBase = Subcomponent_DefineMaterialSwitcherSI_GUI.GetGeometry(geometricGoo);

                // An explicit quantity takes priority over measuring the geometry.
                if (DA.GetData(3, ref quantity))
                {
                    material.Quantity = quantity;
                }
                else
                {
                    // Only m2 and m3 are measured from geometry. For any other unit, Quantity
                    // stays 0 unless it is given explicitly, and the check below then rejects it.
                    switch (material.Units)
                    {
                        case "m2":

                            // Breps are tried first, then surfaces converted to breps, then
                            // meshes. Geometry of any other type leaves quantity 0.
                            _ghBrep = geometricGoo as GH_Brep;
                                                      
                            if (_ghBrep != null && _ghBrep.Value != null)
                            {
                                brep = _ghBrep.Value;
                            }
                            else if(geometricGoo as GH_Surface != null && ((GH_Surface)geometricGoo).Value != null)
                            {
                                brep = ((GH_Surface)geometricGoo).Value;
                            }
                            else
                            {
                                GH_Mesh _ghMesh = geometricGoo as GH_Mesh;

                                if (_ghMesh != null && _ghMesh.Value != null)
                                {
                                    mesh = _ghMesh.Value;
                                }
                            }

                            if (brep != null)
                            {                                
                                quantity = AreaMassProperties.Compute(brep).Area;
                            }
                            else if (mesh != null)
                            {
                                quantity = AreaMassProperties.Compute(mesh).Area;
                            }

                            material.Quantity = quantity;


                            // For m2 the thickness is only recorded; it does not change the area.
                            if (DA.GetData(2, ref thickness))
                            {
                                material.Thickness = thickness;
                            }
                            break;            

                        case "m3":

                            _ghBrep = geometricGoo as GH_Brep;

                            if (_ghBrep != null && _ghBrep.Value != null)
                            {
                                brep = _ghBrep.Value;
                            }
                            else if (geometricGoo as GH_Surface != null && ((GH_Surface)geometricGoo).Value != null)
                            {
                                brep = ((GH_Surface)geometricGoo).Value;
                            }
                            else
                            {
                                GH_Mesh _ghMesh = geometricGoo as GH_Mesh;

                                if (_ghMesh != null && _ghMesh.Value != null)
                                {
                                    mesh = _ghMesh.Value;
                                }
                            }

                            if (brep != null)
                            {
                                // A closed solid gives its volume. An open brep needs a thickness,
                                // and 10 m2 of area at 0.2 m gives 2 m3.
                                if (brep.IsSolid)
                                {
                                    quantity = VolumeMassProperties.Compute(brep).Volume;
                                }
                                else if(DA.GetData(2, ref thickness))
                                {
                                    quantity = AreaMassProperties.Compute(brep).Area * thickness;
                                }
                                else
                                {
                                    // The solve goes on with quantity 0, so the check below also
                                    // reports missing input.
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Specify thickness or quantity.");
                                }
                            }
                            else if (mesh != null)
                            {
                                if (mesh.IsClosed)
                                {
                                    quantity = VolumeMassProperties.Compute(mesh).Volume;
                                }
                                else if (DA.GetData(2, ref thickness))
                                {
                                    quantity = AreaMassProperties.Compute(mesh).Area * thickness;
                                }
                                else
                                {
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Specify thickness or quantity.");
                                }
                            }

                            material.Quantity = quantity;
                            break;                   
                    }
                }
            }

            // The explicit quantity is read again here, so it applies even when no geometry was
            // given.
            if(DA.GetData(3, ref quantity))
            {
                material.Quantity = quantity;

                // Alongside an explicit quantity, a thickness is kept only for m2; for any other
                // unit it is reported as ignored.
                if (DA.GetData(2, ref thickness))
                {
                    if (material.Units == "m2")
                    {
                        material.Thickness = thickness;
                    }                        
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Thickness will be ignored.");
                    }
                }
            }
            

            // Nothing is output when the quantity is 0 or no unit is set.
            if(material.Quantity == 0 || material.Units == "")
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Missing input parameters. Provide Rhino geometry or explicit quantity.");
                return;
            }

            DA.SetData(0, material);
            #endregion
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.DefineMaterial_V2;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("eb05852d-ea76-41cd-9fbb-80c026a0f510"); }
        }

        public override GH_Exposure Exposure
        {
            // Hidden exposure keeps the component off the toolbar while still letting existing
            // definitions load it.
            get { return GH_Exposure.hidden; }
        }

        protected override string HtmlHelp_Source()
        {
            return new Grasshopper.GUI.HTML.GH_HtmlFormatter(this) { Title = Name, Description = "<p>" + Description + "<br><br><br><b>More information in Customer Support Center:</b></p>", WebPageURI = Utilities.Server.HelpURL }.HtmlFormat();
        }
        #endregion
    }
}
