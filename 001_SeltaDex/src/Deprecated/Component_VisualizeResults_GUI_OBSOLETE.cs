/*
 * Reads a tree of Construction objects with life cycle results, colors their geometry in the Rhino
 * viewport by a chosen result measure, and draws value tags beside each piece. SolveInstance
 * unpacks every construction into a set of parallel lists indexed like _lca_components, then runs
 * UpdateResults, UpdateTags, UpdateFilters, UpdateDisplayColors, UpdateComponents and the
 * drop-down rebuilds in that order, each using state the previous one left behind. Menu controls
 * (tag radio group, class and material drop-downs, threshold sliders, color scheme group) change
 * fields and then call setModelProps, which expires the solution so SolveInstance recomputes
 * everything. The Draw and Bake overrides read only the cached lists and colors, so they show
 * whatever the last solve produced. Only the constructions that pass the active filters are sent
 * to the output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI.HTML;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

using SeltaDex.GUI;
using SeltaDex.LCA;
using SeltaDex.Properties;
using SeltaDex.UIWidgets;
using SeltaDex.Utilities;

namespace SeltaDex.Deprecated
{
    /// <summary>
    /// A switchable Grasshopper component whose menu panels sit on the component itself; all visual
    /// state lives in instance fields between solves.
    /// </summary>
    public class Component_VisualizeResults_GUI_OBSOLETE : GH_SwitcherComponent
    {
        /// <summary>
        /// Drop-down entries and material tags are cut to this many characters, so a 27-character
        /// material name shows as its first 20 characters.
        /// </summary>
        private static int MAXIMUM_MENU_ITEM_LENGTH = 20;
        /// <summary>
        /// Upper limit on how many drop-down rows are shown at once; shorter lists show all their
        /// rows.
        /// </summary>
        private static int MAXIMUM_MENU_COUNT = 10;

        #region mutable fields

        /// <summary>
        /// The item at index 0 of both drop-downs is always "ALL", so a Value of 0 means no filter
        /// on that axis in UpdateFilters.
        /// </summary>
        private MenuDropDown _dropDown_class;
        private MenuDropDown _dropDown_material;
        /// <summary>
        /// Last selected index of each drop-down, stored by the change handlers and compared with
        /// the new item count when the lists are rebuilt.
        /// </summary>
        private int _dropDown_class_tempValue;
        private int _dropDown_material_tempValue;

        private MenuCheckBox _groupingcheck;
        private MenuRadioButtonGroup _tagGrp;
        private MenuSlider _slider_tagsDisplayScale;

        private MenuRadioButtonGroup _colorSchemeGrp;
        /// <summary>
        /// Read from the color radio group on each solve; 0 to 4 select which result list
        /// UpdateResults uses, and values above 2 mark the quintile schemes.
        /// </summary>
        private int _activeColorSchemeIndex;
        private MenuSlider _slider_lowBound;
        private MenuSlider _slider_highBound;

        /// <summary>
        /// Slider positions in percent of the data range; 0 and 100 (the slider defaults) mean no
        /// rescaling in UpdateDisplayColors.
        /// </summary>
        private double _lowBoundScale;
        /// <summary>
        /// Rebuilt on every solve, from the input colors when more than two are given, otherwise
        /// with its default stops.
        /// </summary>
        private ColorGradient _gradient;
        /// <summary>
        /// Minimum and maximum of the active result list, set by UpdateResults and used to clamp
        /// and normalize each value.
        /// </summary>
        private double _lowBound, _highBound;

        /// <summary>
        /// Full class or material string picked in the drop-down; compared for equality against
        /// each construction in UpdateFilters.
        /// </summary>
        private string _activeClassFilter = "";
        private string _activeMaterialFilter = "";

        private bool _hasTags = true;
        /// <summary>
        /// -1 while no tag button is active; otherwise the position of the active tag button, used
        /// by the switch in UpdateTags.
        /// </summary>
        private int _activeTagIndex = -1;
        /// <summary>
        /// Passed to Draw3dText as the text height, so it is measured in model units.
        /// </summary>
        private double _tagsDisplayScale = 0.3;
        /// <summary>
        /// One tag string per construction, drawn at the same index as _component_geometry.
        /// </summary>
        private List<string> _displayTags = new List<string>();

        private double _highBoundScale = 100;

        #endregion


        #region coordinated fields
        /// <summary>
        /// All constructions from the last valid input, minus those without geometry; every list
        /// below is indexed in step with this one.
        /// </summary>
        private List<Construction> _lca_components = new List<Construction>();
        /// <summary>
        /// Subset whose draw flag is true, rebuilt by UpdateComponents and sent to the output.
        /// </summary>
        private List<Construction> _lca_components_filtered = new List<Construction>();

        private List<Guid> _component_ids = new List<Guid>();
        private List<IGH_GeometricGoo> _component_geometry = new List<IGH_GeometricGoo>();

        /// <summary>
        /// Class name mapped to the summed absolute result of all constructions in that class,
        /// filled only when grouping is on and the absolute-result tag is shown.
        /// </summary>
        private Dictionary<string,double> _groupedtags= new Dictionary<string, double>();
        /// <summary>
        /// Class name mapped to the geometry of the first construction seen with that class.
        /// </summary>
        private Dictionary<string,IGH_GeometricGoo> _groupedgeom= new Dictionary<string,IGH_GeometricGoo>();

        private List<string> _component_classes = new List<string>();
        private List<string> _component_comment = new List<string>();
        private List<string> _component_status = new List<string>();
        private List<double> _component_resultAbsolute = new List<double>();
        private List<double> _component_resultByVolume = new List<double>();
        private List<double> _component_resultShare = new List<double>();
        private List<double> _component_intensityQuintile = new List<double>();
        private List<double> _component_absoluteShareQuintile = new List<double>();

        private List<Material> _lca_elements = new List<Material>();
        /// <summary>
        /// Per-construction element data keyed by construction Id, each list holding one entry per
        /// element in the order of Construction.Elements.
        /// </summary>
        private Dictionary<Guid, List<string>> _element_ids = new Dictionary<Guid, List<string>>();
        private Dictionary<Guid, List<string>> _element_areas = new Dictionary<Guid, List<string>>();
        private Dictionary<Guid, List<string>> _element_searchStrings = new Dictionary<Guid, List<string>>();
        private Dictionary<Guid, List<string>> _element_FullNames = new Dictionary<Guid, List<string>>();
        private Dictionary<Guid, List<string>> _element_MaterialNames = new Dictionary<Guid, List<string>>();
        private Dictionary<Guid, List<string>> _element_SubTypes = new Dictionary<Guid, List<string>>();

        /// <summary>
        /// True when the construction passes the current class and material filters; drives color,
        /// shading, tags and output.
        /// </summary>
        private List<bool> _component_drawActivity = new List<bool>();

        #endregion

        /// <summary>
        /// Marker color for filtered-out geometry; DrawViewportMeshes skips shading for any entry
        /// equal to it.
        /// </summary>
        private Color _col_inactive = Color.DimGray;
        private List<Color> _display_colors = new List<Color>();
        /// <summary>
        /// Points at one of the result lists rather than a copy, so clearing or refilling that list
        /// also changes this one.
        /// </summary>
        private List<Double> _displayValues = new List<Double>();

        // constructor
        public Component_VisualizeResults_GUI_OBSOLETE()
            : base("Visualize Results", "Results", "3D Model is colored and value tags are added according to CO2e of each Construction", "SeltaDex", "SeltaDex") { }

        /// <summary>
        /// The construction input uses tree access, so all branches are flattened later in
        /// SolveInstance.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_SeltaDex_GUI(), "Construction", "Construction", "Constructions for result visualization.", GH_ParamAccess.tree);
            pManager[0].Optional = false;

            // Fewer than three colors here fall back to the default gradient.
            pManager.AddColourParameter("Colour", "Col", "Optional range of Colours", GH_ParamAccess.list);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Constructions", "Cons", "Constructions with results from Life Cycle Analysis.", GH_ParamAccess.list);
        }

        /// <summary>
        /// Empties both drop-downs so the next solve rebuilds them from fresh data.
        /// </summary>
        protected override void OnComponentReset(GH_ExtendableComponentAttributes attr)
        {
            base.OnComponentReset(attr);

            _dropDown_class.Clear();
            _dropDown_material.Clear();
        }

        protected override void OnComponentLoaded()
        {
        }

        /// <summary>
        /// Builds the three collapsible menus (tags, filters, colors) shown on the component body
        /// and wires each control to its change handler.
        /// </summary>
        protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
        {
            #region View

            EvaluationUnit mainUnit = new EvaluationUnit("ModelView", "View", "Model View Options.");
            mngr.RegisterUnit(mainUnit);

            GH_ExtendableMenu menu_tags = new GH_ExtendableMenu(0, "tags");
            menu_tags.Name = "Tags";
            menu_tags.Header = "";
            menu_tags.Expand();

            MenuPanel MP_tags = new MenuPanel(0, "panel_tags");
            MP_tags.Name = "Enables/Disables tags.";
            MP_tags.Header = "Set here the display of tags.";
            MenuStaticText mST_TD = new MenuStaticText();
            mST_TD.Text = "Display Scale";
            mST_TD.Header = "Controls the scale of displayed results.\n";
            // Range 0 to 1 with 0.3 to start; the value becomes the tag text height.
            _slider_tagsDisplayScale = new MenuSlider(0, "scale", 0, 1, _tagsDisplayScale, 2);
            _slider_tagsDisplayScale.Name = "Scale";
            _slider_tagsDisplayScale.Header = "Scale tags display.";
            _slider_tagsDisplayScale.ValueChanged += new ValueChangeEventHandler(_displayScaleSlider__valueChanged);
            MP_tags.AddControl(mST_TD);
            MP_tags.AddControl(_slider_tagsDisplayScale);

            _tagGrp = new MenuRadioButtonGroup(0, "radiogrp_tags");
            _tagGrp.Direction = MenuRadioButtonGroup.LayoutDirection.Vertical;
            _tagGrp.ValueChanged += new ValueChangeEventHandler(_tagGrp__valueChanged);
            // MinActive 0 lets the user switch all tags off, which SolveInstance reads as _hasTags
            // false.
            _tagGrp.MaxActive = 1;
            _tagGrp.MinActive = 0;

            MenuRadioButton radio_materialTag = new MenuRadioButton(0, "radio_materialTag", "Resource", MenuRadioButton.Alignment.Horizontal);
            radio_materialTag.Name = "Material";
            MenuRadioButton radio_classTag = new MenuRadioButton(1, "radio_classTag", "Class", MenuRadioButton.Alignment.Horizontal);
            radio_classTag.Name = "Class";
            MenuRadioButton radio_resultAbsTag = new MenuRadioButton(2, "radio_resultAbsTag", "Result Absolute", MenuRadioButton.Alignment.Horizontal);
            radio_resultAbsTag.Name = "Result Absolute";
            MenuRadioButton radio_resultVolTag = new MenuRadioButton(3, "radio_resultVolTag", "Result By Volume", MenuRadioButton.Alignment.Horizontal);
            radio_resultVolTag.Name = "Result By Volume";
            MenuRadioButton radio_resultShareTag = new MenuRadioButton(4, "radio_resultShareTag", "Result Share", MenuRadioButton.Alignment.Horizontal);
            radio_resultShareTag.Name = "Result Share";
            MenuRadioButton radio_QuintileIntenseTag = new MenuRadioButton(4, "radio_QuintileIntenseTag", "Quintile Intensity", MenuRadioButton.Alignment.Horizontal);
            radio_QuintileIntenseTag.Name = "Quintile Intensity";
            MenuRadioButton radio_QuintileAbsTag = new MenuRadioButton(4, "radio_QuintileAbsTag", "Quintile Absolute Share", MenuRadioButton.Alignment.Horizontal);
            radio_QuintileAbsTag.Name = "Quintile Absolute Share";
            MenuRadioButton radio_statusTag = new MenuRadioButton(4, "radio_statusTag", "Status", MenuRadioButton.Alignment.Horizontal);
            radio_statusTag.Name = "Status";
            MenuRadioButton radio_CommentTag = new MenuRadioButton(4, "radio_CommentTag", "Comment", MenuRadioButton.Alignment.Horizontal);
            radio_CommentTag.Name = "Comment";

            // The switch cases 0 to 8 in UpdateTags line up with these nine buttons in the order
            // they are added here.
            _tagGrp.AddButton(radio_materialTag);
            _tagGrp.AddButton(radio_classTag);
            _tagGrp.AddButton(radio_resultAbsTag);
            _tagGrp.AddButton(radio_resultVolTag);
            _tagGrp.AddButton(radio_resultShareTag);
            _tagGrp.AddButton(radio_QuintileIntenseTag);
            _tagGrp.AddButton(radio_QuintileAbsTag);
            _tagGrp.AddButton(radio_statusTag);
            _tagGrp.AddButton(radio_CommentTag);

            MP_tags.AddControl(_tagGrp);

            // Starts unchecked; when checked, the absolute-result tag case sums results per class
            // and tag drawing is limited to classes found in _groupedtags.
            _groupingcheck = new MenuCheckBox(0,"check the pointless tickbox","tickbox 1");
            _groupingcheck.ValueChanged += new ValueChangeEventHandler(_groupCheck__valueChanged);
            _groupingcheck.Active = false;
            _groupingcheck.Header = "have fun ticking the boxes";

            menu_tags.AddControl(MP_tags);
            mainUnit.AddMenu(menu_tags);

            GH_ExtendableMenu menu_filter = new GH_ExtendableMenu(1, "render Filter");
            menu_filter.Name = "Render Filter";
            menu_filter.Header = "";
            menu_filter.Expand();

            MenuPanel MP_filter = new MenuPanel(1, "filter");
            MP_filter.ShowToolTip = true;
            MP_filter.Description = "Select render filters.";
            MP_filter.Name = "Filter.";
            MenuStaticText mST_filter = new MenuStaticText();
            mST_filter.Text = "Filter";
            mST_filter.Header = "Choose a filter.";
            MP_filter.AddControl(mST_filter);
            _dropDown_class = new MenuDropDown(0, "dropDown_class", "class");
            _dropDown_class.ValueChanged += new ValueChangeEventHandler(_classDrop__valueChanged);
            _dropDown_class.Header = "Filter for class.\n";
            _dropDown_class.ShowToolTip = true;
            _dropDown_class.Name = "Class";
            _dropDown_class.Description = "";
            MP_filter.AddControl(_dropDown_class);

            MenuStaticText mST_material = new MenuStaticText();
            mST_material.Text = "Material";
            mST_material.Header = "Filter for material";
            MP_filter.AddControl(mST_material);

            _dropDown_material = new MenuDropDown(1, "dropDown_material", "material");
            _dropDown_material.ValueChanged += new ValueChangeEventHandler(_materialDrop__valueChanged);
            _dropDown_material.Header = "Filter for material.\n";
            _dropDown_material.ShowToolTip = true;
            _dropDown_material.Name = "Material";
            _dropDown_material.Description = "";
            MP_filter.AddControl(_dropDown_material);
            menu_filter.AddControl(MP_filter);
            mainUnit.AddMenu(menu_filter);

            GH_ExtendableMenu menu_color = new GH_ExtendableMenu(2, "render colors");
            menu_color.Name = "Render Colors";
            menu_color.Header = "Choose a color scheme.";
            menu_color.Expand();

            MenuPanel MP_color = new MenuPanel(2, "colors");
            MP_color.ShowToolTip = true;
            MP_color.Description = "Select render color scheme.";
            MP_color.Name = "Colors";

            MenuStaticText mST_LSlider = new MenuStaticText();
            mST_LSlider.Text = "Lower Result Threshold";
            mST_LSlider.Header = "Controls the lower numerical range of displayed colors.\n";
            // Both threshold sliders run from 0 to 100 and are read as percentages of the span
            // between _lowBound and _highBound.
            _slider_lowBound = new MenuSlider(0, "low bound", 0, 100, 0, 2);
            _slider_lowBound.Name = "low bound";
            _slider_lowBound.Header = "Change low bound of color range.";
            _slider_lowBound.ValueChanged += new ValueChangeEventHandler(_lowBoundSlider__valueChanged);
            MP_color.AddControl(mST_LSlider);
            MP_color.AddControl(_slider_lowBound);

            MenuStaticText mST_HSlider = new MenuStaticText();
            mST_HSlider.Text = "Upper Result Threshold";
            mST_HSlider.Header = "Controls the upper numerical range of displayed colors.\n";
            _slider_highBound = new MenuSlider(1, "high bound", 0, 100, 100, 2);
            _slider_highBound.Name = "high bound";
            _slider_highBound.Header = "Change high bound of color range.";
            _slider_highBound.ValueChanged += new ValueChangeEventHandler(_highBoundSlider__valueChanged);
            MP_color.AddControl(mST_HSlider);
            MP_color.AddControl(_slider_highBound);

            _colorSchemeGrp = new MenuRadioButtonGroup(1, "radiogrp_color");
            _colorSchemeGrp.Direction = MenuRadioButtonGroup.LayoutDirection.Vertical;
            _colorSchemeGrp.ValueChanged += new ValueChangeEventHandler(_colorGrp__valueChanged);
            _colorSchemeGrp.MaxActive = 1;
            // Exactly one scheme must be active, so GetActiveInt()[0] in SolveInstance always has
            // an entry.
            _colorSchemeGrp.MinActive = 1;

            MenuRadioButton radio_resultAbsColor = new MenuRadioButton(0, "radio_resultAbsColor", "Result Absolut", MenuRadioButton.Alignment.Horizontal);
            radio_resultAbsColor.Name = "Result Absolut";
            MenuRadioButton radio_resultVolColor = new MenuRadioButton(1, "radio_resultVolColor", "Result Volume", MenuRadioButton.Alignment.Horizontal);
            radio_resultVolColor.Name = "Result Volume";
            MenuRadioButton radio_resultShareColor = new MenuRadioButton(2, "radio_resultShareColor", "Result Share", MenuRadioButton.Alignment.Horizontal);
            radio_resultShareColor.Name = "Result Share";
            MenuRadioButton radio_quintileIntensColor = new MenuRadioButton(3, "radio_quintileIntensColor", "Quintile Intensity", MenuRadioButton.Alignment.Horizontal);
            radio_quintileIntensColor.Name = "Quintile Intensity";
            MenuRadioButton radio_QuintileAbsColor = new MenuRadioButton(4, "radio_QuintileAbsColor", "Quintile Absolute Share", MenuRadioButton.Alignment.Horizontal);
            radio_QuintileAbsColor.Name = "Quintile Absolute Share";

            // Result Absolute is the default scheme, matching case 0 in UpdateResults.
            radio_resultAbsColor.Active = true;
            _colorSchemeGrp.AddButton(radio_resultAbsColor);
            _colorSchemeGrp.AddButton(radio_resultVolColor);
            _colorSchemeGrp.AddButton(radio_resultShareColor);
            _colorSchemeGrp.AddButton(radio_quintileIntensColor);
            _colorSchemeGrp.AddButton(radio_QuintileAbsColor);

            MP_color.AddControl(_colorSchemeGrp);

            menu_color.AddControl(MP_color);
            mainUnit.AddMenu(menu_color);

            #endregion
        }
        /// <summary>
        /// Any change of the grouping box only triggers a new solve; the grouping itself happens in
        /// UpdateTags.
        /// </summary>
        private void _groupCheck__valueChanged(object sender, EventArgs e)
        {
            setModelProps();
        }
        /// <summary>
        /// Rebuilds the class drop-down from the current class list while trying to keep the user's
        /// choice.
        /// </summary>
        private void UpdateDropDownClass()
        {
            // Captured before Clear so the previous selection can be found again among the new
            // items.
            string keyClass = _dropDown_class.LastValidText;

            _dropDown_class.Clear();
            _dropDown_class.AddItem("ALL", "ALL");

            foreach (string c in _component_classes)
            {
                // Names longer than the limit are cut to their first 20 characters for display;
                // the full name stays as the item's name.
                string display_name = c.Length <= MAXIMUM_MENU_ITEM_LENGTH ? c : c.Substring(0, MAXIMUM_MENU_ITEM_LENGTH);
                if (!_dropDown_class.Items.Exists(item => item.name == display_name))
                {
                    _dropDown_class.AddItem(c, display_name);
                }
            }
            // For three classes plus "ALL" this gives 4 visible rows; for 25 it caps at 10.
            _dropDown_class.VisibleItemCount = Math.Min(MAXIMUM_MENU_COUNT, _dropDown_class.Items.Count);

            // Restores the selection only when the new list is longer than the stored index;
            // IndexOf yields -1 when the previous text is no longer among the item names.
            if (_dropDown_class.Items.Count > _dropDown_class_tempValue)
            {
                int idx = _dropDown_class.Items.Select(x => x.name).ToList().IndexOf(keyClass); // keep chosen value
                _dropDown_class.Value = idx;
            }
        }

        /// <summary>
        /// Same rebuild as the class drop-down, but fed by the full names of all elements across
        /// all constructions.
        /// </summary>
        private void UpdateDropDownMaterial()
        {
            string keyMaterial = _dropDown_material.LastValidText;

            _dropDown_material.Clear();
            _dropDown_material.AddItem("ALL", "ALL");
            
            foreach (string resource in _element_FullNames.Values.SelectMany(v => v).ToList())
            {
                string display_name = resource.Length <= MAXIMUM_MENU_ITEM_LENGTH ? resource : resource.Substring(0, MAXIMUM_MENU_ITEM_LENGTH);
                // Duplicates are detected by display text, so two full names sharing their first
                // 20 characters produce a single entry.
                if (!_dropDown_material.Items.Exists(item => item.content == display_name))
                {
                    _dropDown_material.AddItem(resource, display_name);
                }
            }
            _dropDown_material.VisibleItemCount = Math.Min(MAXIMUM_MENU_COUNT, _dropDown_material.Items.Count);

            if (_dropDown_material.Items.Count > _dropDown_material_tempValue)
            {
                int idx = _dropDown_material.Items.Select(x => x.name).ToList().IndexOf(keyMaterial);
                _dropDown_material.Value = idx;
            }

        }

        /// <summary>
        /// Reads the new height, refreshes the tag strings, then requests a new solve.
        /// </summary>
        private void _displayScaleSlider__valueChanged(object sender, EventArgs e)
        {
            _tagsDisplayScale = ((MenuSlider)sender).Value;

            UpdateTags();
            setModelProps();
        }

        private void _tagGrp__valueChanged(object sender, EventArgs e)
        {
            setModelProps();
        }

        private void _colorGrp__valueChanged(object sender, EventArgs e)
        {
            setModelProps();
        }

        /// <summary>
        /// Recolors right away with the new low percentage; the following solve recomputes the
        /// colors again from scratch.
        /// </summary>
        private void _lowBoundSlider__valueChanged(object sender, EventArgs e)
        {
            _lowBoundScale = ((MenuSlider)sender).Value;

            UpdateDisplayColors();
            setModelProps();
        }

        private void _highBoundSlider__valueChanged(object sender, EventArgs e)
        {
            _highBoundScale = ((MenuSlider)sender).Value;

            UpdateDisplayColors();
            setModelProps();
        }

        /// <summary>
        /// Maps the picked row back to a full class name and reapplies the filters.
        /// </summary>
        private void _classDrop__valueChanged(object sender, EventArgs e)
        {
            var menu = (MenuDropDown)sender;
            // Items[menu.Value] relies on Value being a valid index into the rebuilt list.
            string activeMenuEntry = menu.Items[menu.Value].name;
            
            _dropDown_class_tempValue = menu.Value;

            // Find returns null when no class string equals the entry, as for the "ALL" row, so
            // the class filter then matches no class name.
            _activeClassFilter = _component_classes.Find(str => str.Equals(activeMenuEntry));
            menu.Description = _activeClassFilter;
            
            UpdateFilters();
            UpdateDisplayColors();
            setModelProps();
        }
        
        /// <summary>
        /// Same flow as the class handler, searching the flattened element full names of every
        /// construction.
        /// </summary>
        private void _materialDrop__valueChanged(object sender, EventArgs e)
        {
            var menu = (MenuDropDown)sender;
            _dropDown_material_tempValue = menu.Value;

            List<string> res = new List<string>();
            // Flattens the per-construction name lists into one list so Find can search every
            // element.
            res = _element_FullNames.Values.SelectMany(v => v).ToList();

            _activeMaterialFilter = res.Find(str => str.Equals(menu.Items[menu.Value].name));
            
            menu.Description = _activeMaterialFilter;
            
            UpdateFilters();
            UpdateDisplayColors();
            setModelProps();
        }

        /// <summary>
        /// Each solve rereads the menu state, unpacks the input, rebuilds all parallel lists, and
        /// recomputes tags, filters, colors and the filtered output in a fixed order.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit)
        {
            // GetPattern gives one flag per tag button; any true flag means a tag type is chosen.
            if (_tagGrp.GetPattern().Contains(true))
            {
                _hasTags = true;
                _activeTagIndex = _tagGrp.GetActiveInt()[0];
            }
            else
            {
                _hasTags = false;
                _activeTagIndex = -1;
            }

            _activeColorSchemeIndex = _colorSchemeGrp.GetActiveInt()[0];

            List<Color> inputColors = new List<Color>();

            GH_Structure<GH_SeltaDex> lca_comps_tree = new GH_Structure<GH_SeltaDex>();

            // With no input, every cached list is emptied so the viewport draws nothing and no
            // output is set.
            if (!DA.GetDataTree(0, out lca_comps_tree) || lca_comps_tree.DataCount == 0)
            {
                _lca_components.Clear();
                _component_ids.Clear();
                _component_geometry.Clear();

                _component_classes.Clear();

                _component_comment.Clear();
                _component_status.Clear();
                _component_resultAbsolute.Clear();
                _component_resultByVolume.Clear();
                _component_resultShare.Clear();
                _component_intensityQuintile.Clear();
                _component_absoluteShareQuintile.Clear();

                _element_ids.Clear();
                _element_searchStrings.Clear();
                _element_FullNames.Clear();
                _element_MaterialNames.Clear();
                _element_SubTypes.Clear();
                _element_areas.Clear();

                _component_drawActivity.Clear();

                _groupedtags.Clear();
                _groupedgeom.Clear();

                _displayTags.Clear();
                return;
            }

            // Flattens all branches; items of another goo type become null through the as-cast.
            List<GH_SeltaDex> lca_comps = lca_comps_tree.AllData(false).Select(obj => obj as GH_SeltaDex).ToList();

            // A single item of the wrong type stops the whole solve with an error.
            if (lca_comps.Any(x => x == null) || lca_comps.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Provide valid LCA Components.");
                return;
            }

            // Unwraps each goo to its Construction so results and geometry can be read.
            _lca_components = lca_comps.Select(lca => lca.Value as Construction).ToList();

            // return if no result calculated
            if (!_lca_components.Any(x => x.ResultAbsolute > 0))
            {
                // No output is set in this case, so the port holds no data for this solve.
                _lca_components.Clear();
                return;
            }

            DA.GetDataList(1, inputColors);
            // Three or more input colors define a custom gradient; zero, one or two use the
            // default.
            if (inputColors.Count > 2)
            {
                _gradient = new ColorGradient(inputColors);
            }
            else
            {
                _gradient = new ColorGradient();
            }
           


            // The parallel lists are emptied before refilling so their lengths match
            // _lca_components after the loop.
            _component_ids.Clear();
            _component_geometry.Clear();

            _component_classes.Clear();
            _component_comment.Clear();
            _component_status.Clear();
            _component_resultAbsolute.Clear();
            _component_resultByVolume.Clear();
            _component_resultShare.Clear();
            _component_intensityQuintile.Clear();
            _component_absoluteShareQuintile.Clear();

            _element_ids.Clear();
            _element_searchStrings.Clear();
            _element_FullNames.Clear();
            _element_MaterialNames.Clear();
            _element_SubTypes.Clear();
            _element_areas.Clear();

            _component_drawActivity.Clear();

            _groupedtags.Clear();
            _groupedgeom.Clear();

            _displayTags.Clear();

            for (int i = 0; i < _lca_components.Count; i++)
            {
                Construction lca_Comp = _lca_components[i];

                // geometry has to exist: every list below is indexed like _lca_components
                if (lca_Comp.GeometryBase == null)
                {
                    // Decrementing i after RemoveAt keeps the loop on the item that moved into
                    // this slot, so no construction is skipped.
                    _lca_components.RemoveAt(i--);
                    continue;
                }

                _component_ids.Add(lca_Comp.Id);
                _component_geometry.Add(GH_Convert.ToGeometricGoo(lca_Comp.GeometryBase));

                _component_classes.Add(lca_Comp.Class);

                // A missing comment is shown as "-" in the comment tag.
                string co = lca_Comp.Comment == null ? "-" : lca_Comp.Comment;
                _component_comment.Add(co);

                _component_status.Add(lca_Comp.Status);

                _component_resultAbsolute.Add(lca_Comp.ResultAbsolute);
                _component_resultByVolume.Add(lca_Comp.ResultByVolume);
                _component_resultShare.Add(lca_Comp.ResultShare);

                _component_intensityQuintile.Add(lca_Comp.IntensityQuintile);
                _component_absoluteShareQuintile.Add(lca_Comp.AbsoluteShareQuintile);

                // Every construction starts visible; UpdateFilters may switch it off later in this
                // solve.
                _component_drawActivity.Add(true);

                List<string> v_eles_id = new List<string>();
                List<string> v_eles_ss = new List<string>();
                List<string> v_eles_fn = new List<string>();
                List<string> v_eles_mn = new List<string>();
                List<string> v_eles_st = new List<string>();
                List<string> v_eles_a = new List<string>();

                // Collects one entry per element for each piece of element data, all in the same
                // element order.
                foreach (Material lca_ele in lca_Comp.Elements)
                {
                    LCAProfile pf = lca_ele.Resource;
                    
                    v_eles_id.Add(pf.Id);
                    v_eles_ss.Add(pf.SearchString);
                    v_eles_fn.Add(pf.FullName);

                    // Short names feed the material tags; for example a 30-character name becomes
                    // its first 20 characters.
                    string shortened = pf.FullName.Length > MAXIMUM_MENU_ITEM_LENGTH ? pf.FullName.Substring(0, MAXIMUM_MENU_ITEM_LENGTH) : pf.FullName;
                    v_eles_mn.Add(shortened);

                    v_eles_st.Add(pf.SubType);
                    v_eles_a.Add(pf.Area);
                }

                // Dictionary.Add throws an ArgumentException if two constructions share the same
                // Id.
                _element_ids.Add(lca_Comp.Id, v_eles_id);
                _element_searchStrings.Add(lca_Comp.Id, v_eles_ss);
                _element_FullNames.Add(lca_Comp.Id, v_eles_fn);
                _element_MaterialNames.Add(lca_Comp.Id, v_eles_mn);
                _element_SubTypes.Add(lca_Comp.Id, v_eles_st);
                _element_areas.Add(lca_Comp.Id, v_eles_a);
            }

            // UpdateResults takes Min and Max of the chosen list, which throw on an empty
            // sequence, so it runs only when there are results.
            if (_component_resultAbsolute.Count > 0)
            {
                UpdateResults();
            }
            
            // The order matters: filters must set the draw flags before colors use them, and
            // UpdateComponents reads the same flags; the drop-downs are rebuilt last, so filtering
            // in this solve uses the selection from before the rebuild.
            UpdateTags();
            UpdateFilters();
            UpdateDisplayColors();
            UpdateComponents();
            UpdateDropDownClass();
            UpdateDropDownMaterial();

            // Only constructions that pass the filters are sent out, so changing a drop-down also
            // changes the downstream data.
            DA.SetDataList(0, _lca_components_filtered);
        }

        /// <summary>
        /// Linear remap from [min, max] to [minTarget, maxTarget]; for example Map(25, 0, 100, 10,
        /// 50) = 10 + 25 * 40 / 100 = 20.
        /// </summary>
        private double Map(double t, double min, double max, double minTarget, double maxTarget)
        {
            return minTarget + (((t - min) * (maxTarget - minTarget)) / (max - min));
        }

        /// <summary>
        /// Sets each draw flag from the two drop-downs: class only, material only, both (both must
        /// match), or neither (all visible).
        /// </summary>
        private void UpdateFilters()
        {
            for (int i = 0; i < _lca_components.Count; i++)
            {
                // A material match means any element of the construction has a full name equal to
                // the chosen material.
                if (_dropDown_class.Value != 0 && _dropDown_material.Value == 0)
                {
                    if (_lca_components[i].Class == _activeClassFilter)
                        _component_drawActivity[i] = true;
                    else
                        _component_drawActivity[i] = false;
                }

                if (_dropDown_class.Value == 0 && _dropDown_material.Value != 0)
                {
                    if (_element_FullNames[_lca_components[i].Id].Exists(s => s.Equals(_activeMaterialFilter)))
                        _component_drawActivity[i] = true;
                    else
                         _component_drawActivity[i] = false;
                }

                if (_dropDown_class.Value != 0 && _dropDown_material.Value != 0)
                {
                    string c = _lca_components[i].Class;
                    List<string> m = _element_FullNames[_lca_components[i].Id];

                    if (( c == _activeClassFilter) && (m.Exists(s => s.Equals(_activeMaterialFilter))))
                    {
                         _component_drawActivity[i] = true;
                    }
                    else
                    {
                         _component_drawActivity[i] = false;
                    }
                }

                // The Items.Count check skips the reset while the class drop-down is still empty,
                // leaving the flags set in SolveInstance untouched.
                if (_dropDown_class.Items.Count > 0 && _dropDown_class.Value == 0 && _dropDown_material.Value == 0)
                {
                    _component_drawActivity[i] = true;
                }
            }
        }

        /// <summary>
        /// Fills _displayTags with one string per construction for the active tag type and rereads
        /// the scale slider.
        /// </summary>
        private void UpdateTags()
        {
            if (_hasTags)
            {
                switch (_activeTagIndex)
                {
                    case (0):
                        _displayTags.Clear();
                        foreach (KeyValuePair<Guid, List<string>> item in _element_MaterialNames)
                        {
                            string m = "";
                            if (item.Value.Count > 1)
                            {
                                // Several elements are listed one per line with a two-digit index,
                                // e.g. "Item-00: Concrete" and "Item-01: Steel".
                                m = String.Join("\n", item.Value.Select((v, i) => $"Item-{i:00}: {v}").ToArray());
                            }
                            else
                            {
                                // First throws an InvalidOperationException if a construction has
                                // no elements.
                                m = item.Value.First();
                            }
                            _displayTags.Add(m);
                        }
                        
                        
                        break;
                    case (1): _displayTags = new List<string>(_component_classes); break;
                    case (2):
                        // With grouping on, results are summed per class: classes Wall, Wall, Slab
                        // with 10, 5 and 3 give Wall 15 and Slab 3; _displayTags is not refilled
                        // in this branch.
                        if (_groupingcheck.Active)
                        {
                            for (int j = 0; j < _component_resultAbsolute.Count; j++)
                            {
                                if (!_groupedtags.ContainsKey(_component_classes[j]))
                                {
                                    _groupedtags.Add(_component_classes[j], _component_resultAbsolute[j]);
                                    _groupedgeom.Add(_component_classes[j], _component_geometry[j]);
                                }
                                else
                                {
                                    _groupedtags[_component_classes[j]] = _groupedtags[_component_classes[j]] + _component_resultAbsolute[j];
                                }
                            }
                        }
                        else
                        {
                            // Values are rounded to two decimals before becoming text, e.g.
                            // 12.3456 shows as 12.35.
                            _displayTags = _component_resultAbsolute.Select(dbl => Math.Round(dbl, 2).ToString()).ToList(); break;
                        }

                        break;
                    case (3): _displayTags = _component_resultByVolume.Select(dbl => Math.Round(dbl, 2).ToString()).ToList(); break;
                    case (4): _displayTags = _component_resultShare.Select(dbl => Math.Round(dbl, 2).ToString()).ToList(); break;
                    case (5): _displayTags = _component_intensityQuintile.Select(dbl => Math.Round(dbl, 2).ToString()).ToList(); break;
                    case (6): _displayTags = _component_absoluteShareQuintile.Select(dbl => Math.Round(dbl, 2).ToString()).ToList(); break;
                    case (7): _displayTags = new List<string>(_component_status); break;
                    case (8): _displayTags = new List<string>(_component_comment); break;
                }
            }

            // Keeps the stored height in step with the slider even when no tag type is chosen.
            _tagsDisplayScale = _slider_tagsDisplayScale.Value;
        }

        /// <summary>
        /// Chooses which result list drives the colors and derives the bounds from its minimum and
        /// maximum.
        /// </summary>
        private void UpdateResults()
        {
            switch (_activeColorSchemeIndex)
            {
                // These assignments share the list object, so _displayValues changes whenever the
                // chosen list is cleared or refilled.
                case (0): _displayValues = _component_resultAbsolute; break;
                case (1): _displayValues = _component_resultByVolume; break;
                case (2): _displayValues = _component_resultShare; break;
                case (3): _displayValues = _component_intensityQuintile; break;
                case (4): _displayValues = _component_absoluteShareQuintile; break;
            }

            // When all values are equal the low bound drops to 0 so the range has a span: values
            // all 5 give the range 0 to 5, and each value maps to the top of the gradient.
            _lowBound = _displayValues.Min() == _displayValues.Max() ? 0 : _displayValues.Min();
            _highBound = _displayValues.Max();
        }

        /// <summary>
        /// Turns each display value into a gradient color, clamped to the bounds and optionally
        /// squeezed by the threshold sliders, with filtered-out items in gray.
        /// </summary>
        private void UpdateDisplayColors()
        {
            _display_colors.Clear();

            for (int i = 0; i < _displayValues.Count; i++)
            {
                double lvl = _displayValues[i];

                // Schemes 3 and 4 are the quintile ones; 6 - lvl turns a quintile of 1 into 5 and
                // 5 into 1, reversing their color order.
                if (_activeColorSchemeIndex > 2)
                {
                    lvl = 6 - lvl;
                }

                if (lvl < _lowBound)
                {
                    lvl = _lowBound;
                }
                if (lvl > _highBound)
                {
                    lvl = _highBound;
                }

                // With bounds 0 to 200 and sliders at 25 and 75, the target range becomes 50 to
                // 150, so a value of 0 ends at t = 0.25 and 200 at t = 0.75.
                if (_lowBoundScale != 0 || _highBoundScale != 100)
                {
                    double scaledLowBound = Map(_lowBoundScale, 0, 100, _lowBound, _highBound);
                    double scaledHighBound = Map(_highBoundScale, 0, 100, _lowBound, _highBound);

                    lvl = Map(lvl, _lowBound, _highBound, scaledLowBound, scaledHighBound);
                }

                // Normalizes into 0 to 1 for the gradient: with bounds 0 to 200, a value of 100
                // gives t = 0.5.
                double t = Map(lvl, _lowBound, _highBound, 0, 1);

                Color testColor = _gradient.QueryColorAtNormalizedParameter(t);

                // Filtered-out items get the inactive gray, which the draw and bake code read
                // through the same index.
                _display_colors.Add(_component_drawActivity[i] ? testColor : _col_inactive);
            }
        } // end UpdateDisplayColors()

        /// <summary>
        /// Copies each construction whose draw flag is true into the output list, keeping input
        /// order.
        /// </summary>
        private void UpdateComponents()
        {
            _lca_components_filtered.Clear();

            for (int i = 0; i < _component_drawActivity.Count; i++)
            {
                if (_component_drawActivity[i])
                {
                    _lca_components_filtered.Add(_lca_components[i]);
                }
            }
        }

        /// <summary>
        /// ExpireSolution(true) marks the component as expired and schedules a new solution, which
        /// reruns SolveInstance.
        /// </summary>
        protected void setModelProps() { ExpireSolution(true); }

        #region Draw

        /// <summary>
        /// Draws every item's edges in its display color, including filtered-out ones in gray.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Drawing only when the value list and geometry list have the same length keeps the
            // index into _display_colors in step with the geometry.
            if (_displayValues.Count == _component_geometry.Count)
            {
                for (int i = 0; i < _component_geometry.Count; i++)
                {
                    IGH_GeometricGoo current_goo = _component_geometry[i];
                    if (current_goo != null)
                    {
                        // A surface goo's value is drawn as a Brep here, the same way as a Brep
                        // goo.
                        if (current_goo is GH_Brep brep && brep.Value != null)
                        {
                            args.Display.DrawBrepWires(brep.Value, _display_colors[i]);
                        }
                        else if (current_goo is GH_Surface surf && surf.Value != null)
                        {
                            args.Display.DrawBrepWires(surf.Value, _display_colors[i]);
                        }
                        else if (current_goo is GH_Mesh mesh && mesh.Value != null)
                        {
                            args.Display.DrawMeshWires(mesh.Value, _display_colors[i]);
                        }
                    }
                }

                base.DrawViewportWires(args);
            }
        }

        /// <summary>
        /// Shades the active geometry semi-transparently, then draws leader lines and tag text for
        /// each visible construction.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (_displayValues.Count == _component_geometry.Count)
            {
                for (int i = 0; i < _component_geometry.Count; i++)
                {
                    // Gray entries are not shaded, so filtered-out items show only their wires.
                    if (_display_colors[i] != _col_inactive)
                    {
                        DisplayMaterial dMaterial = new DisplayMaterial();

                        dMaterial.Diffuse = _display_colors[i];
                        dMaterial.BackDiffuse = _display_colors[i];
                        dMaterial.IsTwoSided = true;
                        // Both faces are drawn at 30 percent transparency so geometry behind
                        // remains visible.
                        dMaterial.Transparency = 0.3;
                        dMaterial.BackTransparency = 0.3;

                        IGH_GeometricGoo current_goo = _component_geometry[i];
                        if (current_goo != null)
                        {
                            if (current_goo is GH_Brep brep && brep.Value != null)
                            {
                                args.Display.DrawBrepShaded(brep.Value, dMaterial);
                            }
                            else if (current_goo is GH_Surface surf && surf.Value != null)
                            {
                                args.Display.DrawBrepShaded(surf.Value, dMaterial);
                            }
                            else if (current_goo is GH_Mesh mesh && mesh.Value != null)
                            {
                                args.Display.DrawMeshShaded(mesh.Value, dMaterial);
                            }
                        } // end of current goo
                    } // end inactive comparison
                }
            } // end display count comparison

            if (_hasTags)
            {
                // Loops over the tag strings but indexes the flag, class and geometry lists with
                // the same index, so all must be at least as long as _displayTags.
                for (int i = 0; i < _displayTags.Count; i++)
                {
                    if (_component_drawActivity[i])
                    {
                        // With grouping on, a tag is drawn only when its class has an entry in
                        // _groupedtags.
                        if (_groupingcheck.Active == false || _groupedtags.ContainsKey(_component_classes[i]))
                        {
                            IGH_GeometricGoo current_goo = _component_geometry[i];
                            if (current_goo != null)
                            {
                                Point3d lowerpoint = Point3d.Unset;

                                if (current_goo is GH_Brep brep && brep.Value != null)
                                {
                                    // Breps and surfaces anchor the tag at the average of their
                                    // vertices; meshes use the vertex with the largest X
                                    // coordinate.
                                    lowerpoint = Centerpoint(brep.Value);
                                }
                                else if (current_goo is GH_Surface surf && surf.Value != null)
                                {
                                    lowerpoint = Centerpoint(surf.Value);
                                }
                                else if (current_goo is GH_Mesh mesh && mesh.Value != null)
                                {
                                    lowerpoint = mesh.Value.Vertices.OrderBy(vert => vert.X).Last();
                                }
                                // Depth testing is off so leaders and text draw over the geometry,
                                // and it is turned back on after this tag.
                                args.Display.EnableDepthTesting(false);

                                Plane plno;
                                // The near clipping plane's axes follow the screen, so text placed
                                // on it faces the camera.
                                args.Viewport.GetFrustumNearPlane(out plno);

                                // The leader goes 0.4 along the diagonal of the view's X and Y
                                // axes, then 0.2 further along X; the axes are unit vectors, so
                                // these lengths are in model units and do not change with zoom.
                                Vector3d vectorToOffsetTransformedToUpperPoint = Vector3d.Add(plno.XAxis, plno.YAxis);
                                Vector3d vectorToHorizontalOffsetTransformedToUpperPoint = plno.XAxis;
                                vectorToOffsetTransformedToUpperPoint *= 0.4;
                                vectorToHorizontalOffsetTransformedToUpperPoint *= 0.20;
                                Point3d TransformedLowerToUpperPoint = Point3d.Add(lowerpoint, vectorToOffsetTransformedToUpperPoint);
                                Point3d horizontalTransformedLowerToUpperPoint = Point3d.Add(TransformedLowerToUpperPoint, vectorToHorizontalOffsetTransformedToUpperPoint);
                                GH_Line conLine = new GH_Line(new Line(lowerpoint, TransformedLowerToUpperPoint));
                                GH_Line conLine2 = new GH_Line(new Line(TransformedLowerToUpperPoint, horizontalTransformedLowerToUpperPoint));
                                args.Display.DrawLine(conLine.Value, Color.Black);
                                args.Display.DrawLine(conLine2.Value, Color.Black);
                                GH_Point texPoint = new GH_Point(lowerpoint);
                                // An X marks the anchor point where the leader starts.
                                args.Display.DrawPoint(texPoint.Value, PointStyle.X, 2, Color.Black);
                                plno.Origin = horizontalTransformedLowerToUpperPoint;
                                // The text is placed at the end of the horizontal leader segment,
                                // left-aligned and vertically centered on it.
                                args.Display.Draw3dText(_displayTags[i], Color.Black, plno, _tagsDisplayScale, "Arial", false, false, TextHorizontalAlignment.Left, TextVerticalAlignment.Middle);
                                args.Display.EnableDepthTesting(true);
                            }
                        }
                    }
                }
            } // end hasTags

            base.DrawViewportMeshes(args);
        }

        /// <summary>
        /// Averages vertex positions by adding each one divided by the count; a square with corners
        /// (0,0,0), (2,0,0), (2,2,0) and (0,2,0) gives (1,1,0).
        /// </summary>
        public Point3d Centerpoint(Brep brep)
        {
            Point3d centerpoint = new Point3d(0, 0, 0);
            for (int i = 0; i < brep.Vertices.Count; i++)
            {
                centerpoint = centerpoint + brep.Vertices[i].Location / brep.Vertices.Count;
            }
            return centerpoint;
        }

        #endregion

        #region Bake

        /// <summary>
        /// Adds each geometry to the Rhino document with its current display color, filtered-out
        /// items in gray.
        /// </summary>
        public override void BakeGeometry(RhinoDoc doc, ObjectAttributes attr, List<Guid> obj_ids)
        {
            for (int i = 0; i < _component_geometry.Count; i++)
            {
                // The passed attributes are replaced by new ones per object so each can carry its
                // own color.
                attr = new ObjectAttributes();
                attr.ColorSource = ObjectColorSource.ColorFromObject;
                attr.ObjectColor = _display_colors[i];

                // Stays Guid.Empty when the goo is none of the three handled types, and is still
                // added to the id list in that case.
                Guid obj_guid = new Guid();
                IGH_GeometricGoo current_goo = _component_geometry[i];
                if (current_goo != null)
                {
                    if (current_goo is GH_Brep brep && brep.Value != null)
                    {
                        obj_guid = doc.Objects.AddBrep(brep.Value, attr);
                    }
                    else if (current_goo is GH_Surface surf && surf.Value != null)
                    {
                        obj_guid = doc.Objects.AddBrep(surf.Value, attr);
                    }
                    else if (current_goo is GH_Mesh mesh && mesh.Value != null)
                    {
                        obj_guid = doc.Objects.AddMesh(mesh.Value, attr);
                    }

                    obj_ids.Add(obj_guid);
                }
            }
        }

        #endregion

        protected override Bitmap Icon { get { return Resources.VisualizeResults; } }

        /// <summary>
        /// Grasshopper uses this fixed id to match saved definitions to the component, so it must
        /// not change.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("0974a9cc-443d-47a9-aac1-5cd81983e33d"); } }

        /// <summary>
        /// Hidden exposure keeps the component off the toolbar while existing definitions that use
        /// it still load.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        
        
        /// <summary>
        /// Builds the help page from the component name and description, with a link taken from
        /// Utilities.Server.HelpURL.
        /// </summary>
        protected override string HtmlHelp_Source()
        {
            var html = new GH_HtmlFormatter(this)
            {
                Title = Name,
                Description =
                    "<p>" + Description +
                    "<br>"+
                    "<br>"+
                    "<br>"+
                    "<b>More information in Customer Support Center:</b></p>",
                WebPageURI = Utilities.Server.HelpURL,
                
            };
            
            
            return html.HtmlFormat();
        }
    }
}
