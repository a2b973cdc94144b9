/*
 * Grasshopper component that turns a list of LCA materials into Construction objects, each tagged
 * with a building class and an optional comment. The class comes from the explicit "Set Class"
 * plug when it holds a value, and otherwise from a drop-down filled from
 * ResourceCollection.Classes. SolveInstance works out the class first, then checks the materials,
 * then builds either one grouped Construction or one Construction per material. While the explicit
 * plug is in use, the drop-down index is parked in _menuLastValue so it can be restored once the
 * plug is emptied again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using SeltaDex.GUI;
using SeltaDex.LCA;
using SeltaDex.Properties;
using SeltaDex.UIWidgets;

namespace SeltaDex.Utilities
{
    public class Component_CreateConstruction_GUI : GH_SwitcherComponent
    {
        /// <summary>
        /// Drop-down of building classes. It is cleared while an explicit class is supplied and is
        /// refilled lazily in SolveInstance.
        /// </summary>
        private MenuDropDown _classDrop;
        /// <summary>
        /// Drop-down index saved when an explicit class takes over. 0 also means "nothing saved",
        /// so an index of 0 is never restored this way, and the field is set back to 0 after each
        /// restore.
        /// </summary>
        private int _menuLastValue;
        /// <summary>
        /// Caps how many drop-down rows show at once.
        /// </summary>
        private int _maxVisibleItemCount = 10;

        /// <summary>
        /// Initializes a new instance of the Component_CreateConstruction_GUI class.
        /// </summary>
        public Component_CreateConstruction_GUI() : base("Create Construction", "Construction", "Creates a Contruction for the LCA. Constructions are the input of the LCA and they might have multiple different Materials.", "SeltaDex", "SeltaDex")
        {
            // Calling into Server also runs Server's static constructor on first use, so login and
            // API state exist before any solve.
            Server.CheckFilenameExists();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_SeltaDex_GUI(), "Material", "Material", "Material for Life Cycle Analysis.", GH_ParamAccess.list);
            // All three inputs are optional so the component can still solve without them. Missing
            // materials are reported as a warning in SolveInstance rather than by Grasshopper.
            pManager[0].Optional = true;
            pManager.AddTextParameter("Comment", "Comment", "Assign a comment to the LCA Component.", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager.AddBooleanParameter("Group Materials", "Group", "Group Materials into a single Construction.", GH_ParamAccess.item);
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_SeltaDex_GUI(), "Construction", "Cons", "Construction for Life Cycle Analysis.", GH_ParamAccess.list);
        }

        /// <summary>
        /// The unit adds a fourth input, "Set Class", after the three registered inputs, which is
        /// why SolveInstance reads the class from index 3.
        /// </summary>
        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            EvaluationUnit classUnit = new EvaluationUnit("Class", "Class", " name for building class.");
            mngr.RegisterUnit(classUnit);

            GH_ExtendableMenu menu = new GH_ExtendableMenu(0, "class");
            menu.Name = "Class";
            menu.Header = "Class.";
            menu.Expand();

            MenuPanel panel = new MenuPanel(0, "Class");
            panel.ShowToolTip = true;
            panel.Description = "Select Class.";
            panel.Name = "Class";

            _classDrop = new MenuDropDown(0, "dropdown1", "data domains");
            // Any change of selection re-runs the solution through setModelProps.
            _classDrop.ValueChanged += _loadDrop__valueChanged;
            _classDrop.Header = "Select Class.\n";
            _classDrop.ShowToolTip = false;
            _classDrop.Name = "Class";
            panel.AddControl(_classDrop);

            menu.AddControl(panel);
            classUnit.AddMenu(menu);

            // Class Menu
            GH_ExtendableMenu classMenu = new GH_ExtendableMenu(1, "Expl");
            classMenu.Name = "Explicit Class";
            classMenu.Header = "Explicit Class.";
            classMenu.Expand();

            // This is the unit's only input, so Inputs[0] refers to it. It is optional so that an
            // empty plug falls back to the drop-down.
            classUnit.RegisterInputParam(new Param_String(), "Set Class", "Class", "Set building class manually.", GH_ParamAccess.item);
            classUnit.Inputs[0].Parameter.Optional = true;
            classMenu.RegisterInputPlug(classUnit.Inputs[0]);

            classUnit.AddMenu(classMenu);
        }

        protected override void OnComponentLoaded()
        {
        }

        protected override void OnComponentReset(GH_ExtendableComponentAttributes attr)
        {
        }

        private void _loadDrop__valueChanged(object sender, EventArgs e)
        {
            // ReSharper disable once UnusedVariable
            MenuDropDown dropDown = (MenuDropDown)sender;

            setModelProps();
        }

        /// <summary>
        /// ExpireSolution(true) marks the component as expired and schedules a new solution, so
        /// SolveInstance picks up the new drop-down value.
        /// </summary>
        protected void setModelProps()
        {
            // Change Resource Properties

            ExpireSolution(true);
        }

        /// <summary>
        /// Refills the drop-down from ResourceCollection.Classes and reselects the entry whose name
        /// matches LastValidText.
        /// </summary>
        private void populateDropDownMenu()
        {
            // Populate drop down menu based on saved valid Resource Collections

            _classDrop.Clear();

            if (ResourceCollection.Classes != null)
            {
                for (int i = 0; i < ResourceCollection.Classes.Count; i++)
                {
                    _classDrop.AddItem(ResourceCollection.Classes[i], ResourceCollection.Classes[i]);
                }

                if (_classDrop.Items.Count > 0)
                {
                    List<string> outList = _classDrop.Items.Select(x => x.name).ToList();
                    int index = outList.IndexOf(_classDrop.LastValidText);
                    _classDrop.Value = index;
                }
            }

            // With the 23 classes from GenerateClasses this gives min(10, 23) = 10 visible rows;
            // an empty list gives 0.
            _classDrop.VisibleItemCount =  Math.Min(_maxVisibleItemCount, _classDrop.Items.Count);
        }

        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {
            // Overrides implentation to read input plugs into list

            // Retrieve Building Class
            string buildingClass = "";
            // GetData returns false when the plug is empty, and then the drop-down supplies the
            // class. Otherwise the explicit text wins.
            if (!DA.GetData(3, ref buildingClass))
            {
                // The drop-down is empty on the first solve and right after an explicit class has
                // been removed, so it is refilled before its value is read.
                if (_classDrop.Items.Count == 0)
                {
                    // populates the drop down menu if currently empty    
                    populateDropDownMenu();

                    // attempts to reset the menu to the last saved index
                    if (_menuLastValue != 0)
                    {
                        _classDrop.Value = _menuLastValue;
                    }

                    buildingClass = _classDrop.Items[_classDrop.Value].name;
                    // Resetting to 0 means a saved index is applied only once.
                    _menuLastValue = 0;
                }
                else
                {
                    // attempts to reset the menu to the last saved index
                    if (_menuLastValue != 0)
                    {
                        _classDrop.Value = _menuLastValue;
                    }

                    buildingClass = _classDrop.Items[_classDrop.Value].name;
                    _menuLastValue = 0;
                }
            }
            else
            {
                // The index is saved only when nothing is stored yet, which keeps the value from
                // the moment the explicit class first appeared across later solves.
                if (_menuLastValue == 0)
                {
                    // saves the drop down menu index
                    _menuLastValue = _classDrop.Value;
                }

                // saves the input of the explicit class, clears the menu until input cleared
                _classDrop.Clear();
            }

            bool groupMaterials = false;
            string metaInfo = "";

            // Load input values into local variables
            List<GH_SeltaDex> materialParts = new List<GH_SeltaDex>();
            List<Material> elements = new List<Material>();

            // An empty list or any null entry stops the solve with a warning and no output. This
            // also guarantees that Construction's list constructor, which reads elements[0], never
            // gets an empty list.
            if (!DA.GetDataList(0, materialParts) || materialParts.Count == 0 || materialParts.Any(x => x == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Provide valid Materials.");
                return;
            }

            // convert GH_SeltaDex elements into Material types
            elements = materialParts.Select(x => new Material((Material)x.Value)).ToList();

            // Only a mix of METRIC and IMPERIAL is rejected. A list that is all one system, or
            // that also holds other unit types, passes.
            if (elements.Any(x => x.UnitTypes == UnitTypes.METRIC) && elements.Any(x => x.UnitTypes == UnitTypes.IMPERIAL))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Provide Materials with consistent units.");
                return;
            }

            // Comment and Group are read only after validation; when unset they keep "" and false.
            DA.GetData(1, ref metaInfo);
            DA.GetData(2, ref groupMaterials);

            List<Construction> cons = new List<Construction>();

            // Example: three materials with Group set to true give one Construction holding all
            // three. With Group false they give three single-material Constructions, each with the
            // same class and comment.
            if (groupMaterials)
            {
                Construction construction = new Construction(elements);

                construction.Class = buildingClass;
                construction.Comment = metaInfo;

                cons.Add(construction);
            }
            else
            {
                foreach (Material material in elements)
                {
                    Construction construction = new Construction(new List<Material> { material });

                    construction.Class = buildingClass;
                    construction.Comment = metaInfo;

                    cons.Add(construction);
                }
            }

            DA.SetDataList(0, cons);

        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override Bitmap Icon => Resources.CreateConstruction;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("fadf4851-2800-4e43-bd96-b2a3d399e63b");

        /// <summary>
        /// Places the component in the secondary section of its toolbar panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override string HtmlHelp_Source()
        {
            // The help page is built from the component's Name and Description and points to
            // Server.HelpURL.
            Grasshopper.GUI.HTML.GH_HtmlFormatter source = new Grasshopper.GUI.HTML.GH_HtmlFormatter(this)
            {
                Title = Name,
                Description = "<p>" + Description + "<br><br><br><b>More information in Customer Support Center:</b></p>",
                WebPageURI = Server.HelpURL
            };

            return source.HtmlFormat();
        }
    }
}
