/*
 * Shows a borderless, always-on-top window holding one padded text label, with its top-left corner
 * at the screen position of the active Grasshopper canvas's centre. The label text is read from
 * Message while the layout is built, so Message must already be set when InitializeForm runs, as
 * the message constructor arranges.
 */
using Eto.Forms;
using Eto.Drawing;

namespace SeltaDex.UIWidgets
{
    public class LoadingForm : Form
    {
        public string Message { get; set; }

        /// <summary>
        /// Without a message, the label is built from a null Message and shows nothing.
        /// </summary>
        public LoadingForm()
        {
            Resizable = false;
            Title = "SeltaDex";
            InitializeForm();
        }

        public LoadingForm(string message)
        {
            Resizable = false;
            Title = "SeltaDex";
            Message = message;
            InitializeForm();
        }

        private void InitializeForm()
        {
            WindowStyle = WindowStyle.None;

            // This needs an active canvas. Its viewport midpoint is rounded to whole pixels and
            // converted to screen coordinates.
            System.Drawing.PointF canvasMidPoint = Grasshopper.Instances.ActiveCanvas.Viewport.ControlMidPoint;
            System.Drawing.Size controlSize = Grasshopper.Instances.ActiveCanvas.Size;
            System.Drawing.Point screenMidPoint = Grasshopper.Instances.ActiveCanvas.PointToScreen(System.Drawing.Point.Round(canvasMidPoint));
            // Only the top-left corner is placed there, because the form's own size is not
            // subtracted. The form therefore extends right and down from the canvas centre.
            Location = new Point(screenMidPoint.X, screenMidPoint.Y);
            Topmost = true;

            Label lblMessage = new Label { Text = Message };
            TableLayout innerTableLayout = new TableLayout
            {
                Padding = new Padding(30, 30, 30, 30),
                Spacing = new Size(5, 5),
                Rows = { new TableRow(lblMessage, null)
                }
            };

            TableLayout outerTableLayout = new TableLayout
            {
                Padding = new Padding(5),
                Spacing = new Size(5, 5),
                Rows = { new TableRow(innerTableLayout)
                }
            };

            // Finally, add tablelayout which does layout of all controls
            Content = outerTableLayout;
        }
    }
}
