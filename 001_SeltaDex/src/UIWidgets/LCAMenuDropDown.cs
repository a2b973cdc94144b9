/*
 * Draws a Grasshopper canvas dropdown in an italic Arial font, with the closed box on the
 * background channel and, while expanded, the popup list on the overlay channel through a paired
 * window object. The widget sets its font first and then creates its window, which copies that
 * font once when it is built. Both renderers fall back to the widget server's dropdown font
 * whenever their own font is null.
 */
using System.Drawing;

using Grasshopper.GUI.Canvas;

using System;

namespace SeltaDex.UIWidgets
{
    public class LCAMenuDropDown : MenuDropDown
    {
        public Font CustomFont { get; set; }

        public LCAMenuDropDown(int index, string id, string tag) : base(index, id, tag)
        {
            this.CustomFont = new Font(new FontFamily("Arial"), WidgetServer.scaleFontSize(8), FontStyle.Italic);
            // This must follow the font assignment, because the window's constructor copies
            // CustomFont. Creating the window first would leave it holding null, so it would
            // always use the server font.
            this.Window = new LCAMenuDropDownWindow(this);
        }

        /// <summary>
        /// The popup list goes on the overlay channel so it sits above other canvas content, and
        /// the collapsed box goes on the background channel. Any other channel draws nothing.
        /// </summary>
        public override void Render(WidgetRenderArgs args)
        {
            GH_Canvas canvas = args.Canvas;
            if (args.Channel == WidgetChannel.Overlay)
            {
                if (this.expanded)
                {
                    this.Window.Render(args);
                }
            }
            else if(args.Channel == WidgetChannel.Background)
            {

                Graphics graphics = canvas.Graphics;
                var scale = canvas.Viewport.Zoom;
                int diff = 255;
                if(scale < 1.0f)
                {
                    var percent = (scale - 0.5f) * 2;
                    diff = (int)(diff * percent);

                }
                if(diff < 0)
                {
                    diff = 0;
                }
                // The alpha used by both brushes below and by the pen is GH_Canvas.ZoomFadeLow.
                diff = GH_Canvas.ZoomFadeLow;
                SolidBrush header1 = new SolidBrush(Color.FromArgb(diff, 150, 150, 150));
                SolidBrush absblack = new SolidBrush(Color.FromArgb(diff, 0, 0, 0));
                Pen pen = new Pen(absblack);
                StringFormat drawFormat = new StringFormat();
                drawFormat.Alignment = StringAlignment.Center;

                // With no items there is no current entry to index, so the box is filled grey and
                // shows _emptyText instead.
                if (this.Empty)
                {
                    // The text is centred horizontally on the box and placed 2 units below its top
                    // edge.
                    PointF point = new PointF(this.CanvasPivot.X + this.Width / 2f, this.CanvasBounds.Y + 2f);
                    graphics.DrawRectangle(pen, GH_Attr_Widget.Convert(this.CanvasBounds));
                    graphics.FillRectangle(header1, this.CanvasBounds);
                    graphics.DrawString(this._emptyText, this.CustomFont ?? WidgetServer.Instance.DropdownFont, absblack, point, drawFormat);
                }
                else
                {
                    PointF point = new PointF(this.CanvasPivot.X + this.Width / 2f, this.CanvasBounds.Y + 2f);
                    graphics.DrawRectangle(pen, GH_Attr_Widget.Convert(this.CanvasBounds));
                    graphics.FillRectangle(Brushes.White, this.CanvasBounds);
                    // current_value indexes _items, and this branch runs only when the list is not
                    // empty.
                    graphics.DrawString(this._items[this.current_value].content, this.CustomFont ?? WidgetServer.Instance.DropdownFont, absblack, point, drawFormat);
                    // A 10-unit-wide box with its own outline is drawn flush against the right
                    // edge at full height. For a pivot at X=100 with Width=80 it spans X=170 to
                    // 180.
                    Rectangle rect = new Rectangle((int)(this.CanvasPivot.X + this.Width - 10f), (int)this.CanvasPivot.Y, 10, (int)this.Height);
                    graphics.FillRectangle(Brushes.White, rect);
                    graphics.DrawRectangle(pen, rect);
                }
                // Only the objects created here are disposed; Brushes.White is a shared static
                // brush and is left alone.
                header1.Dispose();
                absblack.Dispose();
                pen.Dispose();
                drawFormat.Dispose();
            }
        }

    }

    public class LCAMenuDropDownWindow : MenuDropDown.MenuDropDownWindow
    {
        /// <summary>
        /// This default lasts only until the constructor replaces it with the parent's font, which
        /// may be null; Render covers that case with ??.
        /// </summary>
        public Font CustomFont { get; set; } = WidgetServer.Instance.DropdownFont;

        public LCAMenuDropDownWindow(LCAMenuDropDown parent) : base(parent)
        {
            this.CustomFont = parent.CustomFont;
        }

        public override void Render(WidgetRenderArgs args)
        {
            if (args.Channel != WidgetChannel.Overlay)
            {
                return;
            }
            Graphics graphics = args.Canvas.Graphics;
            StringFormat drawFormat = new StringFormat();
            drawFormat.Alignment = StringAlignment.Center;
            Pen pen = Pens.Black;
            // The content box is outlined and then filled white as the backdrop for the rows.
            graphics.DrawRectangle(pen, this._contentBox);
            graphics.FillRectangle(Brushes.White, this._contentBox);
            int row = 0;
            // The loop draws _maxLen consecutive items starting at _tempStart, one RowHeight-tall
            // row each below Transform.Y. For example, _tempStart=3 and _maxLen=5 draws items 3 to
            // 7 in rows 0 to 4.
            for (int index = this._tempStart; index < this._tempStart + this._maxLen; ++index)
            {
                Brush brush = Brushes.White;
                Brush textBrush = Brushes.Black;
                // _tempActive takes precedence and is drawn blue with white text. The dropdown's
                // current Value is drawn light blue, and every other row is white.
                if (index == this._tempActive)
                {
                    brush = Brushes.Blue;
                    textBrush = Brushes.White;
                }
                else if (index == this._dropMenu.Value)
                    brush = Brushes.LightBlue;
                Rectangle rect = new Rectangle((int)this.Transform.X, (int)this.Transform.Y + (int)RowHeight * row, (int)this.Width, (int)RowHeight);
                graphics.FillRectangle(brush, rect);
                graphics.DrawString(this._dropMenu.Items[index].content, this.CustomFont ?? WidgetServer.Instance.DropdownFont, textBrush, rect, drawFormat);
                ++row;
            }
            // The scroll bar and resize handle are drawn after the rows so they lie on top of
            // them.
            this._scrollBar.Render(args);
            SolidBrush resizeBrush = new SolidBrush(Color.FromArgb(120, 80, 80, 80));
            graphics.FillRectangle(resizeBrush, this._resizeBox);
            // The "+" is nudged 5 units right and 3 units up from the resize box corner.
            graphics.DrawString("+", this.CustomFont ?? WidgetServer.Instance.DropdownFont, Brushes.Black, this._resizeBox.Location.X + 5f, this._resizeBox.Location.Y - 3, drawFormat);
            resizeBrush.Dispose();
            drawFormat.Dispose();
        }
    }
}
