/*
 * Colours each construction's geometry in the Rhino viewport by one of its life cycle results,
 * optionally labels it with a text tag, and outputs the constructions that pass the class and
 * material filters. SolveInstance reads the input tree and splits every construction into parallel
 * per-index lists plus per-construction dictionaries keyed by its Id. It then runs
 * _update_component, which turns the selected scheme, filters and bounds into tags, draw flags,
 * colours and a bounding box. The preview, draw and bake overrides read only this cached state.
 * The menu controls write their selection into fields and expire the solution, so every change
 * passes through SolveInstance again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.HTML;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using SeltaDex.LCA;
using SeltaDex.UIWidgets;
using SeltaDex.Utilities;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace SeltaDex.GUI
{
  public class Component_VisualizeResults_GUI : SeltaDex.UIWidgets.GH_SwitcherComponent
  {
    /// <summary>
    /// Union of all preview geometry; returned as ClippingBox so the viewport keeps it in view.
    /// </summary>
    private BoundingBox _box;
    private SeltaDex.UIWidgets.MenuDropDown _dropDown_class;
    private SeltaDex.UIWidgets.MenuDropDown _dropDown_material;
    /// <summary>
    /// Selected class index from the last user change; it lets the rebuilt drop-down restore its
    /// selection when the stored index still fits.
    /// </summary>
    private int _dropDown_class_tempValue;
    private int _dropDown_material_tempValue;
    private SeltaDex.UIWidgets.MenuRadioButtonGroup _tagGrp;
    private SeltaDex.UIWidgets.MenuSlider _slider_tagsDisplayScale;
    private SeltaDex.UIWidgets.MenuRadioButtonGroup _colorSchemeGrp;
    /// <summary>
    /// Index of the active colour scheme button; values above 3 are treated as quintile scales in
    /// UpdateDisplayColors.
    /// </summary>
    private int _activeColorSchemeIndex;
    private SeltaDex.UIWidgets.MenuSlider _slider_lowBound;
    private SeltaDex.UIWidgets.MenuSlider _slider_highBound;
    /// <summary>
    /// Class and material texts the filters compare against; an empty or null value matches no
    /// construction.
    /// </summary>
    private string _activeClassFilter = "";
    private string _activeMaterialFilter = "";
    private bool _hasTags = true;
    /// <summary>
    /// -1 means no tag button is active.
    /// </summary>
    private int _activeTagIndex = -1;
    private double _tagsDisplayScale = 0.3;
    private List<string> _displayTags = new List<string>();
    /// <summary>
    /// Slider percentages (0–100) that narrow the part of the gradient in use; 0 and 100 leave the
    /// colours unscaled.
    /// </summary>
    private double _highBoundScale = 100;
    private double _lowBoundScale;
    /// <summary>
    /// Longest text kept for a drop-down label or a material tag; longer texts are cut to this many
    /// characters.
    /// </summary>
    private static int MAXIMUM_MENU_ITEM_LENGTH = 20;
    private static int MAXIMUM_MENU_COUNT = 10;
    /// <summary>
    /// Every _component_* list below is indexed like _lca_components once SolveInstance has dropped
    /// the constructions without geometry.
    /// </summary>
    private List<Construction> _lca_components = new List<Construction>();
    private List<Construction> _lca_components_filtered = new List<Construction>();
    private List<Guid> _component_ids = new List<Guid>();
    private List<GeometryBase> _component_geometry = new List<GeometryBase>();
    private List<string> _component_classes = new List<string>();
    private List<string> _component_units = new List<string>();
    private List<string> _component_comment = new List<string>();
    private List<string> _component_status = new List<string>();
    private List<double> _component_resultAbsolute = new List<double>();
    private List<double> _component_resultByVolume = new List<double>();
    private List<double> _component_resultByClass = new List<double>();
    private List<double> _component_resultShare = new List<double>();
    private List<double> _component_intensityQuintile = new List<double>();
    private List<double> _component_absoluteShareQuintile = new List<double>();
    /// <summary>
    /// Sum of ResultAbsolute per class; feeds both the per-component class totals and the class
    /// tags.
    /// </summary>
    private Dictionary<string, double> _dic_resultByClass = new Dictionary<string, double>();
    private List<double> _component_resultbyclass = new List<double>();
    private List<LCA.Material> _lca_elements = new List<LCA.Material>();
    /// <summary>
    /// Per-element data of each construction, keyed by the construction Id, one list entry per
    /// material element.
    /// </summary>
    private Dictionary<Guid, List<string>> _element_ids = new Dictionary<Guid, List<string>>();
    private Dictionary<Guid, List<string>> _element_areas = new Dictionary<Guid, List<string>>();
    private Dictionary<Guid, List<string>> _element_searchStrings = new Dictionary<Guid, List<string>>();
    private Dictionary<Guid, List<string>> _element_FullNames = new Dictionary<Guid, List<string>>();
    private Dictionary<Guid, List<string>> _element_MaterialNames = new Dictionary<Guid, List<string>>();
    private Dictionary<Guid, List<string>> _element_SubTypes = new Dictionary<Guid, List<string>>();
    /// <summary>
    /// True where the construction passes the active filters; false entries are drawn in
    /// _col_inactive and left out of the output.
    /// </summary>
    private List<bool> _component_drawActivity = new List<bool>();
    private Color _col_inactive = Color.DimGray;
    private List<Color> _display_colors = new List<Color>();
    /// <summary>
    /// Points at whichever result list the colour scheme selected, not at a copy.
    /// </summary>
    private List<double> _displayValues = new List<double>();
    private SeltaDex.Utilities.ColorGradient _gradient;
    /// <summary>
    /// Range of _displayValues that the gradient spans, set by UpdateResults.
    /// </summary>
    private double _lowBound;
    private double _highBound;

    /// <summary>
    /// Empties every cached list and dictionary before a new input is read or when the input holds
    /// nothing to show; _lca_components itself is cleared by the caller.
    /// </summary>
    private void _clear_component()
    {
      this._component_ids.Clear();
      this._component_units.Clear();
      this._component_geometry.Clear();
      this._component_classes.Clear();
      this._component_comment.Clear();
      this._component_status.Clear();
      this._component_resultAbsolute.Clear();
      this._component_resultByVolume.Clear();
      this._component_resultByClass.Clear();
      this._component_resultShare.Clear();
      this._component_intensityQuintile.Clear();
      this._component_absoluteShareQuintile.Clear();
      this._dic_resultByClass.Clear();
      this._component_resultbyclass.Clear();
      this._element_ids.Clear();
      this._element_searchStrings.Clear();
      this._element_FullNames.Clear();
      this._element_MaterialNames.Clear();
      this._element_SubTypes.Clear();
      this._element_areas.Clear();
      this._component_drawActivity.Clear();
      this._box = BoundingBox.Empty;
      this._displayTags.Clear();
    }

    /// <summary>
    /// Tags come first, then filters, because UpdateDisplayColors and UpdateComponents both read
    /// the draw flags that UpdateFilters sets. The drop-downs are rebuilt after filtering, and the
    /// box is computed last from the current _displayValues.
    /// </summary>
    private void _update_component()
    {
      this.UpdateTags();
      this.UpdateFilters();
      this.UpdateDisplayColors();
      this.UpdateComponents();
      this.UpdateDropDownClass();
      this.UpdateDropDownMaterial();
      this._set_boundingbox();
    }

    /// <summary>
    /// Runs only when the values and geometry lists have the same length, otherwise an empty box is
    /// stored. Breps contribute their vertices, surfaces are converted to a brep first, and meshes
    /// contribute their vertices. Any other geometry type is not included.
    /// </summary>
    private void _set_boundingbox()
    {
      BoundingBox box = BoundingBox.Empty;
      if (this._displayValues.Count == this._component_geometry.Count)
      {
        for (int index = 0; index < this._component_geometry.Count; ++index)
        {
          GeometryBase geometry = this._component_geometry[index];

          if (geometry != null)
          {
            Brep brep = geometry as Brep;
            if (brep != null)
            {
              box.Union(new BoundingBox(brep.Vertices.Select(x => x.Location)));
            }
            else
            {
              Surface surface = geometry as Surface;
              if (surface != null)
              {
                box.Union(new BoundingBox(surface.ToBrep().Vertices.Select(x => x.Location)));
              }
              else
              {
                Mesh mesh = geometry as Mesh;
                if (mesh != null)
                  box.Union(new BoundingBox(mesh.Vertices.Select(x => new Point3d(x.X, x.Y, x.Z))));
              }
            }
          }
        }
      }
      this._box = box;
    }

    /// <summary>
    /// Grasshopper uses this box to decide the clipping range for the component's preview.
    /// </summary>
    public override BoundingBox ClippingBox => this._box;

    /// <summary>
    /// The base arguments are the name, nickname, description, category and subcategory of the
    /// component.
    /// </summary>
    public Component_VisualizeResults_GUI()
      : base("Visualize Results", "Results", "3D Model is colored and value tags are added according to CO2e of each Construction", "SeltaDex", "SeltaDex")
    {
      SeltaDex.Utilities.Server.CheckFilenameExists();
    }

    /// <summary>
    /// Input 0 takes the constructions as a tree and is required. Input 1 takes an optional list of
    /// colours for the gradient.
    /// </summary>
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddParameter(new Param_SeltaDex_GUI(), "Construction", "Construction", "Constructions for result visualization.", GH_ParamAccess.tree);
      pManager[0].Optional = false;
      pManager.AddColourParameter("Colour", "Col", "Optional range of Colours", GH_ParamAccess.list);
      pManager[1].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGenericParameter("Constructions", "Cons", "Constructions with results from Life Cycle Analysis.", GH_ParamAccess.list);
    }

    /// <summary>
    /// Handles component reset.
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
    /// Builds one evaluation unit with three expanded menus: tags, render filter and render
    /// colours. The controls created here are kept in fields, because SolveInstance and the update
    /// methods read their values.
    /// </summary>
    protected override void RegisterEvaluationUnits(EvaluationUnitManager mngr)
    {
      EvaluationUnit unit1 = new EvaluationUnit("ModelView", "View", "Model View Options.", null);

      mngr.RegisterUnit(unit1);

      GH_ExtendableMenu pnl_tags = new GH_ExtendableMenu(0, "tags");
      pnl_tags.Name = "Tags";
      pnl_tags.Header = "";
      pnl_tags.Expand();

      SeltaDex.UIWidgets.MenuPanel menu_tags = new SeltaDex.UIWidgets.MenuPanel(0, "panel_tags");
      menu_tags.Name = "Enables/Disables tags.";
      menu_tags.Header = "Set here the display of tags.";
      SeltaDex.UIWidgets.MenuStaticText static_scale = new SeltaDex.UIWidgets.MenuStaticText();
      static_scale.Text = "Display Scale";
      static_scale.Header = "Controls the scale of displayed results.\n";
      // The scale slider is seeded with the current _tagsDisplayScale and its handler re-solves on
      // change.
      this._slider_tagsDisplayScale = new SeltaDex.UIWidgets.MenuSlider(0, "scale", 0.0, 1.0, this._tagsDisplayScale, 2);
      this._slider_tagsDisplayScale.Name = "Scale";
      this._slider_tagsDisplayScale.Header = "Scale tags display.";
      this._slider_tagsDisplayScale.ValueChanged += new ValueChangeEventHandler(this._displayScaleSlider__valueChanged);
      menu_tags.AddControl(static_scale);
      menu_tags.AddControl(this._slider_tagsDisplayScale);

      this._tagGrp = new SeltaDex.UIWidgets.MenuRadioButtonGroup(0, "radiogrp_tags");
      this._tagGrp.Direction = SeltaDex.UIWidgets.MenuRadioButtonGroup.LayoutDirection.Vertical;

      this._tagGrp.ValueChanged += new ValueChangeEventHandler(this._tagGrp__valueChanged);
      // Allows zero or one active tag, so tags can be switched off; SolveInstance maps "none" to
      // _hasTags false.
      this._tagGrp.MaxActive = 1;
      this._tagGrp.MinActive = 0;
      SeltaDex.UIWidgets.MenuRadioButton radio_material = new SeltaDex.UIWidgets.MenuRadioButton(0, "radio_materialTag", "Resource", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_material.Name = "Material";
      SeltaDex.UIWidgets.MenuRadioButton radio_class = new SeltaDex.UIWidgets.MenuRadioButton(1, "radio_classTag", "Class", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_class.Name = "Class";
      SeltaDex.UIWidgets.MenuRadioButton radio_units = new SeltaDex.UIWidgets.MenuRadioButton(2, "radio_unitsTag", "Units", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_units.Name = "Units";
      SeltaDex.UIWidgets.MenuRadioButton radio_resultAbs = new SeltaDex.UIWidgets.MenuRadioButton(3, "radio_resultAbsTag", "Result Absolute", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_resultAbs.Name = "Result Absolute";
      SeltaDex.UIWidgets.MenuRadioButton radio_resultVol = new SeltaDex.UIWidgets.MenuRadioButton(4, "radio_resultVolTag", "Result By Volume", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_resultVol.Name = "Result By Volume";
      SeltaDex.UIWidgets.MenuRadioButton radio_resultClass = new SeltaDex.UIWidgets.MenuRadioButton(5, "radio_resultClassTag", "Result By Class", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_resultClass.Name = "Result By Class";
      SeltaDex.UIWidgets.MenuRadioButton radio_resultShare = new SeltaDex.UIWidgets.MenuRadioButton(6, "radio_resultShareTag", "Result Share", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_resultShare.Name = "Result Share";
      SeltaDex.UIWidgets.MenuRadioButton radio_MenuQuintileIntensTag = new SeltaDex.UIWidgets.MenuRadioButton(7, "radio_QuintileIntenseTag", "Quintile Intensity", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_MenuQuintileIntensTag.Name = "Quintile Intensity";
      SeltaDex.UIWidgets.MenuRadioButton radio_MenuQuintileAbsTag = new SeltaDex.UIWidgets.MenuRadioButton(8, "radio_QuintileAbsTag", "Quintile Absolute Share", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_MenuQuintileAbsTag.Name = "Quintile Absolute Share";
      SeltaDex.UIWidgets.MenuRadioButton radio_status = new SeltaDex.UIWidgets.MenuRadioButton(9, "radio_statusTag", "Status", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_status.Name = "Status";
      SeltaDex.UIWidgets.MenuRadioButton radio_comment = new SeltaDex.UIWidgets.MenuRadioButton(10, "radio_CommentTag", "Comment", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_comment.Name = "Comment";

      // Buttons are added in this sequence, which is not the sequence of their constructor
      // indices.
      this._tagGrp.AddButton(radio_material);
      this._tagGrp.AddButton(radio_units);
      this._tagGrp.AddButton(radio_class);
      this._tagGrp.AddButton(radio_resultAbs);
      this._tagGrp.AddButton(radio_resultVol);
      this._tagGrp.AddButton(radio_resultClass);
      this._tagGrp.AddButton(radio_resultShare);
      this._tagGrp.AddButton(radio_MenuQuintileIntensTag);
      this._tagGrp.AddButton(radio_MenuQuintileAbsTag);
      this._tagGrp.AddButton(radio_status);
      this._tagGrp.AddButton(radio_comment);

      menu_tags.AddControl(this._tagGrp);
      pnl_tags.AddControl(menu_tags);
      unit1.AddMenu(pnl_tags);

      
      GH_ExtendableMenu pnl_filter = new GH_ExtendableMenu(1, "render Filter");
      pnl_filter.Name = "Render Filter";
      pnl_filter.Header = "";
      pnl_filter.Expand();
      SeltaDex.UIWidgets.MenuPanel menu_filter = new SeltaDex.UIWidgets.MenuPanel(1, "filter");
      menu_filter.ShowToolTip = true;
      menu_filter.Description = "Select render filters.";
      menu_filter.Name = "Filter.";
      SeltaDex.UIWidgets.MenuStaticText static_filter = new SeltaDex.UIWidgets.MenuStaticText();
      static_filter.Text = "Filter";
      static_filter.Header = "Choose a filter.";
      menu_filter.AddControl(static_filter);

      // Item 0 of each drop-down is always "ALL", and UpdateFilters treats value 0 as "no filter".
      this._dropDown_class = new SeltaDex.UIWidgets.MenuDropDown(0, "dropDown_class", "class");
      this._dropDown_class.ValueChanged += new ValueChangeEventHandler(this._classDrop__valueChanged);
      this._dropDown_class.Header = "Filter for class.\n";
      this._dropDown_class.ShowToolTip = true;
      this._dropDown_class.Name = "Class";
      this._dropDown_class.Description = "";
      menu_filter.AddControl(this._dropDown_class);

      SeltaDex.UIWidgets.MenuStaticText static_material = new SeltaDex.UIWidgets.MenuStaticText();
      static_material.Text = "Material";
      static_material.Header = "Filter for material";
      menu_filter.AddControl(static_material);

      this._dropDown_material = new SeltaDex.UIWidgets.MenuDropDown(1, "dropDown_material", "material");
      this._dropDown_material.ValueChanged += new ValueChangeEventHandler(this._materialDrop__valueChanged);
      this._dropDown_material.Header = "Filter for material.\n";
      this._dropDown_material.ShowToolTip = true;
      this._dropDown_material.Name = "Material";
      this._dropDown_material.Description = "";
      menu_filter.AddControl(this._dropDown_material);

      pnl_filter.AddControl(menu_filter);
      unit1.AddMenu(pnl_filter);

      
      GH_ExtendableMenu pnl_colors = new GH_ExtendableMenu(2, "render colors");
      pnl_colors.Name = "Render Colors";
      pnl_colors.Header = "Choose a color scheme.";
      pnl_colors.Expand();
      SeltaDex.UIWidgets.MenuPanel menu_colors = new SeltaDex.UIWidgets.MenuPanel(2, "colors");
      menu_colors.ShowToolTip = true;
      menu_colors.Description = "Select render color scheme.";
      menu_colors.Name = "Colors";
      SeltaDex.UIWidgets.MenuStaticText static_lowBound = new SeltaDex.UIWidgets.MenuStaticText();
      static_lowBound.Text = "Lower Result Bound";
      static_lowBound.Header = "Controls the lower numerical range of displayed colors.\n";
      // The bound sliders work in percent of the current result range and start at 0 and 100,
      // which leaves the colours unscaled.
      this._slider_lowBound = new SeltaDex.UIWidgets.MenuSlider(0, "low bound", 0.0, 100.0, 0.0, 2);
      this._slider_lowBound.Name = "low bound";
      this._slider_lowBound.Header = "Change low bound of color range.";
      this._slider_lowBound.ValueChanged += new ValueChangeEventHandler(_lowBoundSlider__valueChanged);
      menu_colors.AddControl(static_lowBound);
      menu_colors.AddControl(this._slider_lowBound);

      SeltaDex.UIWidgets.MenuStaticText static_highBound = new SeltaDex.UIWidgets.MenuStaticText();
      static_highBound.Text = "Upper Result Bound";
      static_highBound.Header = "Controls the upper numerical range of displayed colors.\n";
      this._slider_highBound = new SeltaDex.UIWidgets.MenuSlider(1, "high bound", 0.0, 100.0, 100.0, 2);
      this._slider_highBound.Name = "high bound";
      this._slider_highBound.Header = "Change high bound of color range.";
      this._slider_highBound.ValueChanged += new ValueChangeEventHandler(this._highBoundSlider__valueChanged);
      menu_colors.AddControl(static_highBound);
      menu_colors.AddControl(this._slider_highBound);
   
      this._colorSchemeGrp = new SeltaDex.UIWidgets.MenuRadioButtonGroup(1, "radiogrp_color");
      this._colorSchemeGrp.Direction = SeltaDex.UIWidgets.MenuRadioButtonGroup.LayoutDirection.Vertical;
      this._colorSchemeGrp.ValueChanged += new ValueChangeEventHandler(this._colorGrp__valueChanged);
      this._colorSchemeGrp.MaxActive = 1;
      // MinActive 1 keeps one scheme selected at all times; SolveInstance depends on this when it
      // reads GetActiveInt()[0].
      this._colorSchemeGrp.MinActive = 1;
      SeltaDex.UIWidgets.MenuRadioButton radio_resultAbsColor = new SeltaDex.UIWidgets.MenuRadioButton(0, "radio_resultAbsColor", "Result Absolut", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_resultAbsColor.Name = "Result Absolut";
      radio_resultAbsColor.Active = true;
      SeltaDex.UIWidgets.MenuRadioButton radio_resultVolColor = new SeltaDex.UIWidgets.MenuRadioButton(1, "radio_resultVolColor", "Result By Volume", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_resultVolColor.Name = "Result By Volume";
      SeltaDex.UIWidgets.MenuRadioButton radio_resultClassColor = new SeltaDex.UIWidgets.MenuRadioButton(2, "radio_resultVolColor", "Result By Class", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_resultClassColor.Name = "Result By Class";
      SeltaDex.UIWidgets.MenuRadioButton radio_resultShareColor = new SeltaDex.UIWidgets.MenuRadioButton(3, "radio_resultShareColor", "Result Share", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_resultShareColor.Name = "Result Share";
      SeltaDex.UIWidgets.MenuRadioButton radio_quintileIntensColor = new SeltaDex.UIWidgets.MenuRadioButton(4, "radio_quintileIntensColor", "Quintile Intensity", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_quintileIntensColor.Name = "Quintile Intensity";
      SeltaDex.UIWidgets.MenuRadioButton radio_quintileAbsColor = new SeltaDex.UIWidgets.MenuRadioButton(5, "radio_QuintileAbsColor", "Quintile Absolute Share", SeltaDex.UIWidgets.MenuRadioButton.Alignment.Horizontal);
      radio_quintileAbsColor.Name = "Quintile Absolute Share";
      this._colorSchemeGrp.AddButton(radio_resultAbsColor);
      this._colorSchemeGrp.AddButton(radio_resultVolColor);
      this._colorSchemeGrp.AddButton(radio_resultClassColor);
      this._colorSchemeGrp.AddButton(radio_resultShareColor);
      this._colorSchemeGrp.AddButton(radio_quintileIntensColor);
      this._colorSchemeGrp.AddButton(radio_quintileAbsColor);
      
      menu_colors.AddControl(this._colorSchemeGrp);
      pnl_colors.AddControl(menu_colors);
      unit1.AddMenu(pnl_colors);
    }

    /// <summary>
    /// Only expires the solution, like the other menu handlers.
    /// </summary>
    private void _groupCheck__valueChanged(object sender, EventArgs e)
    {
      this.setModelProps();
    }

    /// <summary>
    /// Rebuilds the class list from the current components while keeping the previous selection
    /// where possible. "ALL" goes first. Each class is shortened to MAXIMUM_MENU_ITEM_LENGTH and
    /// added only if no existing item already has that name.
    /// </summary>
    private void UpdateDropDownClass()
    {
      string lastValidText = this._dropDown_class.LastValidText;
      this._dropDown_class.Clear();
      this._dropDown_class.AddItem("ALL", "ALL");
      foreach (string text in this._component_classes)
      {
        string classstringtrim_ = (text.Length <= Component_VisualizeResults_GUI.MAXIMUM_MENU_ITEM_LENGTH ? text : text.Substring(0, Component_VisualizeResults_GUI.MAXIMUM_MENU_ITEM_LENGTH));
        
        if (!this._dropDown_class.Items.Exists(item => item.name == classstringtrim_))
          this._dropDown_class.AddItem(text, classstringtrim_);
      }

      // At most MAXIMUM_MENU_COUNT rows are visible at once; a smaller list shows all of its rows.
      this._dropDown_class.VisibleItemCount = Math.Min(Component_VisualizeResults_GUI.MAXIMUM_MENU_COUNT, this._dropDown_class.Items.Count);
      // If the stored index no longer fits the rebuilt list, the drop-down keeps the value left by
      // Clear.
      if (this._dropDown_class.Items.Count <= this._dropDown_class_tempValue)
        return;

      // Reselects by the last valid text; IndexOf gives -1 when that text is no longer among the
      // item names.
      this._dropDown_class.Value = this._dropDown_class.Items.Select(x => x.name).ToList().IndexOf(lastValidText);
    }

    /// <summary>
    /// Same rebuild as UpdateDropDownClass, using the material full names of all constructions;
    /// duplicates across constructions are skipped by comparing the shortened label with each
    /// item's content.
    /// </summary>
    private void UpdateDropDownMaterial()
    {
      //Initial Value & menu
      string lastValidText = this._dropDown_material.LastValidText;
      this._dropDown_material.Clear();
      this._dropDown_material.AddItem("ALL", "ALL");

      List<string> full_names = this._element_FullNames.Values.SelectMany(v => v).ToList();
      foreach (string fullName in full_names)
      {
        string display_name = fullName.Length <= Component_VisualizeResults_GUI.MAXIMUM_MENU_ITEM_LENGTH ? fullName : fullName.Substring(0, Component_VisualizeResults_GUI.MAXIMUM_MENU_ITEM_LENGTH);
        if (!this._dropDown_material.Items.Exists(item => item.content == display_name))
          this._dropDown_material.AddItem(fullName, display_name);
      }

      this._dropDown_material.VisibleItemCount = Math.Min(Component_VisualizeResults_GUI.MAXIMUM_MENU_COUNT, this._dropDown_material.Items.Count);
      if (this._dropDown_material.Items.Count <= this._dropDown_material_tempValue)
        return;

      this._dropDown_material.Value = this._dropDown_material.Items.Select(x => x.name).ToList().IndexOf(lastValidText);
    }

    /// <summary>
    /// Stores the new scale, rebuilds the tags and expires the solution so the viewport redraws.
    /// </summary>
    private void _displayScaleSlider__valueChanged(object sender, EventArgs e)
    {
      this._tagsDisplayScale = ((SeltaDex.UIWidgets.MenuSlider) sender).Value;
      this.UpdateTags();
      this.setModelProps();
    }

    private void _tagGrp__valueChanged(object sender, EventArgs e)
    {
      this.setModelProps();
    }

    private void _colorGrp__valueChanged(object sender, EventArgs e)
    {
      this.setModelProps();
    }

    /// <summary>
    /// Stores the percentage and recolours at once; the expired solution then recomputes everything
    /// from the inputs.
    /// </summary>
    private void _lowBoundSlider__valueChanged(object sender, EventArgs e)
    {
      this._lowBoundScale = ((SeltaDex.UIWidgets.MenuSlider) sender).Value;

      // reset colors
      this.UpdateDisplayColors();

      this.setModelProps();
    }

    private void _highBoundSlider__valueChanged(object sender, EventArgs e)
    {
      this._highBoundScale = ((SeltaDex.UIWidgets.MenuSlider) sender).Value;

      // reset colors
      this.UpdateDisplayColors();

      this.setModelProps();
    }

    /// <summary>
    /// Reads the selected item's name and looks up the matching class among the components. For
    /// "ALL" this normally finds nothing, but the filter ignores the text when the drop-down value
    /// is 0. The index is kept for the next rebuild.
    /// </summary>
    private void _classDrop__valueChanged(object sender, EventArgs e)
    {
      SeltaDex.UIWidgets.MenuDropDown menuDropDown = (SeltaDex.UIWidgets.MenuDropDown) sender;
      string activeMenuEntry = menuDropDown.Items[menuDropDown.Value].name;
      this._dropDown_class_tempValue = menuDropDown.Value;
      this._activeClassFilter = this._component_classes.Find(str => str.Equals(activeMenuEntry));
      menuDropDown.Description = this._activeClassFilter;

      // update results with user selection
      this.UpdateFilters();
      this.UpdateDisplayColors();
      this.setModelProps();
    }

    /// <summary>
    /// Same flow as the class handler, matching the selected item's name against every material
    /// full name of every construction.
    /// </summary>
    private void _materialDrop__valueChanged(object sender, EventArgs e)
    {
      SeltaDex.UIWidgets.MenuDropDown menu = (SeltaDex.UIWidgets.MenuDropDown) sender;
      this._dropDown_material_tempValue = menu.Value;

      // store material names
      List<string> full_names = this._element_FullNames.Values.SelectMany(v => v).ToList();

      // compare selection name to material names
      this._activeMaterialFilter = full_names.Find(str => str.Equals(menu.Items[menu.Value].name));
      // update menu selection description
      menu.Description = this._activeMaterialFilter;

      // update results with user selection
      this.UpdateFilters();
      this.UpdateDisplayColors();
      this.setModelProps();
    }

    /// <summary>
    /// Reads the tag and colour selections first, so UpdateTags and UpdateResults see the current
    /// menu state. An empty input, a null item, or results with no positive ResultAbsolute clear
    /// the caches and end the solve. Otherwise the caches are rebuilt, results and colours are
    /// updated, and the filtered constructions are output.
    /// </summary>
    protected override void SolveInstance(IGH_DataAccess DA, SeltaDex.UIWidgets.EvaluationUnit unit)
    {
      // check for available tags
      if (this._tagGrp.GetPattern().Contains(true))
      {
        this._hasTags = true;
        this._activeTagIndex = this._tagGrp.GetActiveInt()[0];
      } 
      else
      {
        this._hasTags = false;
        this._activeTagIndex = -1;
      }

      // Always has one entry because the colour group requires one active button.
      this._activeColorSchemeIndex = this._colorSchemeGrp.GetActiveInt()[0];
      
      // custom color inputs
      List<Color> source = new List<Color>();

      GH_Structure<GH_SeltaDex> data = new GH_Structure<GH_SeltaDex>();
      if (!DA.GetDataTree<GH_SeltaDex>(0, out data) || data.DataCount == 0)
      {
        this._lca_components.Clear();
        this._clear_component();
        return;
      }

      List<GH_SeltaDex> list = data.AllData(false).Select(obj => obj as GH_SeltaDex).ToList();
      if (list.Any(x => x == null) || list.Count == 0)
      {
        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Provide valid LCA Components.");
      }
      else
      {
        this._lca_components = list.Select(lca => lca.Value as Construction).ToList();
        if (!this._lca_components.Any(x => x.ResultAbsolute > 0.0))
        {
          this._lca_components.Clear();
          this._clear_component();
          return;
        }

        DA.GetDataList<Color>(1, source);
        // A default gradient is used unless more than two colours are supplied; one or two input
        // colours are ignored.
        _gradient = source.Count <= 2 ? new ColorGradient() : new ColorGradient(source);
        this._clear_component();

        for (int index = 0; index < this._lca_components.Count; ++index)
        {
          Construction c = this._lca_components[index];
          // Decrementing index after RemoveAt makes the loop revisit the same slot, which now
          // holds the next construction. Example: with items 0, 1 and 2 where item 1 has no
          // geometry, item 2 moves to slot 1 and is checked next.
          if (c.GeometryBase == null)
          {
            // geometry has to exist: every list below is indexed like _lca_components
            this._lca_components.RemoveAt(index--);
          }
          else
          {
            this._component_ids.Add(c.Id);
            this._component_units.Add(c.ComponentUnits);
            this._component_geometry.Add(c.GeometryBase);
            this._component_classes.Add(c.Class);

            this._component_comment.Add(c.Comment == null ? "-" : c.Comment);
            this._component_status.Add(c.Status);
            this._component_resultAbsolute.Add(c.ResultAbsolute);
            this._component_resultByVolume.Add(c.ResultByVolume);
            this._component_resultShare.Add(c.ResultShare);
            this._component_intensityQuintile.Add(c.IntensityQuintile);
            this._component_absoluteShareQuintile.Add(c.AbsoluteShareQuintile);

            // Accumulates class totals. Example: A=10, B=5, A=20 gives A=30 and B=5.
            if (!this._dic_resultByClass.ContainsKey(c.Class))
              this._dic_resultByClass.Add(c.Class, c.ResultAbsolute);
            else
              this._dic_resultByClass[c.Class] += c.ResultAbsolute;

            this._component_drawActivity.Add(true);

            List<string> ids = new List<string>();
            List<string> searchStrings = new List<string>();
            List<string> fullNames = new List<string>();
            List<string> materialNames = new List<string>();
            List<string> subTypes = new List<string>();
            List<string> areas = new List<string>();
            foreach (LCA.Material element in c.Elements)
            {
              LCAProfile resource = element.Resource;
              ids.Add(resource.Id);
              searchStrings.Add(resource.SearchString);
              fullNames.Add(resource.FullName);
              materialNames.Add(resource.FullName.Length > Component_VisualizeResults_GUI.MAXIMUM_MENU_ITEM_LENGTH ? resource.FullName.Substring(0, Component_VisualizeResults_GUI.MAXIMUM_MENU_ITEM_LENGTH) : resource.FullName);
              subTypes.Add(resource.SubType);
              areas.Add(resource.Area);
            }
            // Dictionary.Add throws if two constructions share an Id, so the Ids must be unique
            // within the input.
            this._element_ids.Add(c.Id, ids);
            this._element_searchStrings.Add(c.Id, searchStrings);
            this._element_FullNames.Add(c.Id, fullNames);
            this._element_MaterialNames.Add(c.Id, materialNames);
            this._element_SubTypes.Add(c.Id, subTypes);
            this._element_areas.Add(c.Id, areas);
          }
        }
        // Gives each component its class total, in component order; with the example above the
        // list is [30, 5, 30].
        for (int index = 0; index < this._lca_components.Count; ++index)
          this._component_resultbyclass.Add(this._dic_resultByClass[this._lca_components[index].Class]);

        // UpdateResults needs a non-empty list because it calls Min and Max.
        if (this._component_resultAbsolute.Count > 0)
          this.UpdateResults();

        this._update_component();
        
        // Outputs only the constructions whose draw flag is true.
        DA.SetDataList(0, this._lca_components_filtered);
      }
    }

    /// <summary>
    /// Linear remap of t from [min, max] to [minTarget, maxTarget]. Example: Map(25, 0, 100, 10,
    /// 50) = 10 + 25·40/100 = 20. The range must not be empty, since max − min is the divisor.
    /// </summary>
    private double Map(double t, double min, double max, double minTarget, double maxTarget)
    {
      return minTarget + (t - min) * (maxTarget - minTarget) / (max - min);
    }

    // update component for changes to class/material
    private void UpdateFilters()
    {
      // update draw activity
      for (int index = 0; index < this._lca_components.Count; ++index)
      {
        if (this._dropDown_class.Value != 0 && this._dropDown_material.Value == 0)
        {
          if (this._lca_components[index].Class == this._activeClassFilter)
            this._component_drawActivity[index] = true;
          else
            this._component_drawActivity[index] = false;
        }

        if (this._dropDown_class.Value == 0 && this._dropDown_material.Value != 0)
        {
          if (this._element_FullNames[this._lca_components[index].Id].Exists(s => s.Equals(this._activeMaterialFilter)))
            this._component_drawActivity[index] = true;
          else
            this._component_drawActivity[index] = false;
        }
        
        if (this._dropDown_class.Value != 0 && this._dropDown_material.Value != 0)
        {
          List<string> list = this._element_FullNames[this._lca_components[index].Id];
          if (this._lca_components[index].Class == this._activeClassFilter && list.Exists(s => s.Equals(this._activeMaterialFilter)))
            this._component_drawActivity[index] = true;
          else
            this._component_drawActivity[index] = false;
        }
        if (this._dropDown_class.Items.Count > 0 && this._dropDown_class.Value == 0 && this._dropDown_material.Value == 0)
          this._component_drawActivity[index] = true;
      }
    }

    /// <summary>
    /// Builds _displayTags for the active tag button; nothing changes when no tag is active. Most
    /// cases give one tag per construction in component order, but case 5 gives one tag per class.
    /// </summary>
    private void UpdateTags()
    {
      if (this._hasTags)
      {
        switch (this._activeTagIndex)
        {
          // One tag per construction from its shortened material names. Several materials become
          // numbered lines, e.g. "Item-01: Concrete" and "Item-02: Steel" on separate lines. A
          // single material is shown as is, and First throws if a construction has no elements.
          case 0:
            this._displayTags.Clear();
            foreach (KeyValuePair<Guid, List<string>> elementMaterialName in this._element_MaterialNames)
            {
              string str = "";
              if (elementMaterialName.Value.Count > 1)
                str = string.Join("\n", elementMaterialName.Value.Select((v, i) => string.Format("Item-{0:00}: {1}", i + 1, v)).ToArray());
              else
                str = elementMaterialName.Value.First();
              this._displayTags.Add(str);
            }
            break;
          case 1:
            this._displayTags = this._component_units;
            break;
          case 2:
            this._displayTags = this._component_classes.ToList();
            break;
          case 3:
            // Absolute results are rounded to whole numbers; the other numeric tags keep two
            // decimals, all formatted with the current culture.
            this._displayTags = this._component_resultAbsolute.Select(dbl => Math.Round(dbl, 0).ToString()).ToList();
            break;
          case 4:
            this._displayTags = this._component_resultByVolume.Select(dbl => Math.Round(dbl, 2).ToString()).ToList();
            break;
          case 5:
            // Class label on one line and its total in invariant exponent form on the next, e.g.
            // 12345.6 becomes "1.23e+004".
            this._displayTags = this._dic_resultByClass.Select(x => "Class " + x.Key + Environment.NewLine + x.Value.ToString("e2", CultureInfo.InvariantCulture)).ToList();
            break;
          case 6:
            this._displayTags = this._component_resultShare.Select(dbl => Math.Round(dbl, 2).ToString()).ToList();
            break;
          case 7:
            this._displayTags = this._component_intensityQuintile.Select(dbl => Math.Round(dbl, 2).ToString()).ToList();
            break;
          case 8:
            this._displayTags = this._component_absoluteShareQuintile.Select(dbl => Math.Round(dbl, 2).ToString()).ToList();
            break;
          case 9:
            this._displayTags = this._component_status;
            break;
          case 10:
            this._displayTags = this._component_comment;
            break;
        }
      }
      // Re-reads the slider so the drawn text height matches the menu even when the tags were
      // rebuilt from a solve.
      this._tagsDisplayScale = this._slider_tagsDisplayScale.Value;
    }

    /// <summary>
    /// Chooses which result list the colours follow and sets the gradient range from it. Example:
    /// [5, 20, 40] gives a range of 5 to 40. If all values are equal, e.g. [7, 7], the low bound
    /// becomes 0 so the range stays open and the values map to the top of the gradient.
    /// </summary>
    private void UpdateResults()
    {
      switch (this._activeColorSchemeIndex)
      {
        case 0:
          this._displayValues = this._component_resultAbsolute;
          break;
        case 1:
          this._displayValues = this._component_resultByVolume;
          break;
        case 2:
          this._displayValues = this._component_resultbyclass;
          break;
        case 3:
          this._displayValues = this._component_resultShare;
          break;
        case 4:
          this._displayValues = this._component_intensityQuintile;
          break;
        case 5:
          this._displayValues = this._component_absoluteShareQuintile;
          break;
      }
      this._lowBound = this._displayValues.Min() == this._displayValues.Max() ? 0.0 : this._displayValues.Min();
      this._highBound = this._displayValues.Max();
    }

    /// <summary>
    /// Computes one colour per display value and uses _col_inactive for filtered-out components;
    /// _component_drawActivity must have at least as many entries as _displayValues.
    /// </summary>
    private void UpdateDisplayColors()
    {
      this._display_colors.Clear();

      for (int index = 0; index < this._displayValues.Count; ++index)
      {
        double t = this._displayValues[index];
        // Quintile schemes (indices 4 and 5) are reversed, so quintile 1 maps to 5 and quintile 5
        // maps to 1.
        if (this._activeColorSchemeIndex > 3)
          t = 6.0 - t;

        if (t < this._lowBound)
          t = this._lowBound;

        if (t > this._highBound)
          t = this._highBound;

        // The sliders squeeze the result range into part of the gradient. Example: bounds 0 to 200
        // with sliders at 25 and 75 give 50 and 150; a result of 200 maps to 150 and then to 0.75
        // on the gradient, so only the middle half of the gradient is used.
        if (this._lowBoundScale != 0 || this._highBoundScale != 100.0)
        {
          double scaledLowBound = this.Map(this._lowBoundScale, 0.0, 100.0, this._lowBound, this._highBound);
          double scaledHighBound = this.Map(this._highBoundScale, 0.0, 100.0, this._lowBound, this._highBound);
          t = this.Map(t, this._lowBound, this._highBound, scaledLowBound, scaledHighBound);
        }

        double normalizedParameter = this.Map(t, this._lowBound, this._highBound, 0.0, 1.0);
        Color color = this._gradient.QueryColorAtNormalizedParameter(normalizedParameter);

        this._display_colors.Add(this._component_drawActivity[index] ? color : this._col_inactive);
      }

    }
    /// <summary>
    /// Rebuilds the output list from the draw flags, taking each construction at the same index.
    /// </summary>
    private void UpdateComponents()
    {
      this._lca_components_filtered.Clear();
      for (int index = 0; index < this._component_drawActivity.Count; ++index)
      {
        if (this._component_drawActivity[index])
          this._lca_components_filtered.Add(this._lca_components[index]);
      }
    }

    /// <summary>
    /// Marks the component as expired and requests a new solve, which reruns SolveInstance and
    /// rebuilds every cache.
    /// </summary>
    protected void setModelProps()
    {
      this.ExpireSolution(true);
    }

    // wires -> render w/o shading
    public override void DrawViewportWires(IGH_PreviewArgs args)
    {
      // Drawing happens only when there is one value per geometry, matching the guard in
      // _set_boundingbox. Wires are drawn for every component, including hidden ones in the
      // inactive colour.
      if (this._displayValues.Count == this._component_geometry.Count)
      {
        for (int index = 0; index < this._component_geometry.Count; ++index)
        {
          GeometryBase geometry = this._component_geometry[index];

          if (geometry != null)
          {
            Brep brep = geometry as Brep;
            if (brep != null)
            {
              args.Display.DrawBrepWires(brep, this._display_colors[index]);
            }
            else
            {
              Surface surface = geometry as Surface;
              if (surface != null)
              {
                args.Display.DrawBrepWires(surface.ToBrep(), this._display_colors[index]);
              }
              else
              {
                Mesh mesh = geometry as Mesh;
                if (mesh != null)
                  args.Display.DrawMeshWires(mesh, this._display_colors[index]);
              }
            }
          }
        }
        base.DrawViewportWires(args);
      }   
    }

    // meshes and tags-> render w/ shading
    public override void DrawViewportMeshes(IGH_PreviewArgs args)
    {      
      // Shades only components whose colour differs from the inactive colour, using a two-sided
      // material at 30% transparency.
      if (this._displayValues.Count == this._component_geometry.Count)
      {
        for (int index = 0; index < this._component_geometry.Count; ++index)
        {
          if (this._display_colors[index] != this._col_inactive)
          {
            Rhino.Display.DisplayMaterial material = new Rhino.Display.DisplayMaterial();
            material.Diffuse = this._display_colors[index];
            material.BackDiffuse = this._display_colors[index];
            material.IsTwoSided = true;
            material.Transparency = 0.3;
            material.BackTransparency = 0.3;

            GeometryBase geometry = this._component_geometry[index];

            if (geometry != null)
            {
              Brep brep = geometry as Brep;
              if (brep != null)
              {
                args.Display.DrawBrepShaded(brep, material);
              }
              else
              {
                Surface surface = geometry as Surface;
                if (surface != null)
                {
                  args.Display.DrawBrepShaded(surface.ToBrep(), material);
                }
                else
                {
                  Mesh mesh = geometry as Mesh;
                  if (mesh != null)
                  {
                    args.Display.DrawMeshShaded(mesh, material);
                  }
                }
              }
            }
          }
          
        }
      }

      // Tags are drawn on a trimmed working list; allTags holds the full list so it can be
      // restored after drawing.
      if (this._hasTags)
      {
        List<Point3d> points = new List<Point3d>();
        Dictionary<string, List<Point3d>> dictionary = new Dictionary<string, List<Point3d>>();
        List<string> allTags = this._displayTags.ToList();
        List<string> classTags = new List<string>();
        int removedTags = 0;
        for (int index = 0; index < this._component_geometry.Count; ++index)
        {
          if (!this._component_drawActivity[index])
          {
            if (this._activeTagIndex != 5)
            {
              // Removes the tag of a hidden component. Each removal shifts later tags down by one,
              // so removedTags corrects the index. Example: hiding 1 and 3 out of 5 removes index
              // 1, then index 3 − 1 = 2. Class tags (case 5) are filtered later by class instead.
              this._displayTags.RemoveAt(index - removedTags);
              ++removedTags;
          }
          }
          else
          {
            GeometryBase geometry = this._component_geometry[index];

            if (geometry != null)
            {
              Point3d point3d = Point3d.Unset;

              Brep brep = geometry as Brep;
              if (brep != null)
              {
                point3d = this.Centerpoint(brep);
              }
              else
              {
                Surface surface = geometry as Surface;
                if (surface != null)
                {
                  point3d = this.Centerpoint(surface.ToBrep());
                }
                else
                {
                  Mesh mesh = geometry as Mesh;
                  if (mesh != null)
                  {
                    point3d = this.Centerpoint(mesh);
                  }
                }
              }

              // For class tags the anchor points are grouped by class; for other tags one anchor
              // is added per visible component, in the same order as the trimmed tags.
              if (this._activeTagIndex == 5)
              {
                if (!dictionary.ContainsKey(this._component_classes[index]))
                  dictionary.Add(this._component_classes[index], new List<Point3d>());
                dictionary[this._component_classes[index]].Add(point3d);
              }
              else
              {
                points.Add(point3d);
              }
            }
          }
        }

        //processing for result by class
        if (this._activeTagIndex == 5)
        {
          // Chooses one anchor per class. The first class takes its first point. Each later class
          // takes the point whose nearest distance to the anchors already chosen is largest, which
          // spreads the labels out. Example: candidates at distances 2 and 8 from the chosen
          // anchors, so the one at 8 is taken.
          foreach (string className in dictionary.Keys)
          {

            if (points.Count == 0)
            {
              points.Add(dictionary[className][0]);
            }
            else
            {
              List<double> nearestDistances = new List<double>();

              for (int index = 0; index < dictionary[className].Count; ++index)
              {
                double nearestDistance = double.MaxValue;
                for (int index1 = 0; index1 < points.Count; ++index1)
                {
                  double distance = dictionary[className][index].DistanceTo(points[index1]);
                  if (distance < nearestDistance)
                    nearestDistance = distance;
                }
                nearestDistances.Add(nearestDistance);
              }

              Point3d point3d = dictionary[className][nearestDistances.IndexOf(nearestDistances.Max())];
              points.Add(point3d);
            }
          }
          // Keeps the tag of each class, in the order of _dic_resultByClass, only if that class
          // has a visible anchor.
          List<string> list = this._dic_resultByClass.Keys.ToList();

          for (int index = 0; index < this._dic_resultByClass.Count; ++index)
          {
            if (dictionary.ContainsKey(list[index]))
              classTags.Add(this._displayTags[index]);           
          }
          this._displayTags = classTags;
        }
        for (int index = 0; index < points.Count; ++index)
        {

          // Empty tags get no leader and no text.
          if (!(this._displayTags[index] == ""))
          {
            // Depth testing is switched off so labels draw over the geometry, and switched back on
            // after each tag.
            args.Display.EnableDepthTesting(false);

            Plane frustumNearPlane;
            args.Viewport.GetFrustumNearPlane(out frustumNearPlane); // get camera frustum near plane

            // translation vectors
            Vector3d v1 = Vector3d.Add(frustumNearPlane.XAxis, frustumNearPlane.YAxis);
            Vector3d v2 = frustumNearPlane.XAxis;
            v1 *= 0.4;
            v2 *= 0.2;

            Point3d p = Point3d.Add(points[index], v1);
            Point3d point3d2 = Point3d.Add(p, v2);
            //  lines
            // origing to text
            args.Display.DrawLine(new Line(points[index], p), Color.Black);
            // kink in line
            args.Display.DrawLine(new Line(p, point3d2), Color.Black);

            // point on top of mesh
            args.Display.DrawPoint(points[index], Rhino.Display.PointStyle.RoundSimple, 2, Color.Black);

            // where the text stars
            frustumNearPlane.Origin = point3d2;            
            // Text is placed on the near plane moved to the end of the leader, with its height
            // from the scale slider.
            args.Display.Draw3dText(this._displayTags[index], Color.Black, frustumNearPlane, this._tagsDisplayScale, "Arial", false, false, TextHorizontalAlignment.Left, TextVerticalAlignment.Middle);

            args.Display.EnableDepthTesting(true);
          }
        }
        // Restores the full tag list so the next redraw starts from the same state.
        this._displayTags = allTags;
      }

      base.DrawViewportMeshes(args);    
    }

    /// <summary>
    /// Averages the vertex locations by adding each one divided by the count. A brep with no
    /// vertices returns the origin.
    /// </summary>
    public Point3d Centerpoint(Brep brep)
    {
      Point3d point3d = new Point3d(0.0, 0.0, 0.0);
      for (int index = 0; index < brep.Vertices.Count; ++index)
        point3d += brep.Vertices[index].Location / brep.Vertices.Count;
      return point3d;
    }

    /// <summary>
    /// Same vertex average as the brep overload, from single-precision mesh vertices converted to
    /// Point3d.
    /// </summary>
    public Point3d Centerpoint(Mesh mesh)
    {
      Point3d point3d = new Point3d(0.0, 0.0, 0.0);

      foreach (Point3f vertex in mesh.Vertices)
        point3d += new Point3d(vertex.X, vertex.Y, vertex.Z) / mesh.Vertices.Count;

      return point3d;
    }

    /// <summary>
    /// Adds each geometry to the document with its current display colour as the object colour,
    /// hidden components included in the inactive colour. The attributes passed in are replaced by
    /// fresh ones for each object. An id is appended for every non-null geometry.
    /// </summary>
    public override void BakeGeometry(Rhino.RhinoDoc doc, ObjectAttributes attr, List<Guid> obj_ids)
    {
      for (int index = 0; index < this._component_geometry.Count; ++index)
      {
        attr = new ObjectAttributes();
        attr.ColorSource = ObjectColorSource.ColorFromObject;
        attr.ObjectColor = this._display_colors[index];

        Guid id = new Guid();

        GeometryBase geometry = this._component_geometry[index];

        if (geometry != null)
        {
          Brep brep = geometry as Brep;
          if (brep != null)
          {
            id = doc.Objects.AddBrep(brep, attr);
          }
          else
          {
            Surface surface = geometry as Surface;
            if (surface != null)
            {
              id = doc.Objects.AddBrep(surface.ToBrep(), attr);
            }
            else
            {
              Mesh mesh = geometry as Mesh;
              if (mesh != null)
              {
                id = doc.Objects.AddMesh(mesh, attr);
              }
            }
          }
          
          obj_ids.Add(id);
        }
      }
    }

   
    protected override Bitmap Icon => SeltaDex.Properties.Resources.VisualizeResults;

    /// <summary>
    /// A fixed id by which Grasshopper finds this component in saved definitions.
    /// </summary>
    public override Guid ComponentGuid => new Guid("ff98aa3c-7d48-43ef-a826-e3dfdc91c623");

    /// <summary>
    /// Places the component in the third exposure group of its toolbar panel.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.tertiary;

    /// <summary>
    /// Builds the help page from the component name and description, linking to the help address
    /// held by Server.
    /// </summary>
    protected override string HtmlHelp_Source()
    {
      return new GH_HtmlFormatter(this)
      {
        Title = this.Name,
        Description = "<p>" + this.Description + "<br><br><br><b>More information in Customer Support Center:</b></p>",
        WebPageURI = SeltaDex.Utilities.Server.HelpURL
      }.HtmlFormat();
    }
  }
}
