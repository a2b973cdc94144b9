/*
 * Builds a hidden, obsolete Grasshopper component that picks one LCA profile from the shared
 * resource collection using five filter drop-downs, an optional search string and optional
 * Login/Update inputs. On each solve it reports any collection error, handles login and update
 * requests, and fills the filter menus the first time. It then filters the resources by the
 * selected keys, narrows them by the search text if one is given, and rebuilds the top profile
 * drop-down from the result. Finally it outputs the profile at the top drop-down's index, but only
 * when between 1 and 100 resources remain. Menu events only record state and expire the solution,
 * so all real work happens inside SolveInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using SeltaDex.Utilities;
using SeltaDex.UIWidgets;


namespace SeltaDex.GUI
{
    /// <summary>
    /// Switcher component with one evaluation unit holding three menus: the profile selector, the
    /// filters, and the update inputs.
    /// </summary>
    [Serializable]
    public class Component_SelectLCAProfile_GUI_OBSOLETE_UPDATE : GH_SwitcherComponent
    {
        #region Fields
        //This component's menus
        MenuDropDown _lcaDrop0, _lcaDrop1, _lcaDrop2, _lcaDrop3, _lcaDrop4, _lcaDrop5;
        /// <summary>
        /// Checkbox state is copied into _systems_assemblies, but SolveInstance only uses the
        /// checkbox to raise a warning; it does not filter anything.
        /// </summary>
        MenuCheckBox _checkSystemsAndAssemblies;
        /// <summary>
        /// Starts false, so the checkbox is created unchecked.
        /// </summary>
        bool _systems_assemblies;
        
       
        /// <summary>
        /// One key list per filter drop-down, each beginning with "ALL", so position n in a list
        /// matches item n of its drop-down.
        /// </summary>
        List<List<string>> _resourceNames;
        /// <summary>
        /// Source dictionaries in the order Domains, Countries, SubTypes, Types, DataSource;
        /// populateDropDownMenus pairs them by index with _lcaDrop1 to _lcaDrop5.
        /// </summary>
        List<Dictionary<string, string>> _dictionaries;
        /// <summary>
        /// Current filtered (and possibly searched) profiles; the top drop-down's item positions
        /// equal indices into this list.
        /// </summary>
        List<LCA.LCAProfile> _resources;
        /// <summary>
        /// Labels longer than 20 characters are cut to their first 20 for display; more than 100
        /// results replace the profile list with a placeholder.
        /// </summary>
        private int _maxMenuItemLength = 20, _max_resources_in_dropdown = 100;
        /// <summary>
        /// True keeps previous drop-down selections across rebuilds; a filter change sets it false
        /// for one solve, and SolveInstance sets it back to true.
        /// </summary>
        private bool restoreSelection = true;
        #endregion



        #region Constructors and Registration
        public Component_SelectLCAProfile_GUI_OBSOLETE_UPDATE() : 
            base("Select LCA Profile", "LCA Profile", 
                "Use filters and search parameter to navigate the database.", "SeltaDex", "SeltaDex")
        {
            // Hidden also turns off preview; Exposure below additionally keeps the component off
            // the toolbar.
            Hidden = true;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Search String", "Search Profile", "Search LCA Profile in the database.", GH_ParamAccess.item);
            // Optional, so SolveInstance can tell through GetData's return value whether search
            // text was supplied.
            pManager[0].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Single item output; SolveInstance leaves it unset when no valid selection exists.
            pManager.AddParameter(new Param_SeltaDex_GUI(), "LCA Profile", "LCA Profile", "LCA Profile for Life Cycle Analysis.", GH_ParamAccess.item);


        }

        /// <summary>
        /// Builds all menus once; the drop-downs stay empty here and are filled lazily in
        /// SolveInstance.
        /// </summary>
        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            //////////////////////////////////////////////////////
            // SELECT LCA PROFILE
            //////////////////////////////////////////////////////
            EvaluationUnit evalUnitProfile = new EvaluationUnit("ProfileSelector", "LCA Profile", "Select a Profile for the Life Cycle Analysis.");
            mngr.RegisterUnit(evalUnitProfile);
            GH_ExtendableMenu selectResourceMenu = new GH_ExtendableMenu(0, "profile");
            selectResourceMenu.Name = "Select Profile";
            selectResourceMenu.Header = "Choose LCA Profile.";
            selectResourceMenu.Expand();


            // SELECT RESOURCE
            MenuPanel selectResourcePanel = new MenuPanel(0, "Filter");
            selectResourcePanel.ShowToolTip = true;
            selectResourcePanel.Description = "Select LCA Profile.";
            selectResourcePanel.Name = "Choose LCA Profile.";
            MenuStaticText staticLcaProfile = new MenuStaticText();
            staticLcaProfile.Text = "LCA Profile";
            staticLcaProfile.Header = "Choose LCA Profile.";
            selectResourcePanel.AddControl(staticLcaProfile);
            // The top drop-down gets its own handler because its description comes from
            // _resources, not from the item name.
            _lcaDrop0 = new MenuDropDown(0, "dropdown1", "LCA Profile");
            _lcaDrop0.ValueChanged += _loadDrop0__valueChanged;
            _lcaDrop0.Header = "List of LCA Profiles.\n";
            _lcaDrop0.ShowToolTip = true;
            _lcaDrop0.Name = "LCA Profile";
            _lcaDrop0.Description = "";
            
            
            selectResourcePanel.AddControl(_lcaDrop0);


            evalUnitProfile.AddMenu(selectResourceMenu);
            selectResourceMenu.AddControl(selectResourcePanel);


            //////////////PANEL 2
            GH_ExtendableMenu filterMenu = new GH_ExtendableMenu(1, "filter");
            filterMenu.Name = "Filters";
            filterMenu.Header = "Filter LCA Profile.";
            filterMenu.Expand();
            MenuPanel filterPanel = new MenuPanel(1, "Filter");
            filterPanel.ShowToolTip = true;
            filterPanel.Description = "Filter LCA Profiles.";
            filterPanel.Name = "Filters";



            MenuStaticText staticFilterDomain = new MenuStaticText();
            staticFilterDomain.Text = "Map to";
            staticFilterDomain.Header = "Filter for data domains";
            filterPanel.AddControl(staticFilterDomain);
            // The first constructor argument is the control's index within the panel; _lcaDrop5 is
            // placed second on screen but handled last in every list.
            _lcaDrop1 = new MenuDropDown(1, "dropdown1", "data domains");
            _lcaDrop1.ValueChanged += _loadDrop__valueChanged;
            _lcaDrop1.Header = "Filter for data domains.\n";
            _lcaDrop1.ShowToolTip = true;

            _lcaDrop1.Name = "Data Domain";
            _lcaDrop1.Description = "";
            filterPanel.AddControl(_lcaDrop1);

            MenuStaticText staticFilterDataSource = new MenuStaticText();
            staticFilterDataSource.Text = "Data Source";
            staticFilterDataSource.Header = "Filter for Data Source";
            filterPanel.AddControl(staticFilterDataSource);
            _lcaDrop5 = new MenuDropDown(5, "dropdown5", "epdPrograms");
            _lcaDrop5.ValueChanged += _loadDrop__valueChanged;
            _lcaDrop5.Header = "Filter for Data Source.\n";
            _lcaDrop5.ShowToolTip = true;

            _lcaDrop5.Name = "Data Source";
            _lcaDrop5.Description = "";
            filterPanel.AddControl(_lcaDrop5);

            MenuStaticText staticFilterCountry = new MenuStaticText();
            staticFilterCountry.Text = "Country";
            staticFilterCountry.Header = "Filter for countries";
            filterPanel.AddControl(staticFilterCountry);
            _lcaDrop2 = new MenuDropDown(2, "dropdown2", "countries");
            _lcaDrop2.ValueChanged += _loadDrop__valueChanged;
            _lcaDrop2.Header = "Filter for countries.\n";
            _lcaDrop2.ShowToolTip = true;

            _lcaDrop2.Name = "Country";
            _lcaDrop2.Description = "";
            filterPanel.AddControl(_lcaDrop2);

            MenuStaticText staticFilterSubType = new MenuStaticText();
            staticFilterSubType.Text = "Material";
            staticFilterSubType.Header = "Filter for subtypes";
            filterPanel.AddControl(staticFilterSubType);
            _lcaDrop3 = new MenuDropDown(3, "dropdown3", "subtypes");
            _lcaDrop3.ValueChanged += _loadDrop__valueChanged;
            _lcaDrop3.Header = "Filter for subtypes.\n";
            _lcaDrop3.ShowToolTip = true;
            _lcaDrop3.Name = "Subtype";
            _lcaDrop3.Description = "";
            filterPanel.AddControl(_lcaDrop3);

            MenuStaticText staticFilterType = new MenuStaticText();
            staticFilterType.Text = "Type";
            staticFilterType.Header = "Filter for types";
            filterPanel.AddControl(staticFilterType);
            _lcaDrop4 = new MenuDropDown(4, "dropdown4", "types");
            _lcaDrop4.ValueChanged += _loadDrop__valueChanged;
            _lcaDrop4.Header = "Filter for types.\n";
            _lcaDrop4.ShowToolTip = true;

            _lcaDrop4.Name = "Type";
            _lcaDrop4.Description = "";
            filterPanel.AddControl(_lcaDrop4);

            // Index 2 here is independent of the drop-down indices above; it identifies the
            // checkbox control.
            _checkSystemsAndAssemblies = new MenuCheckBox(2, "checkbox_systems_assemblies", "Systems and assemblies");
            _checkSystemsAndAssemblies.ValueChanged += _assemblyCheck__valueChanged;
            _checkSystemsAndAssemblies.Name = "Display just Systems and assemblies";
            _checkSystemsAndAssemblies.Header = "Toggle display";
            // The second Header assignment below overwrites this one.
            _checkSystemsAndAssemblies.Active = _systems_assemblies;
            _checkSystemsAndAssemblies.Header = "Enables/disablesSystems and assemblies";
            filterPanel.AddControl(_checkSystemsAndAssemblies);

            evalUnitProfile.AddMenu(filterMenu);
            filterMenu.AddControl(filterPanel);

            /////////////////UPDATE////////////

            GH_ExtendableMenu updateMenu = new GH_ExtendableMenu(1, "update");
            updateMenu.Name = "Update Database";
            updateMenu.Header = "Update LCA Profiles.";

            // These become inputs 1 and 2 in SolveInstance's DA indexing, after the search string
            // at 0.
            evalUnitProfile.RegisterInputParam(new Param_Boolean(), "Login", "Login", "Log in to the SeltaDex server.");
            evalUnitProfile.Inputs[0].Parameter.Optional = true;

            evalUnitProfile.RegisterInputParam(new Param_Boolean(), "Update LCA Profiles", "Update", "Download new databse of LCA Profiles.");
            evalUnitProfile.Inputs[1].Parameter.Optional = true;

            // Plugging both inputs into the collapsed update menu shows them as menu sockets
            // rather than regular inputs.
            updateMenu.RegisterInputPlug(evalUnitProfile.Inputs[0]);
            updateMenu.RegisterInputPlug(evalUnitProfile.Inputs[1]);
            evalUnitProfile.AddMenu(updateMenu);
        }
        /// <summary>
        /// Reloaded components keep their saved drop-down values instead of falling back to
        /// defaults.
        /// </summary>
        protected override void OnComponentLoaded()
        {

            restoreSelection = true;



            base.OnComponentLoaded();
        }
        protected override void OnComponentReset(GH_ExtendableComponentAttributes attr)
        {
            base.OnComponentReset(attr);
        }
        //For each drop-down box except the top one, display the entire string in the selection-panel:
        private void _loadDrop__valueChanged(object sender, EventArgs e)
        {
            // Items[Value].name holds the full dictionary value, while the displayed content may
            // be truncated to 20 characters.
            MenuDropDown myDrop = (MenuDropDown)sender;
            myDrop.Description = myDrop.Items[myDrop.Value].name;
            // Marks this as a filter change so the next rebuild applies default selections rather
            // than restoring old ones.
            restoreSelection = false;
            setModelProps();
        }
        //For the top drop-down box, display the full name of the LCA profile in the selection-panel:
        private void _loadDrop0__valueChanged(object sender, EventArgs e)
        {
            // Valid because updateResources adds one item per resource in list order; when the
            // placeholder "List is too long!" is shown, index 0 still maps into the over-long
            // _resources.
            MenuDropDown myDrop = (MenuDropDown)sender;

            myDrop.Description = _resources[myDrop.Value].FullName;
            setModelProps();
        }
        private void _assemblyCheck__valueChanged(object sender, EventArgs e)
        {
            var _assemblyCheck = (MenuCheckBox)sender;
            _systems_assemblies = _assemblyCheck.Active;
            setModelProps();
        }
        /// <summary>
        /// Expiring with recompute triggers SolveInstance, which rebuilds the profile list from the
        /// new filter values.
        /// </summary>
        protected void setModelProps()
        {
            this.ExpireSolution(true);
        }


        /// <summary>
        /// Filter out a list of LcaResources and populate 5 drop-down menu items (excluding the top drop-down menu)
        /// </summary>
        private void populateDropDownMenus()
        {

            // fetch current filter settings (not top-level library content) 
            List<MenuDropDown> dropdownMenus = new List<MenuDropDown>() { _lcaDrop1, _lcaDrop2, _lcaDrop3, _lcaDrop4, _lcaDrop5 };
            // These collections are read from the shared ResourceCollection each time the menus
            // are rebuilt.
            _dictionaries = new List<Dictionary<string, string>>() { ResourceCollection.Domains, ResourceCollection.Countries, ResourceCollection.SubTypes, ResourceCollection.Types, ResourceCollection.DataSource };
            _resourceNames = new List<List<string>>();


            // populate current menu based on active Lca properties:
            for (int i = 0; i < 5; i++)
            {
                // Keys go into resourceNames while values become drop-down items, so a selected
                // index maps back to its key.
                var resourceNames = new List<string>();
                resourceNames.Add("ALL"); // add initial "all category"

                // The old selection is read before Clear, so it can be restored afterwards.
                int menuDropDownValue = dropdownMenus[i].Value;   //store the value so we can ensure the same value is placed after re-populage
                dropdownMenus[i].Clear();
                dropdownMenus[i].AddItem("ALL", "ALL");

                foreach (var item in _dictionaries[i])
                {
                    resourceNames.Add(item.Key);
                    // Example: a 35-character value shows only its first 20 characters, while the
                    // item name keeps all 35.
                    string feedback = item.Value.Length <= _maxMenuItemLength ? item.Value : item.Value.Substring(0, _maxMenuItemLength);
                    dropdownMenus[i].AddItem(item.Value, feedback);
                    

                    // For the Types filter, "generic" is preselected as soon as it is added; the
                    // restore/default branch below may still replace it.
                    if (i == 3 && item.Key == "generic")
                    {
                        dropdownMenus[i].Value = dropdownMenus[i].Items.Count - 1;
                    }


                }

                // Example: 4 items show 4 rows; 25 items show 10 rows with scrolling.
                dropdownMenus[i].VisibleItemCount = Math.Min(10, dropdownMenus[i].Items.Count);
                _resourceNames.Add(resourceNames);

                if (restoreSelection)
                {
                    // Caps the saved index by the new item count in case the dictionary shrank.
                    dropdownMenus[i].Value = Math.Min(dropdownMenus[i].Items.Count, menuDropDownValue);
                }
                else if (i == 3)
                {
                    // Default for the Types filter is the "generic" key, found by its position in
                    // the key list.
                    dropdownMenus[i].Value = _resourceNames[i].IndexOf("generic");

                }
                else if (i == 0)
                {
                    // Default for the Domains filter is the "CML" key.
                    dropdownMenus[i].Value = _resourceNames[i].IndexOf("CML");
                }
                else
                {
                    // Other filters default to "ALL" at index 0.
                    dropdownMenus[i].Value = 0;
                }


            }
        }


        /// <summary>
        /// Convenience overload that refilters and discards the message.
        /// </summary>
        private void updateResources()
        {

            string msg2 = "no message";

            updateResources(out msg2, true);
        }


        /// <summary>
        /// reset true refilters from the drop-downs; reset false only rebuilds the menu from the
        /// current _resources, which is how search results are shown.
        /// </summary>
        private void updateResources(out string msg, bool reset = true)
        {


            msg = "";
            // Saved before Clear so the user's profile choice survives the rebuild.
            int tmpVal = _lcaDrop0.Value;
            //add new items
            _lcaDrop0.Clear();
            if (reset)
            {
                // Requires populateDropDownMenus to have run, since each drop-down value indexes
                // into the matching _resourceNames list.
                _resources = HelperLibraries.Component_LCAProfile.FilterResources(_resourceNames[0][_lcaDrop1.Value],
                     _resourceNames[1][_lcaDrop2.Value],
                     _resourceNames[2][_lcaDrop3.Value],
                     _resourceNames[3][_lcaDrop4.Value],
                     _resourceNames[4][_lcaDrop5.Value]);
            }
            if (_resources.Count > 0)
            {
                // Example: 150 matches show one placeholder item and return early, so the
                // description and visible count are not updated.
                if (_resources.Count > _max_resources_in_dropdown)
                {
                    msg = "Too many Results. Use filters and search text to navigate the database.";
                    _lcaDrop0.AddItem("List is too long!", "List is too long!");
                    if (restoreSelection)
                    {
                        _lcaDrop0.Value = tmpVal;
                    }
                    return;
                }
                    
                // Take is redundant after the guard above; at most 100 items reach here.
                foreach (var item in _resources.Select(x => x.FullName).Take(_max_resources_in_dropdown))
                {
                    var feedback = item.Length <= _maxMenuItemLength ? item : item.Substring(0, _maxMenuItemLength);
                    _lcaDrop0.AddItem(item, feedback);
                }

                _lcaDrop0.VisibleItemCount = Math.Min(10, _resources.Count);
                // Shows the first profile's full name as the description after every rebuild.
                _lcaDrop0.Description = _lcaDrop0.Items[0].name;
            }
            else
            {
                // With no results the drop-down is left empty at index 0.
                _lcaDrop0.Value = 0;
            }

            // After a filter change this is skipped, so the top drop-down keeps whatever value it
            // has after rebuilding instead of a stale index.
            if (restoreSelection)
            {
                _lcaDrop0.Value = tmpVal;
            }
        }
        #endregion

        #region Insert widget logic here
        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {

            // A non-empty collection error stops the solve before any menu is built.
            if (ResourceCollection.CollectionError != "")
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ResourceCollection.CollectionError);
                return;
            }
            // Relayout keeps the menu panels sized to their current contents.
            Attributes.PerformLayout();

            string msg = "";








            bool login = false;
            // A true Login input opens the login dialog on every solve for as long as it stays
            // true.
            DA.GetData(1, ref login);
            if (login)
            {
                Server.EtoLogin(this);
            }

            bool update = false;
            DA.GetData(2, ref update);
            if (update)
            {
                // Any update message is reported below, before msg is reused by updateResources.
                ResourceCollection.UpdateMaterials(ref msg, false);
            }
            
            if (msg != "")
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
            }

            // An empty Domains drop-down means the menus have not been filled yet, so they are
            // built only once per component instance.
            if (_lcaDrop1.Items.Count == 0)
            {
                populateDropDownMenus();
            }


            // Filtering runs first; the search then narrows the already-filtered list.
            updateResources(out msg);
            string searchString = "";
            if (DA.GetData<string>(0, ref searchString))
            {
                // SearchResources receives _resources by reference, so the result replaces the
                // filtered list.
                HelperLibraries.Component_LCAProfile.SearchResources(ref _resources, searchString);

                // The second call overwrites msg, so only the search result's size message is
                // reported.
                updateResources(out msg, false);
            }
            
            if (msg != "")
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
            }

            if (_checkSystemsAndAssemblies.Active)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Assembly property is not implemented yet. Filter will be ignored");
            }

            // handle unit evaluation
            restoreSelection = true;

            // The default instance is replaced in both branches.
            LCA.LCAProfile res = new LCA.LCAProfile();

            // Zero results or more than 100 return without setting the output.
            if (_resources.Count > 0 && _resources.Count <= _max_resources_in_dropdown)
            {
                // Index comes from the top drop-down, whose items mirror _resources in order.
                res = _resources[_lcaDrop0.Value];
            }
            else
            {
                res = null;
                return;
            }


            // Output data
            DA.SetData(0, res);
        }
        #endregion

        #region Extra methods

        #endregion

        #region Additional interface Overrides
        //Icon and component exposure, and other Additional Overrides
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Icon bitmap is taken from the project's embedded resources.
                return SeltaDex.Properties.Resources.SelectProfile;
            }
        }
        public override Guid ComponentGuid
        {
            // Fixed GUID identifies this component type in saved Grasshopper files.
            get { return new Guid("70f8b5b4-7109-4ad0-9166-5deb6c17af24"); }
        }
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar while older files that use it still
        /// load.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        #endregion
       


    }

}
