/*
 * Lets the user pick one LCA profile from the SeltaDex database through a profile dropdown,
 * narrowed by five filter dropdowns (domain, data source, country, subtype, type), a systems and
 * assemblies checkbox and an optional search string. Every control change expires the solution.
 * SolveInstance fills the filter dropdowns only once, when the domain dropdown is still empty. It
 * then reruns the filter on every solve, refills the profile dropdown and outputs the selected
 * profile. The shared flag restoreSelection decides whether a solve brings back the earlier
 * selection or accepts the new filter result. Filter handlers set it false; profile selection,
 * loading and the end of each solve set it true.
 */
using Grasshopper.Kernel;
using SeltaDex.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using SeltaDex.LCA;
using SeltaDex.HelperLibraries;


using System.Linq;
using SeltaDex.UIWidgets;
using Grasshopper.GUI.HTML;

namespace SeltaDex.GUI
{
    [Serializable]
    public class Component_SelectLCAProfile_GUI : GH_SwitcherComponent
    {
        /// <summary>
        /// _lcaDrop0 lists the filtered profiles; _lcaDrop1 to _lcaDrop5 are the filters, indexed 0
        /// to 4 in populateDropDownMenus in the order 1, 2, 3, 4, 5.
        /// </summary>
        private LCAMenuDropDown _lcaDrop0;
        private LCAMenuDropDown _lcaDrop1;
        private LCAMenuDropDown _lcaDrop2;
        private LCAMenuDropDown _lcaDrop3;
        private LCAMenuDropDown _lcaDrop4;
        private LCAMenuDropDown _lcaDrop5;

        MenuCheckBox _checkSystemsAndAssemblies;

        /// <summary>
        /// Longer display texts are cut to this length; a 130-character name shows only its first
        /// 105 characters, while the full text stays as the item name.
        /// </summary>
        int _maxMenuItemLength = 105;
        /// <summary>
        /// Caps the profile dropdown; with 250 matches only the first 100 become items, although
        /// _resources still holds all 250.
        /// </summary>
        int _max_resources_in_dropdown = 100;

        private bool _systems_assemblies = false;

        /// <summary>
        /// One list per filter, holding the dictionary keys in the same order as that dropdown's
        /// items, with "ALL" at position 0, so a dropdown's Value indexes straight into it.
        /// </summary>
        List<List<string>> _resourceNames;
        List<Dictionary<string, string>> _dictionaries;
        /// <summary>
        /// Full result of the last filter call; SolveInstance indexes it with the profile
        /// dropdown's Value, which works because items are added from position 0 onward.
        /// </summary>
        List<LCAProfile> _resources;

        /// <summary>
        /// When true, the next refill reselects the earlier profile by id; when false, the filter
        /// result is taken as is.
        /// </summary>
        bool restoreSelection = false;


        public Component_SelectLCAProfile_GUI()
          : base("Select LCA Profile", "LCA Profile", "Selects a LCA Profile. Use filters and search parameter to navigate the database.", "SeltaDex", "SeltaDex")
        {
            Server.CheckFilenameExists();
            Hidden = true;
        }

        public override void CreateAttributes()
        {
            GH_SwitcherComponentAttributes newAttr = new GH_SwitcherComponentAttributes(this);
            // Widens the component so profile names up to the truncation length fit in the
            // dropdown.
            newAttr.MinWidth = 580;
            m_attributes = newAttr;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Search String", "Search Profile", "Search LCA Profile in the database.", GH_ParamAccess.item);
            pManager[0].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_SeltaDex_GUI(), "LCA Profile", "LCA Profile", "LCA Profile for Life Cycle Analysis.", GH_ParamAccess.item);
        }

        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            EvaluationUnit unit = new EvaluationUnit("ProfileSelector", "LCA Profile", "Select a Profile for the Life Cycle Analysis.");
            mngr.RegisterUnit(unit);

            GH_ExtendableMenu profileExtMenu = new GH_ExtendableMenu(0, "profile");
            profileExtMenu.Name = "Select Profile";
            profileExtMenu.Header = "Choose LCA Profile.";
            profileExtMenu.Expand();

            MenuPanel profileMenuPanel = new MenuPanel(0, "Filter");
            profileMenuPanel.ShowToolTip = true;
            profileMenuPanel.Description = "Select LCA Profile.";
            profileMenuPanel.Name = "Choose LCA Profile.";

            MenuStaticText lcaProfile = new MenuStaticText();
            lcaProfile.Text = "LCA Profile";
            lcaProfile.Header = "Choose LCA Profile.";
            profileMenuPanel.AddControl(lcaProfile);

