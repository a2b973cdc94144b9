/*
 * Builds a drop-down selector from two widgets: the closed box, which shows the selected entry,
 * and a window opened under it that lists a scrollable run of entries. While the window is open,
 * the box sends clicks to it and draws it on the Overlay pass. A click on a row calls SelectEntry,
 * which closes the window, stores the choice and raises ValueChanged. The window tracks its own
 * first visible row and row count, and its scroll bar reads both to size the thumb. The selected
 * index and the last selected name and id are saved with the component.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using GH_IO.Serialization;

namespace SeltaDex.UIWidgets
{
    /// <summary>
    /// A drop-down list: a click opens its window, a click on an entry of the window selects it.
    /// </summary>
    public class MenuDropDown : MenuControl
    {
        public class Entry
        {
            /// <summary>
            /// name is what LastValidText keeps, content is the text drawn in the box and in the
            /// rows, and id is what LastValidId keeps.
            /// </summary>
            public string name;
            public string content;
            public string id;
        }

        protected List<Entry> _items = new List<Entry>();
        protected int current_value;
        protected bool expanded;
        protected string _emptyText;

        public MenuDropDown(int index, string id, string tag)
        {
            _emptyText = tag;
            Window = new MenuDropDownWindow(this);
        }

        public MenuDropDownWindow Window { get; set; }

        public List<Entry> Items => _items;

        public bool Empty => _items.Count == 0;

        public int VisibleItemCount { get; set; } = 10;

        /// <summary>Name of the entry last selected; kept through Clear and written with the component.</summary>
        public string LastValidText { get; private set; } = "";

        public string LastValidId { get; private set; } = "";

        /// <summary>The selected index; an index outside the items selects the first. Setting it raises no event.</summary>
        public int Value
        {
            get { return current_value; }
            set
            {
                // An index below 0 or past the end selects 0: with three items, 5 gives 0. An
                // empty list also gives 0 but leaves the last valid name and id unchanged.
                current_value = value < 0 || value >= _items.Count ? 0 : value;
                if (!Empty)
                {
                    LastValidText = _items[current_value].name;
                    LastValidId = _items[current_value].id;
                }
            }
        }

        public void AddItem(string name, string content, string id = "")
        {
            _items.Add(new Entry { name = name, content = content, id = id });
        }

        public void Clear()
        {
            _items.Clear();
            // The last valid name and id are kept through the clear.
            current_value = 0;
            expanded = false;
        }

        // Called by the window when the user clicks an entry.
        public void SelectEntry(int index)
        {
            // The window is closed before Value changes and the event fires, so a handler sees the
            // new value with the window shut.
            expanded = false;
            Value = index;
            OnValueChanged();
        }

        public override void Render(WidgetRenderArgs args)
        {
            // While open, the Overlay pass draws the window over the other controls. The closed
            // box is still drawn on every Object pass.
            if (args.Channel == WidgetChannel.Overlay && expanded)
            {
                Window.Render(args);
            }
            else if (args.Channel == WidgetChannel.Object)
            {
                Graphics graphics = args.Canvas.Graphics;
                graphics.FillRectangle(Empty ? Brushes.Silver : Brushes.White, CanvasBounds);
                graphics.DrawRectangle(Pens.Black, Convert(CanvasBounds));
                // The text leaves room for the 10-wide arrow box at the right edge. An empty list
                // shows a grey box with the empty text.
                DrawText(graphics, Empty ? _emptyText : _items[current_value].content, new RectangleF(CanvasPivot.X + 2f, CanvasPivot.Y, Width - 14f, Height));
                graphics.DrawRectangle(Pens.Black, CanvasPivot.X + Width - 10f, CanvasPivot.Y, 10f, Height);
            }
        }

        // An open window takes the click first; a click elsewhere closes it.
        public override bool RespondToMouseDown(PointF point)
        {
            if (expanded)
            {
                // Closed first, so a click anywhere closes an open window unless it lands in the
                // window.
                expanded = false;
                if (Window.CanvasBounds.Contains(point))
                {
                    // Set open again before the window handles the click, so a row click, which
                    // calls SelectEntry, can close it. Scrolling or growing the window leaves it
                    // open.
                    expanded = true;
                    Window.RespondToMouseDown(point);
                    return true;
                }
                // Outside the window, the click counts as used only on the box itself, where it
                // just closes the window. Anywhere else it goes on to other controls.
                return CanvasBounds.Contains(point);
            }
            // An empty list never opens.
            if (!CanvasBounds.Contains(point) || Empty)
            {
                return false;
            }
            Window.Open();
            expanded = true;
            return true;
        }

        public override void Write(GH_IWriter writer)
        {
            writer.SetInt32("Value", current_value);
            writer.SetString("LastValidText", LastValidText);
            writer.SetString("LastValidId", LastValidId);
        }

        public override void Read(GH_IReader reader)
        {
            if (!reader.ItemExists("LastValidText"))
            {
                return;
            }
            // Sets the field directly rather than through Value, so the saved name and id are kept
            // even when the index no longer fits the items. A saved index at or past the item
            // count becomes 0.
            LastValidText = reader.GetString("LastValidText");
            LastValidId = reader.GetString("LastValidId");
            int value = reader.GetInt32("Value");
            current_value = value < _items.Count ? value : 0;
        }

        /// <summary>
        /// The open list under the drop-down: VisibleItemCount rows of 20 from _tempStart, a scroll bar at the right
        /// and a box under it that shows more rows.
        /// </summary>
        public class MenuDropDownWindow : GH_Attr_Widget
        {
            protected MenuDropDown _dropMenu;
            protected Rectangle _contentBox;
            protected Rectangle _resizeBox;
            protected int _tempStart;
            protected int _maxLen;
            protected int _tempActive = -1;
            protected MenuScrollBar _scrollBar;

            public MenuDropDownWindow(MenuDropDown parent)
            {
                _dropMenu = parent;
                _scrollBar = new MenuScrollBar(this);
            }

            public PointF Transform => CanvasPivot;

            public void Open()
            {
                // Shows up to VisibleItemCount rows and starts the list so the selected row is
                // visible. With 25 items, 10 rows and Value 20, the start is min(20, 15) = 15, so
                // entries 15 to 24 are shown.
                _maxLen = Math.Min(_dropMenu.VisibleItemCount, _dropMenu.Items.Count);
                _tempStart = Math.Max(0, Math.Min(_dropMenu.Value, _dropMenu.Items.Count - _maxLen));
                // Placed right under the box, at the box's width.
                Layout(new PointF(_dropMenu.CanvasPivot.X, _dropMenu.CanvasBounds.Bottom), _dropMenu.Width);
            }

            public override void Layout(PointF pivot, float width)
            {
                base.Layout(pivot, width);
                // The row area is RowHeight times _maxLen, truncated to whole pixels. The 10×10
                // grow box hangs below its right edge, and the window's Height counts both.
                _contentBox = new Rectangle((int)pivot.X, (int)pivot.Y, (int)width, (int)RowHeight * _maxLen);
                _resizeBox = new Rectangle(_contentBox.Right - 10, _contentBox.Bottom, 10, 10);
                // An 8-wide bar along the inner right edge. It reads _contentBox for its height,
                // so it must be laid out after _contentBox is set.
                _scrollBar.Layout(new PointF(_contentBox.Right - 8, _contentBox.Top), 8f);
                Height = _contentBox.Height + _resizeBox.Height;
            }

            public override void Render(WidgetRenderArgs args)
            {
                if (args.Channel != WidgetChannel.Overlay)
                {
                    return;
                }
                Graphics graphics = args.Canvas.Graphics;
                graphics.FillRectangle(Brushes.White, _contentBox);
                for (int i = 0; i < _maxLen; i++)
                {
                    RectangleF row = new RectangleF(Transform.X, Transform.Y + RowHeight * i, Width, RowHeight);
                    // Row i shows entry _tempStart + i. Opening and the clamps below keep
                    // _tempStart + _maxLen within the item count.
                    if (_tempStart + i == _dropMenu.Value)
                    {
                        graphics.FillRectangle(Brushes.LightBlue, row);
                    }
                    DrawText(graphics, _dropMenu.Items[_tempStart + i].content, row);
                }
                graphics.DrawRectangle(Pens.Black, _contentBox);
                _scrollBar.Render(args);
                graphics.FillRectangle(Brushes.Gray, _resizeBox);
            }

            // A click on a row selects its entry, on the scroll bar pages up or down, on the box shows more rows.
            public override bool RespondToMouseDown(PointF point)
            {
                // The scroll bar lies inside the row area, so it is tested first.
                if (_scrollBar.CanvasBounds.Contains(point))
                {
                    // A click above the thumb pages back by a whole window, a click below pages
                    // forward, and a click on the thumb does nothing. With 25 items, 10 rows and
                    // start 0, clicks under the thumb give 10, then 15, where the clamp holds it.
                    int page = point.Y < _scrollBar.ThumbBounds.Top ? -_maxLen : point.Y > _scrollBar.ThumbBounds.Bottom ? _maxLen : 0;
                    _tempStart = Math.Max(0, Math.Min(_tempStart + page, _dropMenu.Items.Count - _maxLen));
                }
                else if (_contentBox.Contains(Point.Truncate(point)))
                {
                    // The row comes from the vertical offset: 45 below the top is row 2, which
                    // selects entry _tempStart + 2.
                    _dropMenu.SelectEntry(_tempStart + (int)((point.Y - _contentBox.Top) / RowHeight));
                }
                else if (_resizeBox.Contains(Point.Truncate(point)))
                {
                    // Grows by 5 rows, but never past the end of the list from the current start.
                    // With 25 items, start 15 and 10 rows, the count stays 10.
                    _maxLen = Math.Min(_maxLen + 5, _dropMenu.Items.Count - _tempStart);
                    Layout(CanvasPivot, Width);
                }
                // Every click that reaches the window counts as used.
                return true;
            }

            public class MenuScrollBar : GH_Attr_Widget
            {
                private readonly MenuDropDownWindow _window;

                public MenuScrollBar(MenuDropDownWindow window)
                {
                    _window = window;
                }

                public RectangleF ThumbBounds
                {
                    get
                    {
                        // The count is at least 1, so an empty list causes no division by zero.
                        float count = Math.Max(1, _window._dropMenu.Items.Count);
                        // The thumb's top and height are the visible start and row count as
                        // fractions of all items. With 25 items, 10 rows and start 15, a 200-high
                        // bar puts the thumb at 120 with height 80.
                        return new RectangleF(CanvasPivot.X, CanvasPivot.Y + Height * _window._tempStart / count, Width, Height * _window._maxLen / count);
                    }
                }

                public override void Layout(PointF pivot, float width)
                {
                    base.Layout(pivot, width);
                    // The bar spans exactly the height of the row area.
                    Height = _window._contentBox.Height;
                }

                public override void Render(WidgetRenderArgs args)
                {
                    // Draws on whatever pass it is given; only the window's Overlay render calls
                    // it.
                    args.Canvas.Graphics.FillRectangle(Brushes.Gainsboro, CanvasBounds);
                    args.Canvas.Graphics.FillRectangle(Brushes.DimGray, ThumbBounds);
                }
            }
        }
    }
}
