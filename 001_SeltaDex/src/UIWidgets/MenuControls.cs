/*
 * Supplies the controls that sit in the menus under a component: static text, a check box, a
 * slider, radio buttons with a group that limits how many are on, and panels that stack controls.
 * Each control draws itself on its own pass and tells the caller, through its return value,
 * whether it used a click. The check box, the slider and the group raise ValueChanged after a
 * click changes them. A panel lays its controls out top to bottom and passes render, click, write
 * and read to them in order. The extendable menu adds a title row above and rows for input plugs
 * below, and shows only the title while collapsed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using GH_IO.Serialization;

namespace SeltaDex.UIWidgets
{
    public class MenuStaticText : MenuControl
    {
        public string Text { get; set; }

        public override void Render(WidgetRenderArgs args)
        {
            // Drawn on the Object pass only. It inherits the click method that returns false, so
            // it never uses a click.
            if (args.Channel == WidgetChannel.Object)
            {
                DrawText(args.Canvas.Graphics, Text, CanvasBounds);
            }
        }
    }

    public class MenuCheckBox : MenuControl
    {
        private readonly string _text;

        public MenuCheckBox(int index, string id, string tag)
        {
            _text = tag;
        }

        public bool Active { get; set; }

        public override void Render(WidgetRenderArgs args)
        {
            if (args.Channel != WidgetChannel.Object)
            {
                return;
            }
            Graphics graphics = args.Canvas.Graphics;
            // A 12-pixel box 4 below the top sits centred in a 20-high row. The label starts 4
            // past the box, at X + 18, and its width of Width - 18 ends it at the right edge.
            RectangleF box = new RectangleF(CanvasPivot.X + 2f, CanvasPivot.Y + 4f, 12f, 12f);
            graphics.FillRectangle(Active ? Brushes.Black : Brushes.White, box);
            graphics.DrawRectangle(Pens.Black, Convert(box));
            DrawText(graphics, _text, new RectangleF(box.Right + 4f, CanvasPivot.Y, Width - box.Width - 6f, Height));
        }

        public override bool RespondToMouseDown(PointF point)
        {
            // A click anywhere in the row, on the box or on the label, toggles the state.
            if (!CanvasBounds.Contains(point))
            {
                return false;
            }
            Active = !Active;
            OnValueChanged();
            return true;
        }

        public override void Write(GH_IWriter writer)
        {
            writer.SetBoolean("Active", Active);
        }

        public override void Read(GH_IReader reader)
        {
            // A missing key keeps the current state, so a file that lacks it leaves the default in
            // place.
            if (reader.ItemExists("Active"))
            {
                Active = reader.GetBoolean("Active");
            }
        }
    }

    public class MenuSlider : MenuControl
    {
        private readonly double _min;
        private readonly double _max;
        private readonly int _decimals;

        public MenuSlider(int index, string id, double min, double max, double value, int decimals)
        {
            _min = min;
            _max = max;
            _decimals = decimals;
            Value = value;
        }

        public double Value { get; private set; }

        public override void Render(WidgetRenderArgs args)
        {
            if (args.Channel != WidgetChannel.Object)
            {
                return;
            }
            Graphics graphics = args.Canvas.Graphics;
            // Maps Value onto the track in a straight line: with min 0, max 10, Value 5 and Width
            // 100, the handle sits 50 past the left edge.
            float x = CanvasPivot.X + (float)((Value - _min) / (_max - _min)) * Width;
            graphics.DrawLine(Pens.Black, CanvasPivot.X, CanvasPivot.Y + Height / 2f, CanvasPivot.X + Width, CanvasPivot.Y + Height / 2f);
            graphics.FillRectangle(Brushes.DimGray, x - 3f, CanvasPivot.Y + 3f, 6f, Height - 6f);
            // The value is printed with _decimals decimal places across the whole row, on top of
            // the track.
            DrawText(graphics, Value.ToString("F" + _decimals), CanvasBounds);
        }

        // A click sets the value at the point of the track.
        public override bool RespondToMouseDown(PointF point)
        {
            if (!CanvasBounds.Contains(point))
            {
                return false;
            }
            // Inverts the handle mapping and rounds to _decimals: a click 25 into a 100-wide track
            // with min 0, max 10 and one decimal gives 2.5. Math.Round sends a midpoint to the
            // even neighbour.
            Value = Math.Round(_min + (point.X - CanvasPivot.X) / Width * (_max - _min), _decimals);
            OnValueChanged();
            return true;
        }

        public override void Write(GH_IWriter writer)
        {
            writer.SetDouble("Value", Value);
        }

        public override void Read(GH_IReader reader)
        {
            // The stored value is taken as it stands, with no rounding and no range check.
            if (reader.ItemExists("Value"))
            {
                Value = reader.GetDouble("Value");
            }
        }
    }

    public class MenuRadioButton : MenuControl
    {
        public enum Alignment
        {
            Horizontal
        }

        private readonly string _text;

        public MenuRadioButton(int index, string id, string text, Alignment alignment)
        {
            _text = text;
        }

        public bool Active { get; set; }

        public override void Render(WidgetRenderArgs args)
        {
            if (args.Channel != WidgetChannel.Object)
            {
                return;
            }
            Graphics graphics = args.Canvas.Graphics;
            // Same layout as the check box, with a circle in place of the square. The button has
            // no click handling of its own; its group or a direct set of Active changes it.
            RectangleF circle = new RectangleF(CanvasPivot.X + 2f, CanvasPivot.Y + 4f, 12f, 12f);
            graphics.FillEllipse(Active ? Brushes.Black : Brushes.White, circle);
            graphics.DrawEllipse(Pens.Black, circle);
            DrawText(graphics, _text, new RectangleF(circle.Right + 4f, CanvasPivot.Y, Width - circle.Width - 6f, Height));
        }
    }

    public class MenuRadioButtonGroup : MenuControl
    {
        public enum LayoutDirection
        {
            Vertical
        }

        private readonly List<MenuRadioButton> _buttons = new List<MenuRadioButton>();

        public MenuRadioButtonGroup(int index, string id)
        {
        }

        public LayoutDirection Direction { get; set; }

        /// <summary>
        /// By default MaxActive is 1 and MinActive is 0: at most one button is on, and the last one
        /// may be switched off.
        /// </summary>
        public int MaxActive { get; set; } = 1;

        public int MinActive { get; set; }

        public void AddButton(MenuRadioButton button)
        {
            _buttons.Add(button);
        }

        public List<bool> GetPattern()
        {
            return _buttons.Select(x => x.Active).ToList();
        }

        public List<int> GetActiveInt()
        {
            // Indices of the active buttons, in ascending order.
            return Enumerable.Range(0, _buttons.Count).Where(i => _buttons[i].Active).ToList();
        }

        public override void Layout(PointF pivot, float width)
        {
            base.Layout(pivot, width);
            for (int i = 0; i < _buttons.Count; i++)
            {
                // Each button takes one full-width row, so the group's height is RowHeight times
                // the number of buttons.
                _buttons[i].Layout(new PointF(pivot.X, pivot.Y + i * RowHeight), width);
            }
            Height = _buttons.Count * RowHeight;
        }

        public override void Render(WidgetRenderArgs args)
        {
            _buttons.ForEach(x => x.Render(args));
        }

        // A click on an inactive button activates it (the first others give way above MaxActive);
        // a click on an active one deactivates it while more than MinActive stay active.
        public override bool RespondToMouseDown(PointF point)
        {
            // The first button whose bounds hold the point takes the click. Each button has its
            // own row, so the bounds don't overlap.
            MenuRadioButton button = _buttons.FirstOrDefault(x => x.CanvasBounds.Contains(point));
            if (button == null)
            {
                return false;
            }
            if (!button.Active)
            {
                button.Active = true;
                // Switches off the earliest other active buttons until at most MaxActive stay on.
                // With MaxActive 1, B on and a click on A, two are on, so one other button, B, is
                // switched off.
                foreach (MenuRadioButton other in _buttons.Where(x => x.Active && x != button).Take(Math.Max(0, GetActiveInt().Count - MaxActive)).ToList())
                {
                    other.Active = false;
                }
            }
            else if (GetActiveInt().Count > MinActive)
            {
                // Reached only while more than MinActive are on. With MinActive 1, a click on the
                // only active button falls to the else branch and leaves it on.
                button.Active = false;
            }
            else
            {
                // The click counts as used, so no other control gets it, but nothing changed and
                // no event is raised.
                return true;
            }
            OnValueChanged();
            return true;
        }

        public override void Write(GH_IWriter writer)
        {
            for (int i = 0; i < _buttons.Count; i++)
            {
                // Writes one indexed "Active" item per button, by position.
                writer.SetBoolean("Active", i, _buttons[i].Active);
            }
        }

        public override void Read(GH_IReader reader)
        {
            for (int i = 0; i < _buttons.Count; i++)
            {
                // An index with no stored item leaves that button as it is.
                if (reader.ItemExists("Active", i))
                {
                    _buttons[i].Active = reader.GetBoolean("Active", i);
                }
            }
        }
    }

    /// <summary>
    /// Controls stacked one under the other.
    /// </summary>
    public class MenuPanel : MenuControl
    {
        protected readonly List<MenuControl> _controls = new List<MenuControl>();

        public MenuPanel(int index, string id)
        {
        }

        public void AddControl(MenuControl control)
        {
            _controls.Add(control);
        }

        public override void Layout(PointF pivot, float width)
        {
            base.Layout(pivot, width);
            float y = pivot.Y;
            foreach (MenuControl control in _controls)
            {
                // Controls are inset 4 on each side and stacked with no gap. A panel with no
                // controls is 0 high.
                control.Layout(new PointF(pivot.X + 4f, y), width - 8f);
                y += control.Height;
            }
            Height = y - pivot.Y;
        }

        public override void Render(WidgetRenderArgs args)
        {
            _controls.ForEach(x => x.Render(args));
        }

        // Every control may answer: an open drop-down window reaches over the controls below it.
        public override bool RespondToMouseDown(PointF point)
        {
            // Any stops at the first control that uses the click, so controls earlier in the list
            // get it first.
            return _controls.Any(x => x.RespondToMouseDown(point));
        }

        public override void Write(GH_IWriter writer)
        {
            for (int i = 0; i < _controls.Count; i++)
            {
                // Each control gets its own "Control" chunk by position. Read looks them up by the
                // same index and skips any chunk that is missing.
                _controls[i].Write(writer.CreateChunk("Control", i));
            }
        }

        public override void Read(GH_IReader reader)
        {
            for (int i = 0; i < _controls.Count; i++)
            {
                GH_IReader chunk = reader.FindChunk("Control", i);
                if (chunk != null)
                {
                    _controls[i].Read(chunk);
                }
            }
        }
    }

    /// <summary>
    /// A titled menu under the component: its controls, then the input plugs registered to it.
    /// </summary>
    public class GH_ExtendableMenu : MenuPanel
    {
        /// <summary>
        /// False until Expand is called. A collapsed menu is a single title row, and its controls
        /// are not laid out, drawn or clickable.
        /// </summary>
        private bool _expanded;

        public GH_ExtendableMenu(int index, string id) : base(index, id)
        {
        }

        public List<ExtendedPlug> Inputs { get; } = new List<ExtendedPlug>();

        public void Expand()
        {
            _expanded = true;
        }

        public void RegisterInputPlug(ExtendedPlug plug)
        {
            // The plug is only listed in the menu's rows; this adds nothing to the component's
            // params.
            Inputs.Add(plug);
        }

        public override void Layout(PointF pivot, float width)
        {
            CanvasPivot = pivot;
            Width = width;
            Height = RowHeight;
            if (_expanded)
            {
                // The panel lays the controls out one row down, under the title, and sets Height
                // to their total; the pivot is then moved back to the title row.
                base.Layout(new PointF(pivot.X, pivot.Y + RowHeight), width);
                CanvasPivot = pivot;
                // Adds the title row and one row per input: two 20-high controls and one input
                // give 40 + 20 × 2 = 80.
                Height += RowHeight * (1 + Inputs.Count);
            }
        }

        public override void Render(WidgetRenderArgs args)
        {
            if (args.Channel == WidgetChannel.Background)
            {
                Graphics graphics = args.Canvas.Graphics;
                graphics.FillRectangle(Brushes.Gainsboro, CanvasBounds);
                graphics.DrawRectangle(Pens.Black, Convert(CanvasBounds));
                graphics.FillRectangle(Brushes.DimGray, CanvasPivot.X, CanvasPivot.Y, Width, RowHeight);
                DrawText(graphics, Name, new RectangleF(CanvasPivot.X + 2f, CanvasPivot.Y, Width - 4f, RowHeight), Brushes.White);
                for (int i = 0; _expanded && i < Inputs.Count; i++)
                {
                    // Inputs fill the bottom rows: input i sits (Inputs.Count - i) rows above the
                    // bottom edge, so the last input takes the bottom row.
                    DrawText(graphics, "> " + Inputs[i].Parameter.Name, new RectangleF(CanvasPivot.X + 4f, CanvasPivot.Y + Height - (Inputs.Count - i) * RowHeight, Width - 8f, RowHeight));
                }
            }
            if (_expanded)
            {
                // Controls render on every pass, so an open drop-down window inside the menu still
                // gets the Overlay pass.
                base.Render(args);
            }
        }

        public override bool RespondToMouseDown(PointF point)
        {
            // A collapsed menu uses no click, so the click goes on to the next menu or to the
            // component.
            return _expanded && base.RespondToMouseDown(point);
        }
    }
}
