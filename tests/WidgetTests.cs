/*
 * Works the switching components through clicks on a rendered canvas and checks what follows. The
 * checks cover the active unit, its input names and output units, a drop-down's Value, LastValidId
 * and ValueChanged count, and what survives a save and reopen. Canvas adds, solves and renders one
 * component so its menus have canvas bounds before any click. Output reads the first item of the
 * first output as the requested type.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino.Geometry;
using SeltaDex.GUI;
using SeltaDex.HelperLibraries;
using SeltaDex.LCA;
using SeltaDex.UIWidgets;
using SeltaDex.Utilities;
using Xunit;

namespace SeltaDex.Tests
{
    /// <summary>
    /// The switcher components and their menus (SeltaDex.UIWidgets) as the user works them: clicks on the stand-in canvas.
    /// Layout: the menus lie under the component, each a 20 px title row over its controls (20 px rows);
    /// with several units the unit menu, a row per unit, comes right above the active unit's own menus.
    /// </summary>
    public class WidgetTests
    {
        /// <summary>
        /// A 5 by 2 rectangle of area 10, which the unit test turns into square feet.
        /// </summary>
        private static readonly Surface plate = new Surface(new[] { new Point3d(0, 0, 0), new Point3d(5, 0, 0), new Point3d(5, 2, 0), new Point3d(0, 2, 0) });

        public WidgetTests()
        {
            PluginHost.Load();
        }

        private static GH_Canvas Canvas(GH_Component component, out GH_Document doc)
        {
            doc = new GH_Document();
            doc.AddObject(component);
            GH_Canvas canvas = new GH_Canvas(800, 600) { Document = doc };
            doc.NewSolution(true);
            // Rendering lays out the menus whose CanvasBounds the tests click against.
            canvas.Render();
            return canvas;
        }

        private static T Output<T>(GH_Component component) where T : class
        {
            // FirstOrDefault with ?. and as gives null rather than throwing when the output is
            // empty or holds another type.
            return ((GH_SeltaDex)component.Params.Output[0].VolatileData.AllData(true).FirstOrDefault())?.Value as T;
        }

        [Fact]
        public void Clicking_a_unit_swaps_its_params_in_and_solves_again()
        {
            Component_DefineMaterialSwitcher_GUI define = new Component_DefineMaterialSwitcher_GUI();
            // A profile whose only allowed unit is m2, so the material is measured by area.
            define.Params.Input[0].SetPersistentData(ResourceCollection.Resources.First(p => p.AllowedUnits.SequenceEqual(new[] { "m2" })));
            define.Params.Input[1].SetPersistentData(plate);
            GH_Canvas canvas = Canvas(define, out GH_Document doc);

            Assert.Equal("SI", define.ActiveUnit.Name);
            Assert.Equal(new[] { "LCA Profile", "Geometry", "Thickness [mm]", "Set Quantity" }, define.Params.Input.Select(p => p.Name));
            Assert.Equal("m2", Output<Material>(define).Units);

            // "Imperial", the second row of the unit menu
            RectangleF unitMenus = define.ActiveUnit.Menus[0].CanvasBounds;
            // Y-10 is just above the first active menu: the middle of the unit menu's last row,
            // Imperial. The canvas reports the click as handled.
            Assert.Equal(GH_ObjectResponse.Handled, canvas.MouseDown(new PointF(unitMenus.X + 20, unitMenus.Y - 10)));

            Assert.Equal("Imperial", define.ActiveUnit.Name);
            Assert.Equal(new[] { "LCA Profile", "Geometry", "Thickness [in]", "Set Quantity" }, define.Params.Input.Select(p => p.Name));
            Material material = Output<Material>(define);
            Assert.Equal("sq ft", material.Units);
            // 10 m2 times 10.7639 sq ft per m2 gives 107.639, checked to six decimals.
            Assert.Equal(10 * 10.7639, material.Quantity, 6);
        }

        [Fact]
        public void A_click_on_a_dropdown_entry_selects_it_and_raises_ValueChanged_setting_Value_does_not()
        {
            Component_SelectLCAProfile_GUI select = new Component_SelectLCAProfile_GUI();
            GH_Canvas canvas = Canvas(select, out GH_Document doc);
            MenuDropDown profiles = (MenuDropDown)typeof(Component_SelectLCAProfile_GUI).GetField("_lcaDrop0", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(select);
            int changes = 0;
            profiles.ValueChanged += (sender, e) => changes++;
            string[] all = Component_LCAProfile.FilterResources("ALL", "ALL", "ALL", "ALL", "ALL").Select(p => p.Id).ToArray();
            Assert.Equal(all[0], Output<LCAProfile>(select).Id);

            // the profile drop-down, under the menu's title and its label; its window opens under it
            RectangleF menu = select.ActiveUnit.Menus[0].CanvasBounds;
            // Opening the window alone changes no value, so no event is raised yet.
            canvas.MouseDown(new PointF(menu.X + 20, menu.Y + 50));
            Assert.Equal(0, changes);
            canvas.MouseDown(new PointF(menu.X + 20, menu.Y + 60 + 2 * 20 + 10));

            Assert.Equal(1, changes);
            // Value is the entry index, 2, and LastValidId is the id at that index in the
            // unfiltered list.
            Assert.Equal(2, profiles.Value);
            Assert.Equal(all[2], profiles.LastValidId);
            Assert.Equal(all[2], Output<LCAProfile>(select).Id);

            // Setting Value in code moves LastValidId to all[4] but leaves the event count at 1.
            profiles.Value = 4;
            Assert.Equal(1, changes);
            Assert.Equal(all[4], profiles.LastValidId);
        }

        [Fact]
        public void A_component_written_and_read_back_keeps_its_unit_and_its_dropdown_choice()
        {
            Component_DefineMaterialSwitcher_GUI define = new Component_DefineMaterialSwitcher_GUI();
            define.SwitchUnit("Imperial");
            // A mass profile allowing kg and ton; under Imperial they show as lbs and US ton.
            define.Params.Input[0].SetPersistentData(ResourceCollection.Resources.First(p => p.AllowedUnits.SequenceEqual(new[] { "kg", "ton" })));
            define.Params.Input[3].SetPersistentData(5.0);
            GH_Canvas canvas = Canvas(define, out GH_Document doc);
            Assert.Equal("lbs", Output<Material>(define).Units);

            // the units drop-down, then its second entry
            RectangleF menu = define.ActiveUnit.Menus[0].CanvasBounds;
            canvas.MouseDown(new PointF(menu.X + 20, menu.Y + 30));
            // Y+30 opens the units drop-down; Y+70 is the middle of its second entry.
            canvas.MouseDown(new PointF(menu.X + 20, menu.Y + 40 + 20 + 10));
            Assert.Equal("US ton", Output<Material>(define).Units);

            string path = Path.Combine(Path.GetTempPath(), "widgets_" + Guid.NewGuid() + ".ghx");
            doc.SaveAs(path);
            GH_Document reopened = GH_Document.Open(path);
            File.Delete(path);
            reopened.NewSolution(true);

            Component_DefineMaterialSwitcher_GUI read = reopened.Objects.OfType<Component_DefineMaterialSwitcher_GUI>().Single();
            Assert.Equal("Imperial", read.ActiveUnit.Name);
            Assert.Equal("Thickness [in]", read.Params.Input[2].Name);
            Material material = Output<Material>(read);
            Assert.Equal("US ton", material.Units);
            // The 5.0 given to the Set Quantity input survives the file and comes out as the
            // quantity unchanged.
            Assert.Equal(5, material.Quantity);
        }
    }
}