            _lcaDrop0 = new LCAMenuDropDown(0, "dropdown1", "LCA Profile");
            // The profile dropdown has its own handler; the five filters share
            // _loadDrop__valueChanged.
            _lcaDrop0.ValueChanged += _loadDrop0__valueChanged;
            _lcaDrop0.Header = "List of LCA Profiles.\n";
            _lcaDrop0.ShowToolTip = true;
            _lcaDrop0.Description = "";
            _lcaDrop0.Name = "LCA Profile";
            profileMenuPanel.AddControl(_lcaDrop0);


            unit.AddMenu(profileExtMenu);
            profileExtMenu.AddControl(profileMenuPanel);

            GH_ExtendableMenu filterExtMenu = new GH_ExtendableMenu(1, "filter");
            filterExtMenu.Name = "Filters";
            filterExtMenu.Header = "Filter LCA Profile.";
            filterExtMenu.Expand();

            MenuPanel filterMenuPanel = new MenuPanel(1, "Filter");
            filterMenuPanel.ShowToolTip = true;
            filterMenuPanel.Description = "Filter LCA Profiles.";
            filterMenuPanel.Name = "Filters";

            MenuStaticText domain = new MenuStaticText();
            domain.Text = "Map to";
            domain.Header = "Filter for data domains";
            filterMenuPanel.AddControl(domain);

            _lcaDrop1 = new LCAMenuDropDown(1, "dropdown1", "data domains");
            _lcaDrop1.ValueChanged += _loadDrop__valueChanged;
            _lcaDrop1.Header = "Filter for data domains.\n";
            _lcaDrop1.ShowToolTip = true;
            _lcaDrop1.Name = "Data Domain";
            _lcaDrop1.Description = "";
            filterMenuPanel.AddControl(_lcaDrop1);

            MenuStaticText source = new MenuStaticText();
            source.Text = "Data Source";
            source.Header = "Filter for Data Source";
            filterMenuPanel.AddControl(source);

            _lcaDrop5 = new LCAMenuDropDown(5, "dropdown5", "epdPrograms");
            _lcaDrop5.ValueChanged += _loadDrop__valueChanged;
            _lcaDrop5.Header = "Filter for Data Source.\n";
            _lcaDrop5.ShowToolTip = true;
            _lcaDrop5.Name = "Data Source";
            _lcaDrop5.Description = "";
            filterMenuPanel.AddControl(_lcaDrop5);


            MenuStaticText country = new MenuStaticText();
            country.Text = "Country";
            country.Header = "Filter for countries";
            filterMenuPanel.AddControl(country);

            _lcaDrop2 = new LCAMenuDropDown(2, "dropdown2", "countries");
            _lcaDrop2.ValueChanged += _loadDrop__valueChanged;
            _lcaDrop2.Header = "Filter for countries.\n";
            _lcaDrop2.ShowToolTip = true;
            _lcaDrop2.Name = "Country";
            _lcaDrop2.Description = "";
            filterMenuPanel.AddControl(_lcaDrop2);

            MenuStaticText subType = new MenuStaticText();
            subType.Text = "Material";
            subType.Header = "Filter for subtypes";
            filterMenuPanel.AddControl(subType);

            _lcaDrop3 = new LCAMenuDropDown(3, "dropdown3", "subtypes");
            _lcaDrop3.ValueChanged += _loadDrop__valueChanged;
            _lcaDrop3.Header = "Filter for subtypes.\n";
            _lcaDrop3.ShowToolTip = true;
            _lcaDrop3.Name = "Subtype";
            _lcaDrop3.Description = "";
            filterMenuPanel.AddControl(_lcaDrop3);

            MenuStaticText Type = new MenuStaticText();
            Type.Text = "Type";
            Type.Header = "Filter for types";
            filterMenuPanel.AddControl(Type);

            _lcaDrop4 = new LCAMenuDropDown(4, "dropdown4", "types");
            _lcaDrop4.ValueChanged += _loadDrop__valueChanged;
            _lcaDrop4.Header = "Filter for types.\n";
            _lcaDrop4.ShowToolTip = true;
            _lcaDrop4.Name = "Type";
            _lcaDrop4.Description = "";
            filterMenuPanel.AddControl(_lcaDrop4);

