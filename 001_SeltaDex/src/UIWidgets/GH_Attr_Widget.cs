using System.Drawing;

using Grasshopper.GUI.Canvas;
using GH_IO.Serialization;

namespace SeltaDex.UIWidgets
{
    public class WidgetRenderArgs
    {
        public WidgetRenderArgs(GH_Canvas canvas, WidgetChannel channel)
        {
            Canvas = canvas;
            Channel = channel;
        }

        public GH_Canvas Canvas { get; }

        public WidgetChannel Channel { get; }
    }

    public class WidgetServer
    {
        public static WidgetServer Instance { get; } = new WidgetServer();

        /// <summary>
        /// Created once on the shared instance and reused by every DrawText call rather than made
        /// per draw.
        /// </summary>
        public Font DropdownFont { get; } = new Font(FontFamily.GenericSansSerif, scaleFontSize(8));

        // The stand-in canvas draws at 96 dpi, so a font size needs no scaling.
        public static float scaleFontSize(float size)
        {
            return size;
        }
    }

    /// <summary>
    /// A rectangle on the canvas, laid out under its component: renders itself and answers mouse clicks.
    /// </summary>
    public abstract class GH_Attr_Widget
    {
        public const float RowHeight = 20f;

        public string Name { get; set; }

        public string Header { get; set; }

        public PointF CanvasPivot { get; protected set; }

        public float Width { get; protected set; }

        /// <summary>
        /// Starts at one row; Layout sets only pivot and width, so taller widgets must set Height
        /// themselves.
        /// </summary>
        public float Height { get; protected set; } = RowHeight;

        /// <summary>
        /// Rebuilt on each read, so it follows the latest Layout: pivot (10, 40), width 150 spans x
        /// 10–160, y 40–60.
        /// </summary>
        public RectangleF CanvasBounds => new RectangleF(CanvasPivot.X, CanvasPivot.Y, Width, Height);

        public virtual void Layout(PointF pivot, float width)
        {
            CanvasPivot = pivot;
            Width = width;
        }

        public virtual void Render(WidgetRenderArgs args)
        {
        }

        /// <summary>Returns true when the click at this canvas point was used.</summary>
        public virtual bool RespondToMouseDown(PointF point)
        {
            return false;
        }

        public static Rectangle Convert(RectangleF rect)
        {
            // Each field rounds separately: (1.6, 2.4, 3.7, 4.2) becomes (2, 2, 4, 4).
            return Rectangle.Round(rect);
        }

        protected static void DrawText(Graphics graphics, string text, RectangleF rect, Brush brush = null)
        {
            StringFormat format = new StringFormat { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };
            // Null text draws nothing, a null brush falls back to black, and overlong text ends in
            // an ellipsis.
            graphics.DrawString(text ?? "", WidgetServer.Instance.DropdownFont, brush ?? Brushes.Black, rect, format);
            format.Dispose();
        }
    }

    /// <summary>
    /// A control of a menu: raises ValueChanged when the user changes it with a click, and is written with its component.
    /// </summary>
    public abstract class MenuControl : GH_Attr_Widget
    {
        public event ValueChangeEventHandler ValueChanged;

        public string Description { get; set; }

        public bool ShowToolTip { get; set; }

        protected void OnValueChanged()
        {
            ValueChanged?.Invoke(this, System.EventArgs.Empty);
        }

        public virtual void Write(GH_IWriter writer)
        {
        }

        public virtual void Read(GH_IReader reader)
        {
        }
    }
}
