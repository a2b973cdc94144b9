/*
 * Extends a component's box downward with menus: Layout stacks each menu under the box at a shared
 * width and grows Bounds to cover them, Render draws every menu on each canvas pass, and a
 * mouse-down goes to the menus before the component. The switcher variant puts a unit menu in
 * front of the active unit's menus. That menu is built once, brought in line with the active unit
 * each time the menus are read, and switches the owner's unit on a click.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;

namespace SeltaDex.UIWidgets
{
    /// <summary>
    /// Lays the menus of the active unit out under the component, renders them and passes a mouse click to the control under the pointer.
    /// </summary>
    public class GH_ExtendableComponentAttributes : GH_ComponentAttributes
    {
        public GH_ExtendableComponentAttributes(GH_SwitcherComponent owner) : base(owner)
        {
        }

        public float MinWidth { get; set; }

        /// <summary>
        /// Empty when no unit is active, so the layout, render and click loops still run but do
        /// nothing.
        /// </summary>
        protected virtual IEnumerable<GH_ExtendableMenu> Menus => ((GH_SwitcherComponent)Owner).ActiveUnit?.Menus ?? Enumerable.Empty<GH_ExtendableMenu>();

        protected override void Layout()
        {
            base.Layout();
            RectangleF box = Bounds;
            // Menus may widen the component but never narrow it: with a box 120 wide and MinWidth
            // 150, the menus and the new bounds are 150 wide.
            float width = Math.Max(box.Width, MinWidth);
            float y = box.Bottom;
            foreach (GH_ExtendableMenu menu in Menus)
            {
                menu.Layout(new PointF(box.X, y), width);
                y += menu.Height;
            }
            // Bounds now reaches the bottom of the last menu: a box at Y 100 and 60 high, with
            // menus 80 and 20 high, gets a height of 160.
            Bounds = new RectangleF(box.X, box.Y, width, y - box.Y);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            // The Objects pass draws every menu's background before any control, so no background
            // covers a control of another menu. The Overlay pass draws open drop-down windows over
            // everything, and the other passes draw no widget.
            foreach (WidgetChannel widgetChannel in channel == GH_CanvasChannel.Objects ? new[] { WidgetChannel.Background, WidgetChannel.Object } : channel == GH_CanvasChannel.Overlay ? new[] { WidgetChannel.Overlay } : new WidgetChannel[0])
            {
                WidgetRenderArgs args = new WidgetRenderArgs(canvas, widgetChannel);
                foreach (GH_ExtendableMenu menu in Menus)
                {
                    menu.Render(args);
                }
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // ToList reads the menus once, and Any stops at the first menu that uses the click.
            // Only when no menu uses it does the component handle it.
            if (Menus.ToList().Any(x => x.RespondToMouseDown(e.CanvasLocation)))
            {
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseDown(sender, e);
        }
    }

    /// <summary>
    /// With several units, a menu titled UnitMenuName comes first: a click on a unit makes it active.
    /// </summary>
    public class GH_SwitcherComponentAttributes : GH_ExtendableComponentAttributes
    {
        private GH_ExtendableMenu _unitMenu;
        private readonly List<MenuRadioButton> _unitButtons = new List<MenuRadioButton>();

        public GH_SwitcherComponentAttributes(GH_SwitcherComponent owner) : base(owner)
        {
        }

        protected override IEnumerable<GH_ExtendableMenu> Menus
        {
            get
            {
                GH_SwitcherComponent owner = (GH_SwitcherComponent)Owner;
                // With fewer than two units there is nothing to choose, so no unit menu appears.
                if (owner.EvalUnits.Units.Count < 2)
                {
                    return base.Menus;
                }
                // Built once, with one button per unit in list order, so button i stands for
                // Units[i] while the unit list stays unchanged.
                if (_unitMenu == null)
                {
                    _unitMenu = new GH_ExtendableMenu(0, "units") { Name = owner.UnitMenuName };
                    _unitMenu.Expand();
                    // MinActive 1 together with the group's default MaxActive 1 keeps one button
                    // active once one is on, so the handler's GetActiveInt()[0] has an entry to
                    // read.
                    MenuRadioButtonGroup group = new MenuRadioButtonGroup(0, "units") { MinActive = 1 };
                    foreach (EvaluationUnit unit in owner.EvalUnits.Units)
                    {
                        MenuRadioButton button = new MenuRadioButton(_unitButtons.Count, unit.Name, unit.DisplayName, MenuRadioButton.Alignment.Horizontal);
                        _unitButtons.Add(button);
                        group.AddButton(button);
                    }
                    group.ValueChanged += (sender, e) => owner.SwitchUnit(owner.EvalUnits.Units[group.GetActiveInt()[0]].Name);
                    _unitMenu.AddControl(group);
                }
                // Runs on every read of Menus, so the buttons follow ActiveUnit even when it
                // changes without a click, as in Read.
                for (int i = 0; i < _unitButtons.Count; i++)
                {
                    _unitButtons[i].Active = owner.EvalUnits.Units[i] == owner.ActiveUnit;
                }
                return new[] { _unitMenu }.Concat(base.Menus);
            }
        }
    }
}
