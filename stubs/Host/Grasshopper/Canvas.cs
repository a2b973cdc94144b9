// Stand-in for Grasshopper: the canvas (Grasshopper.GUI.Canvas) drawing onto a System.Drawing bitmap, component attributes, mouse clicks.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Grasshopper.GUI
{
    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(PointF canvasLocation, MouseButtons button)
        {
            CanvasLocation = canvasLocation;
            Button = button;
        }

        public PointF CanvasLocation { get; }
        public MouseButtons Button { get; }
    }
}

namespace Grasshopper.GUI.Canvas
{
    /// <summary>
    /// Grasshopper's GH_CanvasChannel also has channels such as Groups and Wires; with only these
    /// two, this stub's canvas draws no wires or groups.
    /// </summary>
    public enum GH_CanvasChannel
    {
        Objects,
        Overlay
    }

    /// <summary>
    /// Grasshopper also defines Capture and Release responses; this stub has only these two.
    /// </summary>
    public enum GH_ObjectResponse
    {
        Ignore,
        Handled
    }

    public class GH_Viewport
    {
        private readonly GH_Canvas m_canvas;

        internal GH_Viewport(GH_Canvas canvas)
        {
            m_canvas = canvas;
        }

        public float Zoom { get; set; } = 1f;

        public PointF ControlMidPoint => new PointF(m_canvas.Size.Width / 2f, m_canvas.Size.Height / 2f);
    }

    public class GH_Canvas
    {
        public GH_Canvas() : this(1280, 1024)
        {
        }

        public GH_Canvas(int width, int height)
        {
            Bitmap = new Bitmap(width, height);
            Graphics = Graphics.FromImage(Bitmap);
            Viewport = new GH_Viewport(this);
        }

        public Bitmap Bitmap { get; }
        public Graphics Graphics { get; }
        public GH_Viewport Viewport { get; }
        public Size Size => Bitmap.Size;

        /// <summary>A control point on the screen: this canvas has no window, its corner stands at the screen's.</summary>
        public Point PointToScreen(Point point) => point;

        /// <summary>The document shown on this canvas.</summary>
        public GH_Document Document { get; set; }

        /// <summary>Alpha for details that fade out when zoomed out.</summary>
        public static int ZoomFadeLow => (int)(255 * Math.Max(0f, Math.Min(1f, (Instances.ActiveCanvas.Viewport.Zoom - 0.5f) * 2f)));

        /// <summary>Lays out and draws every component of the document, channel by channel.</summary>
        public void Render()
        {
            Graphics.ResetTransform();
            Graphics.Clear(Color.WhiteSmoke);
            Graphics.ScaleTransform(Viewport.Zoom, Viewport.Zoom);
            if (Document == null) return;
            GH_Component[] components = Document.Objects.OfType<GH_Component>().ToArray();
            foreach (GH_Component component in components)
                component.Attributes.PerformLayout();
            foreach (GH_CanvasChannel channel in Enum.GetValues(typeof(GH_CanvasChannel)))
                foreach (GH_Component component in components)
                    component.Attributes.RenderToCanvas(this, channel);
        }

        /// <summary>A mouse click at a control point: the topmost component whose attributes respond takes it; the canvas is drawn again.</summary>
        public GH_ObjectResponse MouseDown(PointF controlLocation, MouseButtons button = MouseButtons.Left)
        {
            if (Document == null) return GH_ObjectResponse.Ignore;
            // This divides by zoom only, because this stub's viewport has no pan, unlike
            // Grasshopper's.
            GH_CanvasMouseEvent e = new GH_CanvasMouseEvent(new PointF(controlLocation.X / Viewport.Zoom, controlLocation.Y / Viewport.Zoom), button);
            foreach (GH_Component component in Document.Objects.OfType<GH_Component>().Reverse())
            {
                GH_ObjectResponse response = component.Attributes.RespondToMouseDown(this, e);
                if (response != GH_ObjectResponse.Ignore)
                {
                    Render();
                    return response;
                }
            }
            return GH_ObjectResponse.Ignore;
        }
    }
}

namespace Grasshopper.Kernel.Attributes
{
    /// <summary>How a component is laid out, drawn and answers the mouse on the canvas.</summary>
    public class GH_ComponentAttributes
    {
        public GH_ComponentAttributes(GH_Component owner)
        {
            Owner = owner;
        }

        public GH_Component Owner { get; }
        public PointF Pivot { get; set; }
        public RectangleF Bounds { get; set; }

        public void PerformLayout() => Layout();

        /// <summary>A box below the pivot, one 20 px row per param of the longer side, under a 20 px title.</summary>
        protected virtual void Layout()
        {
            // The width is fixed at 160 px in this stub; Grasshopper sizes a component's box from
            // its param names and its icon or name.
            int rows = Math.Max(1, Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count));
            Bounds = new RectangleF(Pivot.X, Pivot.Y, 160f, 20f * (rows + 1));
        }

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel) => Render(canvas, canvas.Graphics, channel);

        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // This stub draws a plain filled box with nicknames, whereas Grasshopper draws a
            // rounded capsule with param grips.
            if (channel != GH_CanvasChannel.Objects) return;
            Color fill = Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error ? Color.LightCoral
                : Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning ? Color.Orange : Color.LightGray;
            RectangleF box = new RectangleF(Pivot.X, Pivot.Y, Math.Max(160f, Bounds.Width), 20f * (Math.Max(1, Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count)) + 1));
            using (SolidBrush brush = new SolidBrush(fill))
                graphics.FillRectangle(brush, box);
            graphics.DrawRectangle(Pens.Black, box.X, box.Y, box.Width, box.Height);
            using (Font font = new Font(FontFamily.GenericSansSerif, 7f))
            {
                graphics.DrawString(Owner.NickName, font, Brushes.Black, box.X + 4f, box.Y + 4f);
                for (int i = 0; i < Owner.Params.Input.Count; i++)
                    graphics.DrawString(Owner.Params.Input[i].NickName, font, Brushes.Black, box.X + 4f, box.Y + 24f + 20f * i);
                for (int i = 0; i < Owner.Params.Output.Count; i++)
                    graphics.DrawString(Owner.Params.Output[i].NickName, font, Brushes.Black, box.Right - 76f, box.Y + 24f + 20f * i);
            }
        }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    }
}