            // Toggling this checkbox changes the flag passed as the last argument to
            // FilterResources on the next solve.
            _checkSystemsAndAssemblies = new MenuCheckBox(2, "checkbox_systems_assemblies", "Systems and assemblies");
            _checkSystemsAndAssemblies.ValueChanged += _assemblyCheck__valueChanged; ;
            _checkSystemsAndAssemblies.Name = "Display just Systems and assemblies";
            _checkSystemsAndAssemblies.Header = "Toggle display";
            _checkSystemsAndAssemblies.Active = _systems_assemblies;
            _checkSystemsAndAssemblies.Header = "Enables/disablesSystems and assemblies";
            filterMenuPanel.AddControl(_checkSystemsAndAssemblies);

            unit.AddMenu(filterExtMenu);
            filterExtMenu.AddControl(filterMenuPanel);
        }


        protected override void OnComponentLoaded()
        {
            // Set before the base call so the first solve after loading a document restores the
            // saved selections instead of resetting them.
            restoreSelection = true;
            base.OnComponentLoaded();
        }
        protected override void OnComponentReset(GH_ExtendableComponentAttributes attr)
        {
            base.OnComponentReset(attr);
        }

        private void _loadDrop__valueChanged(object sender, EventArgs e)
        {
            MenuDropDown obj = (MenuDropDown)sender;

            // Shows the chosen filter's full item name as the tooltip text.
            obj.Description = obj.Items[obj.Value].name;
            // A filter change means the old profile may no longer be in the list, so the next
            // refill does not try to restore it.
            restoreSelection = false;
            setModelProps();
            // VALUE CHANGED
        }
        private void _loadDrop0__valueChanged(object sender, EventArgs e)
        {
            MenuDropDown obj = (MenuDropDown)sender;

            // _resources and the dropdown share indices, so the chosen item's full profile name
            // becomes the tooltip.
            obj.Description = _resources[obj.Value].FullName;
            // Keeps the user's choice: on the next solve the list is refiltered and this profile
            // is found again by id.
            restoreSelection = true;
            setModelProps();
            // VALUE CHANGED
        }
        private void _assemblyCheck__valueChanged(object sender, EventArgs e)
        {
            MenuCheckBox obj = (MenuCheckBox)sender;
            _systems_assemblies = obj.Active;
            setModelProps();

            // VALUE CHANGED
        }


        // Helper methods
        protected void setModelProps()
        {
            ExpireSolution(true);
        }

        private void populateDropDownMenus()
        {
            // This order must match the dictionary order below; menus[i] and _dictionaries[i]
            // describe the same filter.
            List<MenuDropDown> menus = new List<MenuDropDown>() {
                    _lcaDrop1,
                    _lcaDrop2,
                    _lcaDrop3,
                    _lcaDrop4,
                    _lcaDrop5 };

            _dictionaries = new List<Dictionary<string, string>>()
                {
                ResourceCollection.Domains,
                ResourceCollection.Countries,
                ResourceCollection.SubTypes,
                ResourceCollection.Types,
                ResourceCollection.DataSource

                };
            _resourceNames = new List<List<string>>();

            // The count 5 assumes both lists above have exactly five entries.
            for (int i = 0; i < 5; i++)
            {
                List<string> resourceCurrent = new List<string>();
                resourceCurrent.Add("ALL");
                menus[i].Clear();
                // "ALL" is added to both the dropdown and resourceCurrent first, which keeps each
                // dropdown index equal to the position of its key in _resourceNames[i]. With key K
                // and value V as the first dictionary entry, the dropdown shows ALL then V,
                // _resourceNames[i] is ALL then K, and picking index 1 passes K to the filter.
                menus[i].AddItem("ALL", "ALL");
                foreach (KeyValuePair<string, string> m in _dictionaries[i])
                {
                    resourceCurrent.Add(m.Key);
                    var item = m.Value;

                    string entry = (item.Length <= _maxMenuItemLength) ? (item)
                        :
                        (item.Substring(0, _maxMenuItemLength));

                    menus[i].AddItem(m.Value, entry);
                }
                // Shows at most 10 rows; a filter with 3 keys plus ALL shows 4.
                menus[i].VisibleItemCount = Math.Min(10, menus[i].Items.Count);
                _resourceNames.Add(resourceCurrent);

                if (restoreSelection)
                {
                    // Restores the saved choice by matching item names against the dropdown's last
                    // valid text.
                    int location = menus[i].Items.Select<MenuDropDown.Entry, string>(x => x.name).ToList().IndexOf(menus[i].LastValidText);
                    menus[i].Value = Math.Min(menus[i].Items.Count, location);
                }
                else
                {
                    // Without restoring, i == 3 (the types dropdown) defaults to the "generic" key
                    // and i == 0 (the domains dropdown) to "CML", but only when the dropdown has a
                    // non-empty last valid text; every other case falls back to "ALL".
                    if (i == 3 && menus[i].LastValidText != "") // SubType
                    {
                        menus[i].Value = _resourceNames[i].IndexOf("generic");
                    }
                    else if (i == 0 && menus[i].LastValidText != "") // Reference Service Lifespan
                    {
                        menus[i].Value = _resourceNames[i].IndexOf("CML");
                    }
                    else
                    {
                        menus[i].Value = 0;
                    }
                }
            }
        }

        private void updateResources(out string msg, string searchstring, bool reset = true)
        {
            msg = "";
            // The old id is captured before Clear so the earlier profile can be found again among
            // the refilled items.
            string prevGuid = _lcaDrop0.LastValidId;

            _lcaDrop0.Clear();

            if (reset)
            {
                // Each filter's current index is mapped back to its dictionary key through
                // _resourceNames; "ALL" is passed when position 0 is chosen. In this file the
                // method is only called with reset true.
                _resources
            = Component_LCAProfile.FilterResources(_resourceNames[0][_lcaDrop1.Value], _resourceNames[1][_lcaDrop2.Value]
                                , _resourceNames[2][_lcaDrop3.Value], _resourceNames[3][_lcaDrop4.Value]
                                , _resourceNames[4][_lcaDrop5.Value]
                                , searchstring, _systems_assemblies);
            }

            //Print Menu
            if (_resources.Count > 0)
            {
                int maxItemsToShow = Math.Min(_max_resources_in_dropdown, _resources.Count);

                for (int j = 0; j < maxItemsToShow; j++)
                {
                    string item = _resources[j].FullName;
                    string guid = _resources[j].Id;


                    string entry = (item.Length <= _maxMenuItemLength) ? (item)
                        :
                        (item.Substring(0, _maxMenuItemLength));

                    _lcaDrop0.AddItem(item, entry, guid);
                }
                // The visible row count uses the full result count, capped at 10.
                _lcaDrop0.VisibleItemCount = Math.Min(10, _resources.Count);
                _lcaDrop0.Description = _lcaDrop0.Items[0].name;
            }
            else
            {
                // With no matches the dropdown stays empty and its index is set to 0.
                _lcaDrop0.Value = 0;// Value = 0 does not trigger the value change event.
            }

            // Select previously save model if restoreSelection is true
            if (restoreSelection)
            {
                int location = 0;
                // Restoring looks up the earlier id among the new item ids; a missing or empty id
                // leaves the first item selected.
                if (_lcaDrop0.Items.Count > 0 && prevGuid != "")
                {
                    location = _lcaDrop0.Items.Select<MenuDropDown.Entry, string>(x => x.id).ToList().IndexOf(prevGuid);
                    if (location < 0)
                    {
                        // The remark is raised only when the saved id is known but its text is
                        // empty, and the profile is not in the refilled list.
                        if (_lcaDrop0.LastValidText == "" && _lcaDrop0.LastValidId != "")
                        {
                            msg = "LCA Profile dropdown menu reset to default. Saved resource was not found in the database.";
                        }
                        location = 0;
                    }
                }
                _lcaDrop0.Value = location;
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {
            // A collection error from loading the database stops the solve before any dropdown is
            // touched.
            if (ResourceCollection.CollectionError != "")
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ResourceCollection.CollectionError);
                return;
            }

            // Layout is redone first so the menus match the component's current state.
            Attributes.PerformLayout();
            string msg = "";

            // The filter dropdowns are filled once per instance, on the first solve where
            // _lcaDrop1 has no items; later solves only refilter profiles.
            if (_lcaDrop1.Items.Count == 0)
            {
                populateDropDownMenus();
            }

            string searchstring = "";
            DA.GetData(0, ref searchstring);


            // The profile list is refiltered on every solve, so a new search string takes effect
            // immediately.
            updateResources(out msg, searchstring, true);

            if (msg != "")
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, msg);
            }

            // Resetting the flag here means the solve after a filter change is the only one that
            // skips restoring; later solves keep the current profile.
            restoreSelection = true;
            LCAProfile strRes = new LCAProfile();

            // return results
            if (_resources.Count > 0)
            {
                // The dropdown's Value selects the same position in _resources because items were
                // added in order from index 0.
                strRes = _resources[_lcaDrop0.Value];
            }
            else
            {
                // With no matching profile the output is left unset.
                strRes = null;
                return;
            }

            DA.SetData(0, strRes);

        }


        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SeltaDex.Properties.Resources.SelectProfile;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("fee28a15-a850-470c-8a57-48c852413950"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override string HtmlHelp_Source()
        {
            // Builds the help page from the component description and links it to Server.HelpURL.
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
