/*
 * Builds a hidden Grasshopper component that picks one LCA profile from a filtered database and
 * outputs it. The menus built in RegisterEvaluationUnits hold one profile dropdown plus five
 * filter dropdowns and a checkbox, and any change to them expires the solution. SolveInstance
 * fills the filter dropdowns from ResourceCollection once, then calls updateResources, which
 * filters the profiles by the filter keys and the optional search text and refills the profile
 * dropdown. The restoreSelection flag, set by loading, by picking a profile and at the end of each
 * solve, decides whether the saved profile id and filter texts are mapped back onto the rebuilt
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Grasshopper.Kernel;
using SeltaDex.Utilities;
using SeltaDex.UIWidgets;
using SeltaDex.GUI;
using SeltaDex.LCA;
using System.Runtime;
using SeltaDex.HelperLibraries;
using SeltaDex.Properties;
using Grasshopper.GUI.HTML;
using GH_IO.Serialization;
using Grasshopper.GUI;

namespace SeltaDex.Deprecated
{

    /// <summary>
    /// Switcher component whose state lives in the dropdown controls and a few fields shared
    /// between the event handlers and SolveInstance.
    /// </summary>
    [Serializable()]
    public class Component_SelectLCAProfile_GUI_OBSOLETE_2 : GH_SwitcherComponent
    {

        /// <summary>
        /// _lcaDrop0 lists the filtered profiles; _lcaDrop1 to _lcaDrop5 are filters whose keys sit
        /// in _resourceNames in the order domains, countries, subtypes, types, data source, so
        /// _lcaDrop5 reads _resourceNames[4].
        /// </summary>
        private MenuDropDown _lcaDrop0, _lcaDrop1, _lcaDrop2, _lcaDrop3, _lcaDrop4, _lcaDrop5;
        private MenuCheckBox _checkSystemsAndAssemblies;
        /// <summary>
        /// Mirrors the checkbox and is passed to FilterResources as its last argument.
        /// </summary>
        private bool _systems_assemblies = false;

        /// <summary>
        /// One key list per filter dropdown, each starting with "ALL", so a dropdown's Value
        /// indexes its list directly.
        /// </summary>
        private List<List<string>> _resourceNames;
        private List<Dictionary<string, string>> _dictionaries;

        /// <summary>
        /// Profiles from the last filter run; item r of _lcaDrop0 is _resources[r] for the first
        /// _max_resources_in_dropdown entries.
        /// </summary>
        private List<LCAProfile> _resources;
        /// <summary>
        /// When true, rebuilt dropdowns try to reselect their saved id or text instead of keeping
        /// whatever value they hold.
        /// </summary>
        private bool restoreSelection = false;

        /// <summary>
        /// Menu labels are cut to this many characters, e.g. a 26-character name shows only its
        /// first 20.
        /// </summary>
        private int _maxMenuItemLength = 20;

        /// <summary>
        /// Caps how many filtered profiles are added to the profile dropdown.
        /// </summary>
        private int _max_resources_in_dropdown = 100;




        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public Component_SelectLCAProfile_GUI_OBSOLETE_2() : base("Select LCA Profile", "LCA Profile", "Selects a LCA Profile. Use filters and search parameter to navigate the database.",
            "SeltaDex", "SeltaDex")
        {
            Hidden = true;
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Search String", "Search Profile", "Search LCA Profile in the database.", GH_ParamAccess.item);
            // With the input unconnected, the search string stays empty in SolveInstance.
            pManager[pManager.ParamCount - 1].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_SeltaDex_GUI(),
                "LCA Profile",
                "LCA Profile",
                $"LCA Profile for Life Cycle Analysis.",
                GH_ParamAccess.item);
        }

        #region GUI

        

        /// <summary>
        /// Builds two expanded menus: one holding the profile dropdown, the other holding the five
        /// filter dropdowns and the checkbox.
        /// </summary>
        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            EvaluationUnit evaluation = new EvaluationUnit(
                "ProfileSelector", // unit title with no extension param
                "LCA Profile", // unit title with extension param
                "Select a Profile for the Life Cycle Analysis.",
                null); // has no evaluation delegate

            mngr.RegisterUnit(evaluation);

            // basic GH Menu with any number of menu panels attached.
            GH_ExtendableMenu basicMenu1 = new GH_ExtendableMenu(0, "profile");
            basicMenu1.Name = "Select Profile";
            basicMenu1.Header = "Choose LCA Profile.";
            basicMenu1.Expand();

            MenuPanel profilePanel = new MenuPanel(0, "Filter");
            profilePanel.ShowToolTip = true;
            profilePanel.Description = "Select LCA Profile.";
            profilePanel.Name = "Choose LCA Profile.";


            MenuStaticText profileText = new MenuStaticText();
            profileText.Text = "LCA Profile";
            profileText.Header = "Choose LCA Profile.";
            profilePanel.AddControl(profileText);

            _lcaDrop0 = new MenuDropDown(0, "dropdown1", "LCA Profile");
            // The profile dropdown has its own handler because its description comes from
            // _resources rather than from the item name.
            _lcaDrop0.ValueChanged += new ValueChangeEventHandler(_loadDrop0__valueChanged);
            _lcaDrop0.Header = @"List of LCA Profiles.
";
            _lcaDrop0.ShowToolTip = true;
            _lcaDrop0.Description = "";
            _lcaDrop0.Name = "LCA Profile";
            profilePanel.AddControl(_lcaDrop0);

            // attach the menu to the evaluation
            evaluation.AddMenu(basicMenu1);

            basicMenu1.AddControl(profilePanel);

            GH_ExtendableMenu expandFilter = new GH_ExtendableMenu(1, "filter");
            expandFilter.Name = "Filters";
            expandFilter.Header = "Filter LCA Profile.";
            expandFilter.Expand();

            MenuPanel filterPanel = new MenuPanel(1, "Filter");
            filterPanel.ShowToolTip = true;
            filterPanel.Description = "Filter LCA Profiles.";
            filterPanel.Name = "Filters";


            MenuStaticText filterText1 = new MenuStaticText();
            filterText1.Text = $"Map to";
            filterText1.Header = $"Filter for data domains";
            filterPanel.AddControl(filterText1);

            _lcaDrop1 = new MenuDropDown(1, "dropdown1", "data domains");
            // All filter dropdowns share one handler that clears restoreSelection before
            // recomputing.
            _lcaDrop1.ValueChanged += new ValueChangeEventHandler(_loadDrop__valueChanged);
            _lcaDrop1.Header = @"Filter for data domains.
";
            _lcaDrop1.ShowToolTip = true;
            _lcaDrop1.Name = "Data Domain";
            _lcaDrop1.Description = "";
            filterPanel.AddControl(_lcaDrop1);



            MenuStaticText filterText5 = new MenuStaticText();
            filterText5.Text = $"Data Source";
            filterText5.Header = $"Filter for Data Source";
            filterPanel.AddControl(filterText5);

            _lcaDrop5 = new MenuDropDown(5, "dropdown5", "epdPrograms");
            _lcaDrop5.ValueChanged += new ValueChangeEventHandler(_loadDrop__valueChanged);
            _lcaDrop5.Header = @"Filter for Data Source.
";
            _lcaDrop5.ShowToolTip = true;
            _lcaDrop5.Name = "Data Source";
            _lcaDrop5.Description = "";
            filterPanel.AddControl(_lcaDrop5);


            MenuStaticText filterText2 = new MenuStaticText();
            filterText2.Text = $"Country";
            filterText2.Header = $"Filter for countries";
            filterPanel.AddControl(filterText2);

            _lcaDrop2 = new MenuDropDown(2, "dropdown2", "countries");
            _lcaDrop2.ValueChanged += new ValueChangeEventHandler(_loadDrop__valueChanged);
            _lcaDrop2.Header = @"Filter for countries.
";
            _lcaDrop2.ShowToolTip = true;
            _lcaDrop2.Name = "Country";
            _lcaDrop2.Description = "";
            filterPanel.AddControl(_lcaDrop2);

            MenuStaticText filterText3 = new MenuStaticText();
            filterText3.Text = $"Material";
            filterText3.Header = $"Filter for subtypes";
            filterPanel.AddControl(filterText3);

            _lcaDrop3 = new MenuDropDown(3, "dropdown3", "subtypes");
            _lcaDrop3.ValueChanged += new ValueChangeEventHandler(_loadDrop__valueChanged);
            _lcaDrop3.Header = @"Filter for subtypes.
";
            _lcaDrop3.ShowToolTip = true;
            _lcaDrop3.Name = "Subtype";
            _lcaDrop3.Description = "";
            filterPanel.AddControl(_lcaDrop3);

            MenuStaticText filterText4 = new MenuStaticText();
            filterText4.Text = $"Type";
            filterText4.Header = $"Filter for types";
            filterPanel.AddControl(filterText4);

            _lcaDrop4 = new MenuDropDown(4, "dropdown4", "types");
            _lcaDrop4.ValueChanged += new ValueChangeEventHandler(_loadDrop__valueChanged);
            _lcaDrop4.Header = @"Filter for types.
";
            _lcaDrop4.ShowToolTip = true;
            _lcaDrop4.Name = "Type";
            _lcaDrop4.Description = "";
            filterPanel.AddControl(_lcaDrop4);

            // Toggles the systems-and-assemblies flag used by the filter.
            _checkSystemsAndAssemblies = new MenuCheckBox(2, "checkbox_systems_assemblies", "Systems and assemblies");
            _checkSystemsAndAssemblies.ValueChanged += _assemblyCheck__valueChanged;

            _checkSystemsAndAssemblies.Name = "Display just Systems and assemblies";
            _checkSystemsAndAssemblies.Header = "Toggle display";

            // Starts the checkbox from the field's current value.
            _checkSystemsAndAssemblies.Active = _systems_assemblies;
            _checkSystemsAndAssemblies.Header =  "Enables/disablesSystems and assemblies";
            filterPanel.AddControl(_checkSystemsAndAssemblies);

            evaluation.AddMenu(expandFilter);
            expandFilter.AddControl(filterPanel);
        }

        protected override void OnComponentLoaded()
        {
            // Set before base loading so the first solve after opening a file reselects the saved
            // profile by id.
            restoreSelection = true;
            base.OnComponentLoaded();
        }

        protected override void OnComponentReset(GH_ExtendableComponentAttributes attr)
        {
            base.OnComponentReset(attr);
        }


        /// <summary>
        /// Runs for any filter dropdown: shows the chosen item's name as its description and
        /// recomputes.
        /// </summary>
        private void _loadDrop__valueChanged(object sender, EventArgs e)
        {
            MenuDropDown drop = (MenuDropDown)sender;

            drop.Description = drop.Items[drop.Value].name;

            // Cleared so the next updateResources does not map the old profile id back onto the
            // newly filtered list.
            restoreSelection = false;
           
            setModelProps();

        }

        private void _loadDrop0__valueChanged(object sender, EventArgs e)
        {
            MenuDropDown drop = (MenuDropDown)sender;

            // Valid because profile items are added in _resources order.
            drop.Description = _resources[drop.Value].FullName;

            // Keeps the picked profile's id selected when the list is rebuilt in the next solve.
            restoreSelection = true;

           

            setModelProps();

        }

        private void _assemblyCheck__valueChanged(object sender, EventArgs e)
        {
            _systems_assemblies = ((MenuCheckBox)sender).Active;
            setModelProps();
        }


        protected void setModelProps()
        {
            // Marks the component expired and asks for a new solution, which runs SolveInstance
            // with the new menu values.
            ExpireSolution( true);
        }



        /// <summary>
        /// Fills the five filter dropdowns from the ResourceCollection dictionaries and records
        /// each dropdown's keys in _resourceNames, in the same order as the displayed values.
        /// </summary>
        private void populateDropDownMenus()
        {

            // The order here must match _dictionaries and the _resourceNames indexes read in
            // updateResources.
            List<MenuDropDown> dropDownMenus = new List<MenuDropDown>() { _lcaDrop1, _lcaDrop2, _lcaDrop3, _lcaDrop4, _lcaDrop5 };
            _dictionaries = new List<Dictionary<string, string>>() { ResourceCollection.Domains, 
                ResourceCollection.Countries, ResourceCollection.SubTypes, ResourceCollection.Types, ResourceCollection.DataSource};
            _resourceNames = new List<List<string>>();

            for (int dropNr = 0; dropNr < 5; dropNr++)
            {
                List<string> resourceNames = new List<string>();

                // "ALL" goes first in both the key list and the dropdown so the two stay
                // index-aligned.
                resourceNames.Add("ALL");

                dropDownMenus[dropNr].Clear();
                dropDownMenus[dropNr].AddItem("ALL", "ALL");

                foreach(KeyValuePair<string,string> entry in _dictionaries[dropNr])
                {
                    resourceNames.Add(entry.Key);
                    // Shown label is the dictionary value cut to _maxMenuItemLength; the key is
                    // stored only in resourceNames.
                    string menuItem = entry.Value.Length <= _maxMenuItemLength ? entry.Value : entry.Value.Substring(0, _maxMenuItemLength);

                    dropDownMenus[dropNr].AddItem(entry.Value,
                        menuItem); 
                }

                // Shows at most 10 items at once, fewer for short lists.
                dropDownMenus[dropNr].VisibleItemCount = Math.Min(10, dropDownMenus[dropNr].Items.Count);

                _resourceNames.Add(resourceNames);

               // set initial value of filters        
                if (restoreSelection)
                {
                    // Looks up the saved text among the item names to reselect the same filter
                    // after the list is rebuilt.
                    int currentValue = dropDownMenus[dropNr].Items.Select(x => x.name).ToList().IndexOf(dropDownMenus[dropNr].LastValidText);

                    dropDownMenus[dropNr].Value = Math.Min(dropDownMenus[dropNr].Items.Count, currentValue);
                }
                else if(dropNr == 3 && dropDownMenus[dropNr].LastValidText != "")
                {
                    dropDownMenus[dropNr].Value = _resourceNames[dropNr].IndexOf("generic");
                }
                else if (dropNr == 0 && dropDownMenus[dropNr].LastValidText != "")
                {
                    dropDownMenus[dropNr].Value = _resourceNames[dropNr].IndexOf("CML");
                }
                else
                {
                    // Otherwise the filter falls back to "ALL".
                    dropDownMenus[dropNr].Value = 0;
                }
            }
        }
        /// <summary>
        /// Refills the profile dropdown; with reset true it first reruns the database filter, and
        /// msg returns a warning when a saved profile could not be found.
        /// </summary>
        private void updateResources(out string msg, string searchstring, bool reset = true)
        {

            msg = "";

            // Read before Clear so the saved id survives the rebuild.
            string lastvalidId = _lcaDrop0.LastValidId;

            _lcaDrop0.Clear();

            // filter resources if reset is true. Reset will always be true if toggles have been changed in the GUI. If set false, the same drop down menu is used and we should only 
            // map the ID to a valid index.
            if (reset)
            {


                // Each filter's selected index picks its key from _resourceNames, e.g. Value 0
                // passes "ALL".
                _resources = SeltaDex.HelperLibraries.Component_LCAProfile.FilterResources(
                    _resourceNames[0][_lcaDrop1.Value],
                    _resourceNames[1][_lcaDrop2.Value],
                    _resourceNames[2][_lcaDrop3.Value],
                    _resourceNames[3][_lcaDrop4.Value],
                   _resourceNames[4][_lcaDrop5.Value],
                    searchstring,
                    _systems_assemblies);

            }

            if (_resources.Count > 0)
            {
                for (int r = 0; r < Math.Min(_max_resources_in_dropdown, _resources.Count); r++)
                {
                    string fullname = _resources[r].FullName;
                    string id = _resources[r].Id;
                    // Same truncation as the filter labels; the full name and id are stored
                    // alongside.
                    string menuItem = fullname.Length <= _maxMenuItemLength ? fullname : fullname.Substring(0, _maxMenuItemLength);

                    // The id is kept per item so the selection can be restored by id rather than
                    // by position.
                    _lcaDrop0.AddItem(fullname, menuItem, id);
                }

                _lcaDrop0.VisibleItemCount = Math.Min(10, _resources.Count);

                // The description shows the first profile's full name until a selection handler
                // updates it.
                _lcaDrop0.Description = _lcaDrop0.Items[0].name;
            }
            else
            {
                // With no profiles, the dropdown is just set to its first index.
                _lcaDrop0.Value = 0;
            }

            if (restoreSelection)
            {
                int currentValue = 0;

                // Restores by id: if the saved id sits at position 7 of the new list, Value
                // becomes 7; if it is absent, Value falls back to 0.
                if (_lcaDrop0.Items.Count > 0 && lastvalidId != "")
                {
                    currentValue = _lcaDrop0.Items.Select(x => x.id).ToList().IndexOf(lastvalidId);

                    if (currentValue < 0)
                    {
                        // The warning is only produced when the dropdown has an id but no text,
                        // and the id was not matched.
                        if (_lcaDrop0.LastValidText == "" && _lcaDrop0.LastValidId != "")
                        {

                            msg = $"LCA Profile dropdown menu reset to default. Saved resource was not found in the database.";

                        }

                        currentValue = 0;

                    }
                }

                _lcaDrop0.Value = currentValue;

            }

           
        }


        #endregion

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {
           
            
                // check and quit
                if (ResourceCollection.CollectionError != "")
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ResourceCollection.CollectionError);

                    return; // Breaks out of the method immediately
                }

            // Lays out the attributes so the menus are drawn at their current size.
            base.Attributes.PerformLayout();

            string msg = "";



            // The filter dropdowns are filled only while the first filter is still empty, so later
            // solves keep the user's filter choices.
            if (_lcaDrop1.Items.Count == 0)
            {
                populateDropDownMenus();
            }


            string searchstring = "";

            // Leaves searchstring empty if no value is supplied.
            DA.GetData(0, ref searchstring);

            // Always refilters here, so changes to filters, the checkbox or the search text all
            // take effect.
            updateResources(out msg, searchstring, true);

            if (msg != "")
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
            }


            // Set after the solve so later solves, e.g. from a changed search string, keep the
            // current profile selected by id.
            restoreSelection = true;

            LCAProfile goo = new LCAProfile();


            if (_resources.Count > 0)
            {
                // The dropdown index maps straight into _resources because both share the same
                // order.
                goo = _resources[_lcaDrop0.Value];
            }
            else
            {
                // With no matching profiles nothing is written to the output.
                goo = null;

                return;
            }


            DA.SetData(0, goo);
        }



        #region component settings

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resources.SelectProfile;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper identifies saved instances of this component by this id.
            get { return new Guid("a0c2a5e0-1ecb-422e-9ff7-941b95f3bd7b"); }
        }

        /// <summary>
        /// Keeps the component out of the toolbar panels.
        /// </summary>
        public override GH_Exposure Exposure
            => GH_Exposure.hidden;

        protected override string HtmlHelp_Source()
        {

            // Builds the help page from the component name and description, linking to the help
            // URL from Server.
            return new GH_HtmlFormatter(this)
            {
                Title = Name,
                Description = $"<p>{Description}<br><br><br><b>More information in Customer Support Center:</b></p>",
                WebPageURI = Server.HelpURL
            }.HtmlFormat();
        }

        #endregion

    }
}
