/*
 * Provides a hidden Grasshopper component that lets the user pick one LCA profile from the
 * resource database through menus on the component. Five filter drop-downs are filled once from
 * the ResourceCollection dictionaries. On every solve, their selected keys and the optional search
 * text go to Component_LCAProfile.FilterResources, and the result rebuilds the profile drop-down.
 * The restoreSelection flag is shared by the event handlers, the two fill methods and
 * SolveInstance. It decides whether earlier choices are looked up again by their text or replaced
 * by defaults. Each menu change expires the solution, and the output is read from the profile
 * drop-down's current index into the filtered list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Rhino.Geometry;

using SeltaDex.LCA;
using System.Drawing;
using SeltaDex.UIWidgets;
using SeltaDex.Utilities;
using SeltaDex.HelperLibraries;
using SeltaDex.Properties;
using SeltaDex.GUI;
using Grasshopper;
using Grasshopper.GUI.HTML;

namespace SeltaDex.Deprecated
{
    [Serializable]
    public class Component_SelectLCAProfile_OBSOLETE_GUI : GH_SwitcherComponent
    {
        /// <summary>
        /// Lists the filtered profiles; its Value indexes _resources directly because its items are
        /// the first entries of that list, in the same order.
        /// </summary>
        private MenuDropDown _lcaDrop0;
        /// <summary>
        /// _lcaDrop1 to _lcaDrop5 are the filters. populateDropDownMenus pairs them in number order
        /// with Domains, Countries, SubTypes, Types and DataSource, which differs from the menu,
        /// where the data source filter sits second.
        /// </summary>
        private MenuDropDown _lcaDrop1;
        private MenuDropDown _lcaDrop2;
        private MenuDropDown _lcaDrop3;
        private MenuDropDown _lcaDrop4;
        private MenuDropDown _lcaDrop5;

        private MenuCheckBox _checkSystemsAndAssemblies;

        /// <summary>
        /// Mirrors the checkbox state and seeds its Active value when the menu is built.
        /// </summary>
        bool _systems_assemblies;

        /// <summary>
        /// Longer drop-down texts are cut, e.g. a 32-character name is shown as its first 20
        /// characters.
        /// </summary>
        int _maxMenuItemLength = 20;
        /// <summary>
        /// Caps how many filtered profiles go into the profile drop-down; _resources itself keeps
        /// the full filtered list.
        /// </summary>
        int _max_resources_in_dropdown = 100;

        /// <summary>
        /// _resourceNames[i] holds ALL followed by the keys of filter dictionary i, so a filter
        /// drop-down's Value is also an index into it and yields the key passed to FilterResources.
        /// </summary>
        List<List<string>> _resourceNames;
        List<Dictionary<string, string>> _dictionaries;

        /// <summary>
        /// Profiles matching the current filters and search text, replaced on each solve by
        /// updateResources.
        /// </summary>
        List<LCAProfile> _resources;



        public Component_SelectLCAProfile_OBSOLETE_GUI() : base("Select LCA Profile", "LCA Profile",
            "Selects a LCA Profile. Use filters and search parameter to navigate the database.",
            "SeltaDex", "SeltaDex")
        {
            // Hides the component's preview; Exposure below keeps it off the toolbar.
            Hidden = true;

        }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Search String", "Search Profile", "Search LCA Profile in the database.", GH_ParamAccess.item);
            // Optional so the component still solves without a search text; SolveInstance then
            // keeps its empty default.
            pManager[0].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_SeltaDex_GUI(), "LCA Profile", "LCA Profile", "LCA Profile for Life Cycle Analysis.", GH_ParamAccess.item);
        }
        /// <summary>
        /// Builds one evaluation unit with two menus, the profile picker and the filter panel; the
        /// handlers wired here are how menu choices reach a new solve.
        /// </summary>
        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            /* OBSOLETE */

            EvaluationUnit UNIT1 = new EvaluationUnit("ProfileSelector", "LCA Profile", "Select a Profile for the Life Cycle Analysis.");
            mngr.RegisterUnit(UNIT1);

            GH_ExtendableMenu menu0 = new GH_ExtendableMenu(0, "profile")
            {
                Name = "Select Profile",
                Header = "Choose LCA Profile."
            };
            menu0.Expand();

            MenuPanel submenu0 = new MenuPanel(0, "Filter")
            {
                ShowToolTip = true,
                Description = "Select LCA Profile.",
                Name = "Choose LCA Profile."
            };

            MenuStaticText static_label2 = new MenuStaticText()
            {
                Text = "LCA Profile",
                Header = "Choose LCA Profile."
            };
            submenu0.AddControl(static_label2);


            _lcaDrop0 = new MenuDropDown(0, "dropdown1", "LCA Profile");
            // The profile picker has its own handler so that, unlike a filter change, the chosen
            // profile is kept on the next solve.
            _lcaDrop0.ValueChanged += new ValueChangeEventHandler(this._loadDrop0__valueChanged);
            _lcaDrop0.Header = "List of LCA Profiles.\n";
            _lcaDrop0.ShowToolTip = true;
            _lcaDrop0.Name = "LCA Profile";
            _lcaDrop0.Description = "";
            submenu0.AddControl(_lcaDrop0);


            UNIT1.AddMenu(menu0);
            menu0.AddControl(submenu0);







            GH_ExtendableMenu menu1 = new GH_ExtendableMenu(1, "filter")
            {
                Name = "Filters",
                Header = "Filter LCA Profile."
            };
            menu1.Expand();

            MenuPanel submenu1 = new MenuPanel(1, "Filter")
            {
                ShowToolTip = true,
                Description = "Filter LCA Profiles.",
                Name = "Filters"
            };

            MenuStaticText static_label1 = new MenuStaticText()
            {
                Text = "Map to",
                Header = "Filter for data domains"
            };
            submenu1.AddControl(static_label1);


            _lcaDrop1 = new MenuDropDown(1, "dropdown1", "data domains");
            // All five filters share one handler, which clears restoreSelection so the next solve
            // does not match the profile drop-down to its previous text.
            _lcaDrop1.ValueChanged += new ValueChangeEventHandler(this._loadDrop__valueChanged);
            _lcaDrop1.Header = "Filter for data domains.\n";
            _lcaDrop1.ShowToolTip = true;
            _lcaDrop1.Name = "Data Domain";
            _lcaDrop1.Description = "";
            submenu1.AddControl(_lcaDrop1);


            MenuStaticText static_label6 = new MenuStaticText()
            {
                Text = "Data Source",
                Header = "Filter for Data Source"
            };
            submenu1.AddControl(static_label6);


            // Id 5 is placed second in the panel but is the fifth filter in populateDropDownMenus,
            // paired with DataSource.
            _lcaDrop5 = new MenuDropDown(5, "dropdown5", "epdPrograms");
            _lcaDrop5.ValueChanged += new ValueChangeEventHandler(this._loadDrop__valueChanged);
            _lcaDrop5.Header = "Filter for Data Source.\n";
            _lcaDrop5.ShowToolTip = true;
            _lcaDrop5.Name = "Data Source";
            _lcaDrop5.Description = "";
            submenu1.AddControl(_lcaDrop5);


            MenuStaticText static_label3 = new MenuStaticText()
            {
                Text = "Country",
                Header = "Filter for countries"
            };
            submenu1.AddControl(static_label3);

            _lcaDrop2 = new MenuDropDown(2, "dropdown2", "countries");
            _lcaDrop2.ValueChanged += new ValueChangeEventHandler(this._loadDrop__valueChanged);
            _lcaDrop2.Header = "Filter for countries.\n";
            _lcaDrop2.ShowToolTip = true;
            _lcaDrop2.Name = "Country";
            _lcaDrop2.Description = "";
            submenu1.AddControl(_lcaDrop2);


            MenuStaticText static_label4 = new MenuStaticText()
            {
                Text = "Material",
                Header = "Filter for subtypes"
            };
            submenu1.AddControl(static_label4);
            _lcaDrop3 = new MenuDropDown(3, "dropdown3", "subtypes");
            _lcaDrop3.ValueChanged += new ValueChangeEventHandler(this._loadDrop__valueChanged);
            _lcaDrop3.Header = "Filter for subtypes.\n";
            _lcaDrop3.ShowToolTip = true;
            _lcaDrop3.Name = "Subtype";
            _lcaDrop3.Description = "";
            submenu1.AddControl(_lcaDrop3);


            MenuStaticText static_label5 = new MenuStaticText()
            {
                Text = "Type",
                Header = "Filter for types"
            };
            submenu1.AddControl(static_label5);
            _lcaDrop4 = new MenuDropDown(4, "dropdown4", "types");
            _lcaDrop4.ValueChanged += new ValueChangeEventHandler(this._loadDrop__valueChanged);
            _lcaDrop4.Header = "Filter for types.\n";
            _lcaDrop4.ShowToolTip = true;
            _lcaDrop4.Name = "Type";
            _lcaDrop4.Description = "";
            submenu1.AddControl(_lcaDrop4);







            _checkSystemsAndAssemblies = new MenuCheckBox(2, "checkbox_systems_assemblies", "Systems and assemblies");
            _checkSystemsAndAssemblies.ValueChanged += new ValueChangeEventHandler(this._assemblyCheck__valueChanged);
            _checkSystemsAndAssemblies.Name = "Display just Systems and assemblies";
            _checkSystemsAndAssemblies.Header = "Toggle display";
            // Takes the field's current value, which is false until the checkbox handler has run.
            _checkSystemsAndAssemblies.Active = _systems_assemblies;
            _checkSystemsAndAssemblies.Header = "Enables/disablesSystems and assemblies";
            submenu1.AddControl(_checkSystemsAndAssemblies);




            UNIT1.AddMenu(menu1);
            menu1.AddControl(submenu1);
        }

        protected override void OnComponentLoaded()
        {
            // A freshly loaded component restores saved selections by their text on its first
            // solve instead of applying defaults.
            restoreSelection = true;
            base.OnComponentLoaded();
        }

        protected override void OnComponentReset(GH_ExtendableComponentAttributes attr)
        {
            base.OnComponentReset(attr);
        }

        private void _loadDrop__valueChanged(object sender, EventArgs e)
        {
            MenuDropDown menuDropDown = (MenuDropDown)sender;
            menuDropDown.Description = menuDropDown.Items[menuDropDown.Value].name;
            restoreSelection = false;
            setModelProps();
        }

        private void _loadDrop0__valueChanged(object sender, EventArgs e)
        {
            MenuDropDown menuDropDown = (MenuDropDown)sender;
            // Uses the full profile name, since the drop-down text may be cut to 20 characters.
            menuDropDown.Description = _resources[menuDropDown.Value].FullName;
            restoreSelection = true;
            setModelProps();
        }

        private void _assemblyCheck__valueChanged(object sender, EventArgs e)
        {
            _systems_assemblies = ((MenuCheckBox)sender).Active;
            setModelProps();
        }

        /// <summary>
        /// Every menu change funnels here; expiring the solution makes Grasshopper run
        /// SolveInstance again with the new selections.
        /// </summary>
        protected void setModelProps()
        {
            ExpireSolution(true);
        }

        /// <summary>
        /// Fills the five filter drop-downs and _resourceNames in step, so item k of drop-down i
        /// and _resourceNames[i][k] refer to the same entry: index 0 is ALL, index 1 the first
        /// dictionary entry, and so on.
        /// </summary>
        void populateDropDownMenus()
        {
            List<MenuDropDown> dropDowns = new List<MenuDropDown> { _lcaDrop1, _lcaDrop2, _lcaDrop3, _lcaDrop4, _lcaDrop5 };
            _dictionaries = new List<Dictionary<string, string>> { ResourceCollection.Domains, ResourceCollection.Countries,
                    ResourceCollection.SubTypes, ResourceCollection.Types, ResourceCollection.DataSource };
            _resourceNames = new List<List<string>>();

            for (int i = 0; i < 5; ++i)
            {
                List<string> names = new List<string>();
                names.Add("ALL");
                dropDowns[i].Clear();
                dropDowns[i].AddItem("ALL", "ALL");

                foreach (var item in _dictionaries[i])
                {
                    names.Add(item.Key);
                    // Only the displayed text is cut; the full value is added alongside it, and
                    // the key goes to _resourceNames.
                    string name = item.Value.Length <= _maxMenuItemLength ? item.Value : item.Value.Substring(0, _maxMenuItemLength);
                    dropDowns[i].AddItem(item.Value, name);
                }

                // Shows at most ten rows at once, e.g. a dictionary of 3 entries plus ALL shows 4.
                dropDowns[i].VisibleItemCount = Math.Min(10, dropDowns[i].Items.Count);
                _resourceNames.Add(names);

                if (restoreSelection)
                {
                    // Looks up the previously shown text among the rebuilt items by name.
                    int selidx = dropDowns[i].Items.Select(x => x.name).ToList().IndexOf(dropDowns[i].LastValidText);
                    dropDowns[i].Value = Math.Min(dropDowns[i].Items.Count, selidx);
                }
                else
                {
                    // Without restoring, and when the drop-down already showed some text, the
                    // Types filter (i == 3) defaults to the key generic and the Domains filter (i
                    // == 0) to the key CML. The others fall back to ALL at index 0; the lookup
                    // works because _resourceNames[i] also starts with ALL.
                    if (i == 3 && dropDowns[i].LastValidText != "")
                    {
                        dropDowns[i].Value = _resourceNames[i].IndexOf("generic");
                    }
                    else if (i == 0 && dropDowns[i].LastValidText != "")
                    {
                        dropDowns[i].Value = _resourceNames[i].IndexOf("CML");
                    }
                    else
                    {
                        dropDowns[i].Value = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the profile drop-down from the current filter keys and search text, and returns
        /// a note in msg when a saved profile is not found. With reset false, the existing
        /// _resources list is reused and only the drop-down is refilled.
        /// </summary>
        private void updateResources(out string msg, string searchstring, bool reset = true)
        {
            msg = "";
            // Read before Clear so the previous choice can still be matched afterwards.
            string last_text = _lcaDrop0.LastValidText;
            _lcaDrop0.Clear();

            if (reset)
            {
                // Each filter's Value picks its key from the matching _resourceNames list; a Value
                // of 0 passes ALL.
                _resources = Component_LCAProfile.FilterResources(_resourceNames[0][_lcaDrop1.Value], _resourceNames[1][_lcaDrop2.Value],
                                                           _resourceNames[2][_lcaDrop3.Value], _resourceNames[3][_lcaDrop4.Value], _resourceNames[4][_lcaDrop5.Value],searchstring);
            }
            if (_resources.Count > 0)
            {
                // Only the first 100 profiles are listed, so any index taken from the drop-down
                // stays within _resources.
                foreach (var item in _resources.Select(x => x.FullName).Take(_max_resources_in_dropdown))
                {
                    string name = item.Length <= _maxMenuItemLength ? item : item.Substring(0, _maxMenuItemLength);
                    _lcaDrop0.AddItem(item, name);
                }

                _lcaDrop0.VisibleItemCount = Math.Min(10, _resources.Count);
                _lcaDrop0.Description = _lcaDrop0.Items[0].name;
            }
            else
            {
                _lcaDrop0.Value = 0;
            }
            if (restoreSelection)
            {
                List<string> namelist = _lcaDrop0.Items.Select(x => x.name).ToList();
                // Takes the first item whose name contains the previous text; an empty previous
                // text matches the first item.
                int ret = namelist.FindIndex(str => str.Contains(last_text));
                // No match, including an empty profile list, falls back to the first entry and
                // records why.
                if (ret < 0)
                {
                    msg = "LCA Profile dropdown menu reset to default. Saved resource was not found in the database.";
                    ret = 0;
                }
                _lcaDrop0.Value = ret;
            }
        }


        /// <summary>
        /// Decides whether the fill methods look up earlier selections by text (true) or apply
        /// defaults (false). It is set true on load, by the profile handler and after each solve,
        /// and false by the filter handlers.
        /// </summary>
        bool restoreSelection;

        /// <summary>
        /// Stops with an error if the resource database failed to load; otherwise it fills the
        /// filters once, refilters the profiles and outputs the selected one.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {

            if (ResourceCollection.CollectionError != "")
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ResourceCollection.CollectionError);
                return;
            }

            Attributes.PerformLayout();
            string msg = "";

            // Filters are filled only while the first filter drop-down is empty, so later solves
            // keep the user's filter choices.
            if (_lcaDrop1.Items.Count == 0)
            {
                populateDropDownMenus();
            }


            string search_str = "";
            DA.GetData("Search String", ref search_str);


            updateResources(out msg, search_str);

            // Set after refiltering so a later solve, e.g. one triggered by new search text, keeps
            // the current profile; a filter change clears it again first.
            restoreSelection = true;


            LCAProfile lca = new LCAProfile();
            // The drop-down index maps straight into _resources because its items are that list's
            // first entries, in order.
            if (_resources.Count > 0)
            {
                    lca = _resources[_lcaDrop0.Value];
            }
            else
            {
                // With no matching profiles nothing is written, so the output stays empty for this
                // solve.
                lca = null;
                return;
            }

            DA.SetData("LCA Profile", lca);

        }



        protected override System.Drawing.Bitmap Icon => Resources.SelectProfile;

        /// <summary>
        /// Grasshopper identifies the component type in saved definitions by this id, so it must
        /// stay fixed for existing files to load it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("cbe0314f-1c33-4cd0-bd24-853c4f587d47");

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Builds the help page from the component's name and description, with a support note and
        /// the link from Server.HelpURL.
        /// </summary>
        protected override string HtmlHelp_Source()
        {
            GH_HtmlFormatter formatter = new GH_HtmlFormatter(this)
            {
                Title = Name,
                Description = $"<p>{Description}" + "<br><br><br><b>More information in Customer Support Center:</b></p>",
                WebPageURI = Server.HelpURL
            };
            return formatter.HtmlFormat();
        }
    }
}
